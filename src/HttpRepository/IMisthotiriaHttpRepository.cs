using Billing.Shared.DataTranferObjects;

namespace Billing.Client.HttpRepository
{
    /// <summary>
    /// Lease contract data and its HTML and Word renderings.
    /// </summary>
    public interface IMisthotiriaHttpRepository
    {
        Task<MisthotiriaDto> GetMisthotiria(int application_id);
        Task<string> CalculateHtml(MisthotiriaDto misthotirio);
        Task<Stream> CalculateWord(MisthotiriaDto misthotirio);
    }
}
