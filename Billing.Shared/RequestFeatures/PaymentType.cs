namespace Billing.Shared.RequestFeatures
{
    /// <summary>Payment types for list filters; same codes as Payments.PaymentType.</summary>
    public enum PaymentType
    {
        None = 0,
        EconomicOrder = 1,
        Forthwith = 2,
        PaymentOrder = 3,
        PaymentCustom = 4,
        DigitalBanking = 5,
        BankTransfer = 6
    }
}
