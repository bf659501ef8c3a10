/*
 * Declares one employee read whose id argument defaults to "%".
 */
namespace GalsaTo.Interfaces.PdvData
{
    using GalsaTo.Models;
    public interface IEmployees
    {
        Task<List<Employee>> ReadEmployeesAsync(string id = "%");
    }
}
