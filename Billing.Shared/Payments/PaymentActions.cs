namespace Billing.Shared.Payments
{
    /// <summary>Payment log action codes (index into PaymentHelper.PaymentActionNames).</summary>
    public static class PaymentActions
    {
        public const short PAYMENT_ACTION_CREATED = 0;
        public const short PAYMENT_ACTION_CANCELLED_BANK_BY_PCG = 1;
    }
}
