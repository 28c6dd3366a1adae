/*
 * Collects the figures an offer is calculated from: the applicant's identity and bank details,
 * rights value and quantity, field areas, and counts of measures, documents, stables and
 * livestock. OfferDto carries it as ApplicationSummary. ApplicationRightsSummaryDto nests the
 * per-region distribution rows and an error message.
 */
namespace Billing.Shared.DataTranferObjects
{
    /// <summary>The data of one application that an offer is calculated from.</summary>
    public class ApplicationSummaryDto
    {
        /// <summary>
        /// A string here, while ApplicationOverviewDto.Id is an int.
        /// IVelverenHttpRepository.GetApplicationSummary also takes the id as a string.
        /// </summary>
        public string Id { get; set; }
        public string Url { get; set; }
        public string Tax_number { get; set; }
        public string Name { get; set; }
        public string Last_name { get; set; }
        public string First_name { get; set; }
        public int Tax_office { get; set; }
        public string Iban { get; set; }
        public string MobilePhone { get; set; }
        public decimal RightsValue { get; set; }
        public decimal RightsQuantity { get; set; }
        public decimal FieldsTotalArea { get; set; }
        public decimal FieldsTotalCultivationArea { get; set; }
        public decimal TotalEpileximiEktasi_EE { get; set; }
        public decimal TotalEpileximiEktasi_OEEAP { get; set; }
        public decimal TotalAitithisaEpileximiEktasi_AEE { get; set; }
        public decimal TotalAitithisaEpileximiEktasiVosk_AEEVosk { get; set; }
        public int MeasuresCount { get; set; }
        public int DocumentsCount { get; set; }
        public int StablesCount { get; set; }
        /// <summary>
        /// MMZCount and NonMMZCount are decimal, unlike the int counts above, so they can hold
        /// fractions.
        /// </summary>
        public decimal MMZCount { get; set; }
        public decimal NonMMZCount { get; set; }
        /// <summary>
        /// Initialised, so a new summary already has empty distribution lists instead of null.
        /// </summary>
        public ApplicationRightsSummaryDto RightsDistribution { get; set; } = new();
    }

    /// <summary>The rights distribution of an application and its redistributive aid.</summary>
    public class ApplicationRightsSummaryDto
    {
        public List<ApplicationRightsDistributionDto> Distribution { get; set; } = new();
        public List<ApplicationRightsDistributionDto> ReDistribution { get; set; } = new();
        public string ErrorMessage { get; set; }
    }
}
