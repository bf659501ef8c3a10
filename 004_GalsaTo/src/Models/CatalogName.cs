/*
 * Lists four catalog kinds, numbered 0 to 3 in declaration order.
 */
namespace GalsaTo.Models
{
    public enum CatalogName
    {
        Plu,
        Emp,
        Pos,
        Prm
    }

}
