namespace Billing.Shared.DataTranferObjects
{
    /// <summary>Status of an application; each value indexes the client's status name list.</summary>
    public enum ApplicationStatus
    {
        empty = 0,
        Draft = 1,
        Final = 2,
        Void = 3,
        AdministrativeAct = 4
    }
}
