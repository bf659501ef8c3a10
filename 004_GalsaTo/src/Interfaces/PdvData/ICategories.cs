/*
 * Declares one read returning category data filtered by a category string.
 */
namespace GalsaTo.Interfaces.PdvData
{
    using GalsaTo.Models;
    public interface ICategories
    {
        Task<List<SuperCat_Data>> ReadCategoriesAsync(string category);
    }
}
