/*
 * Short state codes stored in PaymentDto.PaymentState. RequestFeatures.PaymentState reuses the
 * same numbers under other names; for example, 0 is VelverenReady there.
 */
namespace Billing.Shared.Payments
{
    /// <summary>Payment state codes (index into PaymentHelper.PaymentStateNames).</summary>
    public static class PaymentState
    {
        public const short STATE_CREATED = 0;
        public const short STATE_MINOR_ERROR = 1;
        public const short STATE_EXECUTED = 2;
        public const short STATE_COMPLETE = 3;
        public const short STATE_ERRORS = 4;
        public const short STATE_DELETED = 5;
    }
}
