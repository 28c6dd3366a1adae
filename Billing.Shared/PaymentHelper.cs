/*
 * Holds the strings of special service codes and four name arrays. Each array is read by indexing
 * it with a short code from Billing.Shared.Payments, so the array positions must stay in step with
 * those constants.
 */
namespace Billing.Shared
{
    /// <summary>Special service codes and the Greek names of the payment codes (indexed by code).</summary>
    public static class PaymentHelper
    {
        public const string PaymentCode_PAG = "PAG";
        public const string PaymentCode_DIASRF = "DIASRF";
        public const string PaymentCode_VELVEREN23 = "VELVEREN23";
        public const string PaymentCode_ECO61 = "ECO61";
        public const string PaymentCode_ECO74 = "ECO74";

        /// <summary>
        /// Six names, one for each state code 0 to 5 in Payments.PaymentState.
        /// </summary>
        public static readonly string[] PaymentStateNames =
        {
            "Δημιουργήθηκε",
            "Μικρό Σφάλμα",
            "Απεστάλη στην Τράπεζα",
            "Ολοκληρώθηκε",
            "Σφάλματα",
            "Διαγράφηκε"
        };

        /// <summary>
        /// Position 0 is an empty string because Payments.PaymentType defines no code 0. Codes 1 to
        /// 6 follow.
        /// </summary>
        public static readonly string[] PaymentTypeNames =
        {
            "",
            "Οικονομική Εντολή",
            "Άμεση",
            "Εντολή Πληρωμής",
            "Ειδική Εντολή Πληρωμής",
            "Ηλεκτρονική Τραπεζική",
            "Τραπεζικό Έμβασμα"
        };

        /// <summary>
        /// Position 0 is PAYMENT_CATEGORY_UNKNOWN, and codes 1 to 4 follow in order.
        /// </summary>
        public static readonly string[] PaymentCategoryNames =
        {
            "Άγνωστη",
            "Οικολογικό Σχήμα 6.1",
            "Οικολογικό Σχήμα 7.4",
            "Πολυετή Σχήματα",
            "Λοιπά"
        };

        /// <summary>
        /// Two names, for PaymentActions codes 0 and 1.
        /// </summary>
        public static readonly string[] PaymentActionNames =
        {
            "Δημιουργία",
            "Ακύρωση από την Τράπεζα"
        };
    }
}
