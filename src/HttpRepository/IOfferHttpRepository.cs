/*
 * Declares the client calls for offers: create, read one or all, a filtered paged list, update,
 * delete, server-side calculation, an HTML rendering and an export stream.
 */
using Billing.Shared.DataTranferObjects;

namespace Billing.Client.HttpRepository
{
    /// <summary>
    /// CRUD, paging, calculation and export of offers.
    /// </summary>
    public interface IOfferHttpRepository
    {
        Task<OfferDto> CreateOffer(OfferDto offer);
        Task<HttpResponseMessage> DeleteOffer(int id);
        Task<List<OfferDto>> GetOffers();
        /// <summary>
        /// Filters default to empty strings, paging defaults to page 1 with 50 rows, and
        /// getAllOffers defaults to false.
        /// </summary>
        Task<OfferPagingDto> GetOffers(bool getAllOffers = false,
            string tax_number = "",
            string name = "",
            string username = "",
            int? page = 1,
            int? page_size = 50);
        Task<OfferDto> GetOffer(int id);
        Task<HttpResponseMessage> UpdateOffer(OfferDto offer);
        Task<OfferDto> CalculateOffer(OfferDto offer);
        Task<string> CalculateHtml(OfferDto offer);
        /// <summary>
        /// Takes the same text filters as the paged list, without paging, plus the type argument.
        /// </summary>
        Task<Stream> GetOffersExport(string type,
            string tax_number = "",
            string name = "",
            string username = "");
    }
}
