/*
 * Carries an application's lease contract data: the applicant's identity, a community field and
 * the leased parcels, each with owner, location, crop, area and rental period.
 * IMisthotiriaHttpRepository fetches this object by application id. It also sends the object back
 * to get an HTML or Word rendering, so the isSelected flags on FieldDetails travel with the
 * request.
 */
namespace Billing.Shared.DataTranferObjects
{
    /// <summary>Lease contract data of an application with its leased parcels.</summary>
    public class MisthotiriaDto
    {
        public string Id { get; set; }
        public string Url { get; set; }
        public string Tax_number { get; set; }
        public string Name { get; set; }
        public string First_name { get; set; }
        public string Last_name { get; set; }
        public string Father_name { get; set; }
        public string CommunityField { get; set; }
        /// <summary>
        /// Initialised to an empty list, so code can iterate over the parcels before any are
        /// loaded.
        /// </summary>
        public List<MisthotiriaFieldDetails> FieldDetails { get; set; } = new();

        /// <summary>One leased parcel; isSelected marks the parcels chosen for the contract.</summary>
        public class MisthotiriaFieldDetails
        {
            public string Tax_number { get; set; }
            public bool isSelected { get; set; }
            public string Full_name { get; set; }
            public string Community { get; set; }
            public string Toponimio { get; set; }
            public string Cultivation { get; set; }
            public decimal Total_area { get; set; }
            /// <summary>
            /// The rental dates are non-nullable, so a parcel with no dates holds
            /// DateTime.MinValue.
            /// </summary>
            public DateTime Rental_start_date { get; set; }
            public DateTime Rental_end_date { get; set; }
            public string Atak { get; set; }
        }
    }
}
