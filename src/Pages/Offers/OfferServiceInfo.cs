/*
 * Holds a service name and code, both empty by default, plus an optional disabled flag.
 */
namespace Billing.Client.Pages.Offers;

public class OfferServiceInfo
{
    public string ServiceName { get; set; } = "";
    public string ServiceCode { get; set; } = "";
    public OfferServiceInfo()
    {
    }
    public OfferServiceInfo(string serviceName, string serviceCode, bool disabled = false)
    {
        this.ServiceName = serviceName;
        this.ServiceCode = serviceCode;
        this.Disabled = disabled;
    }

    /// <summary>
    /// Stays null after the parameterless constructor; the other constructor always sets true or
    /// false, defaulting to false.
    /// </summary>
    public bool? Disabled { get; set; }
}
