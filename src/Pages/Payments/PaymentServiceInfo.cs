/*
 * Plain data holder for one service entry, pairing a display name with a code and an optional
 * disabled flag.
 */
namespace Billing.Client.Pages.Payments
{
    public class PaymentServiceInfo
    {
        public PaymentServiceInfo() { }

        public PaymentServiceInfo(string serviceName, string serviceCode, bool disabled = false)
        {
            ServiceName = serviceName;
            ServiceCode = serviceCode;
            // The two-argument constructor always sets Disabled, to false by default, whereas the
            // parameterless constructor leaves it null.
            Disabled = disabled;
        }

        /// <summary>
        /// Service Name
        /// </summary>
        public string ServiceName { get; set; } = "";

        /// <summary>
        /// Service Code 
        /// </summary>
        public string ServiceCode { get; set; } = "";

        /// <summary>
        /// Disabled 
        /// </summary>
        public bool? Disabled { get; set; }
    }
}
