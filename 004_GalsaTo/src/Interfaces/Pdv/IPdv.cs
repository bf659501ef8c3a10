/*
 * Declares a paged, filtered PDV order read and a payment save taking an integer pointer.
 */
namespace GalsaTo.Interfaces.Pdv
{
    using GalsaTo.Models;
    public interface IPdv
    {
        Task<PdvOrdersPagedResult> ReadPdvOrdersAsync(PdvOrdersFilter filter);

        Task<PdvOrderPaymentResponse> SavePaymentOrderAsync(PdvOrderPaymentEntry pdvOrderPaymentEntry, int pointer);
    }
}
