using Billing.Shared.Payments;

namespace Billing.Client.Pages.Payments
{  
    /// <summary>
    /// Payment Type Information
    /// </summary>
    public class PaymentTypeInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PaymentTypeInfo" /> class.
        /// </summary>
        public PaymentTypeInfo() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PaymentTypeInfo" /> class.
        /// </summary>
        public PaymentTypeInfo(string paymentName, short paymentType, bool disabled = false)
        {
            // A null paymentName replaces the empty-string default.
            PaymentName = paymentName;
            PaymentType = paymentType;
            // Disabled is nullable. This constructor always sets true or false, while the
            // parameterless one leaves it null.
            Disabled = disabled;
        }

        /// <summary>
        /// Payment Type Name
        /// </summary>
        public string PaymentName { get; set; } = "";

        /// <summary>
        /// Payment Type
        /// </summary>
        public short PaymentType { get; set; }

        /// <summary>
        /// Disabled 
        /// </summary>
        public bool? Disabled { get; set; }

    }

    /// <summary>
    /// Payment State Information
    /// </summary>
    public class PaymentStateInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PaymentStateInfo" /> class.
        /// </summary>
        public PaymentStateInfo() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PaymentStateInfo" /> class.
        /// </summary>
        public PaymentStateInfo(string paymentStateName, short paymentState, bool disabled = false)
        {
            // A null paymentStateName replaces the empty-string default.
            PaymentStateName = paymentStateName;
            PaymentState = paymentState;
            // This constructor always sets Disabled to true or false. Only the parameterless
            // constructor leaves it null.
            Disabled = disabled;
        }
        /// <summary>
        /// Payment State Name
        /// </summary>
        public string PaymentStateName { get; set; } = "";

        /// <summary>
        /// Payment State
        /// </summary>
        public short PaymentState { get; set; }

        /// <summary>
        /// Disabled 
        /// </summary>
        public bool? Disabled { get; set; }
    }

    /// <summary>
    /// Payment Category Information
    /// </summary>
    public class PaymentCategoryInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PaymentCategoryInfo" /> class.
        /// </summary>
        public PaymentCategoryInfo() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PaymentCategoryInfo" /> class.
        /// </summary>
        public PaymentCategoryInfo(string paymentCategoryName, short paymentCategory, bool disabled = false)
        {
            // A null paymentCategoryName replaces the empty-string default.
            PaymentCategoryName = paymentCategoryName;
            PaymentCategory = paymentCategory;
            // This constructor always sets Disabled to true or false. Only the parameterless
            // constructor leaves it null.
            Disabled = disabled;
        }

        /// <summary>
        /// Payment Category Name
        /// </summary>
        public string PaymentCategoryName { get; set; } = "";

        /// <summary>
        /// Payment Category
        /// </summary>
        public short PaymentCategory { get; set; }

        /// <summary>
        /// Disabled 
        /// </summary>
        public bool? Disabled { get; set; }
    }
}   
