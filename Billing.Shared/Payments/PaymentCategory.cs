/*
 * Short category codes stored in PaymentDto.PaymentCategory. The same numbers are the values of
 * RequestFeatures.PaymentCategory and the positions in PaymentHelper.PaymentCategoryNames.
 */
namespace Billing.Shared.Payments
{
    /// <summary>Payment category codes (index into PaymentHelper.PaymentCategoryNames).</summary>
    public static class PaymentCategory
    {
        public const short PAYMENT_CATEGORY_UNKNOWN = 0;
        public const short PAYMENT_CATEGORY_ECO61 = 1;
        public const short PAYMENT_CATEGORY_ECO74 = 2;
        public const short PAYMENT_CATEGORY_MULTIYEARSCHEMES = 3;
        public const short PAYMENT_CATEGORY_OTHER = 4;
    }
}
