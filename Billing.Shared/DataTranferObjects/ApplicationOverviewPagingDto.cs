namespace Billing.Shared.DataTranferObjects
{
    /// <summary>One page of applications and the total count.</summary>
    public class ApplicationOverviewPagingDto
    {
        public List<ApplicationOverviewDto> Results { get; set; } = new();
        public int? Count { get; set; }
    }
}
