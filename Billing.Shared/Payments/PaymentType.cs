/*
 * Short type codes stored in PaymentDto.PaymentType, starting at 1. No constant here uses 0, which
 * matches None in RequestFeatures.PaymentType and the empty first entry of PaymentTypeNames.
 */
namespace Billing.Shared.Payments
{
    /// <summary>Payment type codes (index into PaymentHelper.PaymentTypeNames; 0 = no type).</summary>
    public static class PaymentType
    {
        public const short PAYMENT_TYPE_ECONOMIC_ORDER = 1;
        public const short PAYMENT_TYPE_FORTHWITH = 2;
        public const short PAYMENT_TYPE_PAYMENT_ORDER = 3;
        public const short PAYMENT_TYPE_PAYMENT_CUSTOM = 4;
        public const short PAYMENT_TYPE_DIGITAL_BANKING = 5;
        public const short PAYMENT_TYPE_BANK_TRANSFER = 6;
    }
}
