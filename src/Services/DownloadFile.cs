using Microsoft.JSInterop;

namespace Billing.Client.Services
{
    /// <summary>
    /// Saves exports in the browser through the downloadFile function of wwwroot/js/download.js.
    /// </summary>
    public class DownloadFile
    {
        /// <summary>
        /// The type is the export type sent to the server: "excel" saves .xlsx, "csv" saves .csv.
        /// </summary>
        public static async Task ExportToFileAsync(IJSRuntime js, Stream stream, string type, string fileName)
        {
            var extension = type == "csv" ? "csv" : "xlsx";
            using var streamReference = new DotNetStreamReference(stream);
            await js.InvokeVoidAsync("downloadFile", fileName + "." + extension, streamReference);
        }

        public static async Task ExportToFileAsync(IJSRuntime js, string content, string extension, string fileName)
        {
            await js.InvokeVoidAsync("downloadFile", fileName + "." + extension, content);
        }

        public static async Task ExportToWordAsync(IJSRuntime js, Stream stream, string fileName)
        {
            using var streamReference = new DotNetStreamReference(stream);
            await js.InvokeVoidAsync("downloadFile", fileName + ".docx", streamReference);
        }
    }
}
