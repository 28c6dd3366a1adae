namespace Billing.Shared.DataTranferObjects
{
    /// <summary>Result of uploading the bank's CSV answer.</summary>
    public class BankCsvResponseDto
    {
        public bool IsValid { get; set; }
        public IEnumerable<string> ErrorMessages { get; set; } = new List<string>();
    }
}
