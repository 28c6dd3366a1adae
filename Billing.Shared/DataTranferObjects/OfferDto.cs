/*
 * Ties an offer to its user, organisation, price list and applicant. It keeps the applicant's
 * summary, the offer's service lines, an amount and a calculated amount.
 * IOfferHttpRepository.CalculateOffer takes an OfferDto and returns one.
 */
namespace Billing.Shared.DataTranferObjects
{
    /// <summary>An offer for an applicant, with its calculated lines.</summary>
    public class OfferDto
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Nullable, so an offer can exist without an organisation.
        /// </summary>
        public int? OrganizationId { get; set; }
        public string Organization { get; set; }
        public int PricelistId { get; set; }
        public string Name { get; set; }
        public string Last_name { get; set; }
        public string First_name { get; set; }
        public string Father_name { get; set; }
        public string Tax_number { get; set; }
        public string Identity_number { get; set; }
        /// <summary>
        /// Not initialised, so this is null until set, unlike OfferDetails.
        /// </summary>
        public ApplicationSummaryDto ApplicationSummary { get; set; }
        public PaymentDetailsDto OfferDetails { get; set; } = new();
        public decimal Amount { get; set; }
        public decimal CalculatedAmount { get; set; }
        public DateTime DateCalculated { get; set; }
    }
}
