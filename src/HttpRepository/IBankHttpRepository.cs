using Billing.Shared.DataTranferObjects;

namespace Billing.Client.HttpRepository
{
    /// <summary>
    /// The bank endpoints: the SQL script of pending payments and the upload of the bank's CSV answer.
    /// </summary>
    public interface IBankHttpRepository
    {
        Task<string> CalculateSqlQuery();
        Task<BankCsvResponseDto> UploadCsv(MultipartFormDataContent content);
    }
}
