/*
 * Carries one application as a flat row of applicant identity, registry numbers and protocol data.
 * ApplicationOverviewPagingDto collects these rows into pages.
 */
namespace Billing.Shared.DataTranferObjects
{
    /// <summary>One row of the applications list.</summary>
    public class ApplicationOverviewDto
    {
        public int Id { get; set; }
        /// <summary>
        /// Nullable, so a missing status stays null rather than becoming 0, the empty value of
        /// ApplicationStatus.
        /// </summary>
        public int? Application_status { get; set; }
        public string Tax_number { get; set; }
        public string Last_name { get; set; }
        public string First_name { get; set; }
        public string Father_name { get; set; }
        public string Name { get; set; }
        public string Identity_number { get; set; }
        public string Book_number { get; set; }
        public string Protocol_number { get; set; }
        /// <summary>
        /// Non-nullable, so a row without a protocol date holds DateTime.MinValue.
        /// </summary>
        public DateTime Protocol_date { get; set; }
        public int? Organization_id { get; set; }
    }
}
