/*
 * Holds one region's rights figures: a quantity for the current year, a unit and a total value for
 * each year from 22 to 26, equivalent hectares and a redistribution value.
 * ApplicationRightsSummaryDto uses this same row type in both its Distribution and its
 * ReDistribution lists.
 */
namespace Billing.Shared.DataTranferObjects
{
    /// <summary>One region row of a rights distribution (rows starting "ΣΥΝΟΛΟ" are totals).</summary>
    public class ApplicationRightsDistributionDto
    {
        /// <summary>
        /// RightsHelper.RightsInfo gives names for the codes ΠΕ1 to ΠΕ4 and for the totals prefix
        /// RightsHelper.Synolo.
        /// </summary>
        public string Regional_type { get; set; }
        public decimal Quantity_current_year { get; set; }
        public decimal Unit_Year22 { get; set; }
        public decimal Total_Year22 { get; set; }
        public decimal Unit_Year23 { get; set; }
        public decimal Total_Year23 { get; set; }
        public decimal Unit_Year24 { get; set; }
        public decimal Total_Year24 { get; set; }
        public decimal Unit_Year25 { get; set; }
        public decimal Total_Year25 { get; set; }
        public decimal Unit_Year26 { get; set; }
        public decimal Total_Year26 { get; set; }
        public decimal EquivalentHectars { get; set; }
        public decimal RedistributeValue { get; set; }
    }
}
