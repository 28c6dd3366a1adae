/*
 * Declares the calls for registry applications: a filtered page of ApplicationOverviewDto rows,
 * one application's ApplicationSummaryDto, and an export stream that takes the same filters.
 */
using Billing.Shared.DataTranferObjects;

namespace Billing.Client.HttpRepository
{
    /// <summary>
    /// Registry applications: the paged list, one application's summary and the export.
    /// </summary>
    public interface IVelverenHttpRepository
    {
        /// <summary>
        /// Every filter is a string, even status and organisation id, and defaults to null. Paging
        /// defaults to page 1 with 50 rows.
        /// </summary>
        Task<ApplicationOverviewPagingDto> GetApplications(
            string application_status = null,
            string name = null,
            string last_name = null,
            string first_name = null,
            string organizationId = null,
            string tax_number = null,
            string book_number = null,
            int? page = 1,
            int? page_size = 50);
        /// <summary>
        /// use_cache defaults to true, so a caller must pass false to ask for anything else.
        /// </summary>
        Task<ApplicationSummaryDto> GetApplicationSummary(string application_id, bool use_cache = true);
        Task<Stream> GetApplicationsExport(string type,
            string application_status = null,
            string name = null,
            string last_name = null,
            string first_name = null,
            string organizationId = null,
            string tax_number = null,
            string book_number = null);
    }
}
