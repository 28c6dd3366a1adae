/*
 * Declares create, read, update and delete of price lists. Writes return the raw
 * HttpResponseMessage, so the caller reads the status itself.
 */
using Billing.Shared.DataTranferObjects;

namespace Billing.Client.HttpRepository
{
    /// <summary>
    /// CRUD of price lists.
    /// </summary>
    public interface IPricelistHttpRepository
    {
        Task<HttpResponseMessage> CreatePricelist(PriceListModel pricelist);
        Task<HttpResponseMessage> DeletePricelist(int id);
        Task<List<PriceListModel>> GetPricelists();
        Task<PriceListModel> GetPricelist(int id);
        Task<HttpResponseMessage> UpdatePricelist(PriceListModel pricelist);
    }
}
