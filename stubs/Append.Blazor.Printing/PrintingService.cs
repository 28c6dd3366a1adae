// Stand-in for the Append.Blazor.Printing package, which no registry here serves: only the
// members the client calls. It prints the given HTML through the browser's print dialog.
using Microsoft.JSInterop;

namespace Append.Blazor.Printing
{
    /// <summary>
    /// What the printable string holds; this stand-in prints RawHtml and Html and hands the rest
    /// to the browser as a document address.
    /// </summary>
    public enum PrintType
    {
        Pdf,
        Html,
        Image,
        Json,
        RawHtml
    }

    /// <summary>
    /// Opens the browser's print dialog for a document.
    /// </summary>
    public interface IPrintingService
    {
        Task Print(string printable, bool showModal = true, PrintType printType = PrintType.Pdf);
    }

    /// <summary>
    /// Prints through printing.js, which loads the document into a hidden frame and prints it.
    /// </summary>
    public class PrintingService : IPrintingService
    {
        private readonly IJSRuntime js;

        public PrintingService(IJSRuntime js)
        {
            this.js = js;
        }

        public async Task Print(string printable, bool showModal = true, PrintType printType = PrintType.Pdf)
        {
            bool isMarkup = printType == PrintType.RawHtml || printType == PrintType.Html;
            await js.InvokeVoidAsync("appendPrinting.print", printable, isMarkup);
        }
    }
}
