namespace Billing.Shared.DataTranferObjects
{
    /// <summary>An organisation (id is a numeric string).</summary>
    public class OrganizationDto
    {
        public string id { get; set; }
        public string description { get; set; }
    }
}
