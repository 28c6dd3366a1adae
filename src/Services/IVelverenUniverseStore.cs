using Billing.Shared.DataTranferObjects;

namespace Billing.Client.Services
{
    /// <summary>
    /// The organisations and the configuration settings, loaded once and kept for the session.
    /// </summary>
    public interface IVelverenUniverseStore
    {
        Dictionary<string, OrganizationDto> Organization { get; }
        ConfigDto Config { get; }
        Task GetOrganizationData();
        Task GetConfigData();
    }
}
