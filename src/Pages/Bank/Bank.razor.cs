/*
 * Renders a payments page with two actions: one button fetches a generated SQL query from the bank
 * repository and downloads it as a file, and a file picker with an upload button sends a chosen
 * CSV to the same repository. On initialization the page checks the cascaded authentication state
 * for the admin role and two named roles, records each result in a flag, and then registers the
 * interceptor's event. The picked file is kept in a field between the picker's change event and
 * the upload click. Server validation errors appear as one error notification per message.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Billing.Client.HttpRepository;
using Billing.Client.Services;
using Radzen.Blazor;
using Billing.Shared;
using Billing.Shared.DataTranferObjects;
using Billing.Client.Helpers;

namespace Billing.Client.Pages.Bank;

[Route("/bank")]
public class Bank : ComponentBase
{
  /// <summary>
  /// Each flag is set by its own check in OnInitializedAsync, so a user can hold several at once.
  /// </summary>
  protected bool UserIsAdmin = false;
  protected bool UserIsPELMELORAdmin = false;
  protected bool UserIsPELMELOREmployee = false;

  /// <summary>
  /// Cascaded by an ancestor; OnInitializedAsync passes this same task to AuthHelper for all three
  /// role checks.
  /// </summary>
  [CascadingParameter]
  public Task<AuthenticationState> AuthState { get; set; }

  [Inject]
  protected IJSRuntime JSRuntime { get; set; }
  [Inject]
  protected NotificationService NotificationService { get; set; }

  [Inject]
  public HttpInterceptorService Interceptor { get; set; }

  [Inject]
  public IBankHttpRepository BankRepo { get; set; }

  [Inject]
  protected DialogService DialogService { get; set; }


  protected override async Task OnInitializedAsync()
  {
    if (await AuthHelper.IsAuthenticatedAsAdmin(AuthState))
    { UserIsAdmin = true; }

    if (await AuthHelper.IsAuthenticatedAsRole(AuthState, new string[] { UserAuthHelper.PELMELORAdminRole }))
    { UserIsPELMELORAdmin = true; }

    if (await AuthHelper.IsAuthenticatedAsRole(AuthState, new string[] { UserAuthHelper.PELMELOREmployeeRole }))
    { UserIsPELMELOREmployee = true; }
    
    Interceptor.RegisterEvent();
  }

  protected async Task CreateSqlQuery()
  {
    // When the result is null, no file is downloaded and nothing is logged.
    string? sqlQuery = await BankRepo.CalculateSqlQuery();

    string extension = "sql";
    // The format is day-month-year_hour-minute with hyphens, so the name holds no slashes or
    // colons, and two exports in the same minute get the same name.
    string fileName = "billing_" + DateTime.Now.ToString("dd-MM-yyyy_HH-mm");

    if(sqlQuery != null)
    {

      await DownloadFile.ExportToFileAsync(JSRuntime, sqlQuery, extension, fileName);
      Console.WriteLine(sqlQuery);
    }


  }
  /// <summary>
  /// Holds only the latest selection and is not cleared after an upload, so clicking Upload again
  /// resends the same file.
  /// </summary>
  private IBrowserFile? file;



  public async Task OnInputFileChange(InputFileChangeEventArgs e)
  {
    file = e.File;
  }

  public async Task UploadFile()
  {
    if (file is null)
    {
      return;
    }

    string filename = file.Name;
    // This is 2^31 bytes (2 GiB); OpenReadStream throws for a larger file, and the catch block
    // handles that.
    long maxPermittedFileSize = 2147483648;
    try
    {
      BankCsvResponseDto? bankResponse = null!;
      using var content = new MultipartFormDataContent();

      // The stream is disposed only after UploadCsv has been awaited, so the request has read the
      // file before it closes.
      using (Stream fileStream = file.OpenReadStream(maxPermittedFileSize))
      {
        // The part is named "content" and carries the file's original name.
        content.Add(content: new StreamContent(fileStream), name: "content", fileName: filename);
        bankResponse = await BankRepo.UploadCsv(content);

      }


      // A null response or a valid one ends silently, and only an invalid response produces
      // notifications.
      if (bankResponse is not null && !bankResponse.IsValid)
      {

        foreach (string err in bankResponse.ErrorMessages)
        {
          NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Error", Detail = err });

        }
        return;

      }

    }
    catch (Exception e)
    {
      // Any failure, including an oversized file, is written to the browser console and shown to
      // the user.
      NotificationService.Notify(new NotificationMessage { Severity = NotificationSeverity.Error, Summary = "Error", Detail = "Αδυναμία αποστολής του αρχείου " + file.Name });
      Console.WriteLine("{0} not uploaded: {1}", file.Name, e.Message);
      Console.WriteLine(e.StackTrace);
    }
  }

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    // The integer first arguments are sequence numbers the renderer uses to match frames between
    // renders; each must stay unique and fixed at its place in this method.
    builder.AddMarkupContent(0, "<style>\r\n    form .row {\r\n        margin-bottom: 16px;\r\n    }\r\n\r\n    form .popup {\r\n        width: 70%;\r\n    }\r\n\r\n    .rz-button {\r\n        text-transform: none;\r\n    }\r\n</style>\r\n\r\n");

    builder.OpenComponent<PageTitle>(1);
    builder.AddAttribute(2, "ChildContent", (RenderFragment)(titleBuilder =>
    {
      titleBuilder.AddMarkupContent(3, "Τράπεζα");
    }));
    builder.CloseComponent();
    builder.AddMarkupContent(4, "\r\n\r\n");

    builder.OpenElement(5, "div");
    builder.AddAttribute(6, "class", "row");
    builder.AddAttribute(7, "style", "margin-bottom: 1rem");
    builder.OpenElement(8, "div");
    builder.AddAttribute(9, "class", "col-12 col-md-6");
    builder.OpenComponent<RadzenText>(10);
    builder.AddAttribute(11, "Text", "Πληρωμές");
    builder.AddAttribute(12, "TextStyle", TextStyle.H3);
    builder.AddAttribute(13, "TagName", TagName.H1);
    builder.AddAttribute(14, "style", "margin: 0");
    builder.CloseComponent();
    builder.CloseElement();
    builder.CloseElement();
    builder.AddMarkupContent(15, "\r\n");

    builder.OpenElement(16, "div");
    builder.AddAttribute(17, "class", "row");

    builder.OpenElement(18, "div");
    builder.AddAttribute(19, "class", "col-md-12");
    builder.OpenComponent<RadzenButton>(20);
    builder.AddAttribute(21, "Text", "Δημιουργία SQL query για ενημέρωση στοιχείων");
    builder.AddAttribute(22, "Icon", "grid_on");
    builder.AddAttribute(23, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, CreateSqlQuery));
    builder.AddAttribute(24, "class", "mb-4 me-2");
    builder.CloseComponent();
    builder.CloseElement();
    builder.AddMarkupContent(25, "\r\n\r\n    ");

    builder.OpenElement(26, "div");
    builder.OpenComponent<InputFile>(27);
    builder.AddAttribute(28, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnInputFileChange));
    builder.AddAttribute(29, "class", "mb-4 me-2 ");
    // The accept attribute only filters the browser's picker, and UploadFile does not check the
    // extension itself.
    builder.AddAttribute(30, "accept", ".csv");
    builder.CloseComponent();
    builder.CloseElement();
    builder.AddMarkupContent(31, "\r\n\r\n    ");

    builder.OpenElement(32, "div");
    builder.OpenComponent<RadzenButton>(33);
    builder.AddAttribute(34, "Text", "Upload");
    builder.AddAttribute(35, "Icon", "cloud_upload");
    // The lambda discards the mouse arguments because UploadFile takes none.
    builder.AddAttribute(36, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, args => UploadFile()));
    builder.AddAttribute(37, "class", "mb-4 me-2");
    builder.CloseComponent();
    builder.CloseElement();

    builder.CloseElement();
  }

}
