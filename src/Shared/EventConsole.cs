namespace Billing.Client.Shared
{
    /// <summary>
    /// Placeholder for the event log type that EditPricelist declares a field of; nothing uses it.
    /// </summary>
    public class EventConsole
    {
    }
}
