/*
 * A MudBlazor dialog built in code rather than markup lets the user drop or pick up to 50 CSV
 * files and upload them. A change in the file input fills `files` and the `fileNames` shown in the
 * drop zone. The Upload button then reads, compresses and sends each file through ApiHelper, and
 * records every outcome in `UploadedUrls` by file name. Once every result is in,
 * `OnUploadCompleted` receives that dictionary and the dialog closes with the same dictionary as
 * its Ok result. Each render method numbers its frames in steps of ten, so that sibling regions
 * never share a sequence number.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DordaNix.Library;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Shared;
public class UploadFiles : BasePage
{
    /// <summary>
    /// Supplied by the enclosing MudBlazor dialog; both Cancel and the Upload button's close step
    /// go through it, so the component has to be shown as a dialog.
    /// </summary>
    [CascadingParameter]
    MudDialogInstance MudDialog { get; set; }

    [Parameter]
    public EventCallback<Dictionary<string, string>> OnUploadCompleted { get; set; }

    [Parameter]
    public bool ShowHelpContent { get; set; }

    [Parameter]
    public bool ForCreate { get; set; }

    /// <summary>
    /// Maps each attempted file name to the URL the server returned, or to an empty string when
    /// that upload failed; it is never cleared, so a name uploaded again overwrites its earlier
    /// entry.
    /// </summary>
    Dictionary<string, string> UploadedUrls { get; set; } = new();

    /// <summary>
    /// Drives what the drop zone lists and whether the Upload and Clear buttons are enabled.
    /// </summary>
    IList<string> fileNames = new List<string>();

    /// <summary>
    /// Holds the browser files from the latest selection; the Upload button passes it to Upload.
    /// </summary>
    List<IBrowserFile> files = new();
    /// <summary>
    /// 5 * 1024 * 1024 = 5,242,880 bytes, used both to skip large files and as the read limit
    /// passed to OpenReadStream.
    /// </summary>
    private const long MaxFileSizeAllowed = 5 * 1024 * 1024;

    public UploadFiles()
          : base(true)
    {
    }

    protected override Task OnInitializedAsync()
    {
        return base.OnInitializedAsync();
    }



    /// <summary>
    /// Works in two passes: the first reads and submits each file and keeps its task, the second
    /// awaits those tasks and records the results.
    /// </summary>
    async Task Upload(IList<IBrowserFile> files)
    {
        List<Task<ApiResponse>> tasks = [];
        // Keyed by task, not by name, so each result still finds its file name when two selected
        // files share a name.
        Dictionary<Task<ApiResponse>, string> mapOfFileNameByTask = [];

        foreach (IBrowserFile file in files)
        {
            // Files are checked one at a time, so an oversized file is skipped while the other
            // files are still uploaded and their results reported.
            if (file.Size > MaxFileSizeAllowed)
            {
                // The limit is shown in MB: 5,242,880 / 1024 / 1024 = 5.
                DisplayError($"Selected file exceeds max allowed size of: {MaxFileSizeAllowed / 1024 / 1024} MB");
                continue;
            }

            var uploadedFile = new UploadFileRequest
            {
                FileName = file.Name,
                RunTimeEnvironment = RunTimeEnvironment.ToString()
            };

            // OpenReadStream throws for a file over the limit it is given, and the size check
            // above keeps such files from reaching this call.
            using (var stream = file.OpenReadStream(MaxFileSizeAllowed))
            {
                using (var ms = new MemoryStream())
                {
                    await stream.CopyToAsync(ms);
                    // The whole file is buffered in memory before compression, so the size cap
                    // also bounds this buffer; IsGZipped tells the receiver the content is
                    // compressed.
                    uploadedFile.FileContent = await DordaNix.Library.UtilsType.CompressAsync(ms.ToArray()).ConfigureAwait(false);
                    uploadedFile.IsGZipped = true;
                }
            }

            var t = ApiHelper.UploadFile(uploadedFile);
            tasks.Add(t);
            mapOfFileNameByTask.Add(t, file.Name);
        }

        // Results are awaited in selection order, and each task was created in the loop above
        // before any of them is awaited.
        foreach (var t in tasks)
        {
            var resp = await t.ConfigureAwait(false);
            var fileName = mapOfFileNameByTask[t];

            if (!resp.IsSuccessful)
            {
                // A failed file still gets an entry, an empty string, so the caller can see which
                // attempted files produced no URL.
                if (UploadedUrls.ContainsKey(fileName))
                    UploadedUrls[fileName] = string.Empty;
                else
                    UploadedUrls.Add(fileName, string.Empty);

                DisplayError($"Error uploading file '{fileName}': {resp.GetErrorMessages()}");
                continue;
            }

            // Only successful responses reach this conversion into an UploadFileResponse carrying
            // the URL.
            var convertedResponse = JTokenToDotNetObject.Convert<UploadFileResponse>(resp);

            if (UploadedUrls.ContainsKey(fileName))
                UploadedUrls[fileName] = convertedResponse.URL;
            else
                UploadedUrls.Add(fileName, convertedResponse.URL);

            DisplaySuccess($"File successfully uploaded: '{fileName}'");


        }

        // ConfigureAwait(false) may resume off the renderer's context, so the re-render and the
        // callback are marshalled back through InvokeAsync.
        await InvokeAsync(StateHasChanged).ConfigureAwait(false);

        // Runs only when a parent bound a handler; it receives the same dictionary instance that
        // later becomes the dialog result.
        if (OnUploadCompleted.HasDelegate)
        {
            await InvokeAsync(() => OnUploadCompleted.InvokeAsync(UploadedUrls)).ConfigureAwait(false);
        }
    }

    private void Cancel() => MudDialog.Cancel();

    void OnInputFileChanged(InputFileChangeEventArgs e)
    {
        if (e.FileCount > 50)
        {
            DisplayError("Too many files selected. Max allowed: 50");
            return;
        }

        // A new selection replaces the previous one rather than adding to it.
        files.Clear();

        // GetMultipleFiles throws if more than 50 files are selected, so the count is checked
        // before the selection is replaced.
        foreach (var file in e.GetMultipleFiles(50))
        {
            try
            {
                files.Add(file);
            }
            catch (Exception ex)
            {
                DisplayError($"Error uploading file. File: {file.Name} Error: {ex.Message}");
            }
        }

        // The names are rebuilt from `files`, so the list shown always matches what Upload will
        // send.
        fileNames = files.Select(f => f.Name).ToList();
    }

    /// <summary>
    /// Holds "drag-enter" while a drag is over the drop zone and null otherwise; it is appended to
    /// the paper's class.
    /// </summary>
    private string _dragEnterStyle;

    /// <summary>
    /// Handler for the Upload button: it shows a wait message, uploads, and then closes the dialog.
    /// </summary>
    private async Task Upload()
    {
        DisplayInfo($"Uploading file. Please wait...");

        await Upload(files).ConfigureAwait(false);

        // The dialog's Ok result carries `UploadedUrls`, including empty strings for failed files,
        // so a caller awaiting the dialog gets the same data as `OnUploadCompleted`.
        var res = DialogResult.Ok(UploadedUrls);
        await CloseMudDialog(MudDialog, res).ConfigureAwait(false);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)BuildDialogContent);
        builder.CloseComponent();
        // The file input styled as drag-drop-input spans 400px at zero opacity above the zone, so
        // a click or drop anywhere there reaches the input.
        builder.AddMarkupContent(2, "<style>\r\n    .drag-drop-zone {\r\n        display: flex;align-items: center;justify-content: center;transition: all .4s;height: 400px;\r\n    }\r\n    .drag-drop-input {\r\n        position: absolute;width: 100vw;height: 400px;opacity: 0;cursor:pointer;\r\n        z-index:2;\r\n        border: 1px solid red;\r\n    }\r\n    .drag-enter {\r\n        box-shadow: var(--mud-elevation-10);\r\n    }\r\n    .list{\r\n        padding:2em;min-width:100%;\r\n    }\r\n</style>");
    }

    void BuildDialogContent(RenderTreeBuilder builder)
    {
        // The help grid is rendered only when the parent sets `ShowHelpContent`.
        if (ShowHelpContent)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddComponentParameter(1, "Spacing", 1);
            builder.AddComponentParameter(2, "Class", "my-2");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)BuildHelpContent);
            builder.CloseComponent();
        }

        builder.OpenComponent<MudPaper>(10);
        // These callbacks only change the field; the EventCallback re-renders the component
        // afterwards, and that re-render applies the new class.
        builder.AddComponentParameter(11, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, () => { _dragEnterStyle = "drag-enter"; }));
        builder.AddComponentParameter(12, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, () => { _dragEnterStyle = null; }));
        builder.AddComponentParameter(13, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, () => { _dragEnterStyle = null; }));
        // With no drag in progress the class is "drag-drop-zone " with a trailing space; during a
        // drag it is "drag-drop-zone drag-enter".
        builder.AddComponentParameter(14, "Class", "drag-drop-zone " + _dragEnterStyle);
        builder.AddAttribute(15, "ChildContent", (RenderFragment)BuildDropZoneContent);
        builder.CloseComponent();

        builder.OpenComponent<MudGrid>(20);
        builder.AddComponentParameter(21, "Justify", Justify.Center);
        builder.AddComponentParameter(22, "Spacing", 4);
        builder.AddComponentParameter(23, "Class", "mt-5");
        builder.AddAttribute(24, "ChildContent", (RenderFragment)BuildButtons);
        builder.CloseComponent();
    }

    void BuildHelpContent(RenderTreeBuilder builder)
    {
        // The picture note is added only when `SharedAppState` reports a non-desktop app.
        if (!SharedAppState.IsDesktop)
        {
            AddHelpText(builder, 0, "*** URLs for pictures are NOT specified in the CSV. Rather, import the CSV file and then attach pictures to the listings (or listing Templates) ***");
        }

        AddHelpText(builder, 10, "*** If you upload a file now that was also previously uploaded, only additional rows will be used to create new Listings (or Listing Templates) ***");
        AddHelpLink(builder, 20, "https://app.listing-helper.example/_content/WLWebApp.RazorClassLibrary2/assets/sample-csvs/CreateListingsInstructions.html", "See instructions");
        AddHelpLink(builder, 30, "https://app.listing-helper.example/_content/WLWebApp.RazorClassLibrary2/assets/sample-csvs/CreateListings.csv", "Download sample CSV file");
    }

    /// <summary>
    /// Uses three consecutive sequence numbers, so a call at 10 takes 10, 11 and 12; callers space
    /// their calls ten apart to avoid overlap.
    /// </summary>
    static void AddHelpText(RenderTreeBuilder builder, int sequence, string text)
    {
        builder.OpenComponent<MudItem>(sequence);
        builder.AddComponentParameter(sequence + 1, "xs", 12);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudText>(0);
            item.AddComponentParameter(1, "Typo", Typo.subtitle2);
            item.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Same layout and sequence rule as AddHelpText, but the text becomes a link that opens in a
    /// new tab through Target "_blank".
    /// </summary>
    static void AddHelpLink(RenderTreeBuilder builder, int sequence, string href, string text)
    {
        builder.OpenComponent<MudItem>(sequence);
        builder.AddComponentParameter(sequence + 1, "xs", 12);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudLink>(0);
            item.AddComponentParameter(1, "Href", href);
            item.AddComponentParameter(2, "Target", "_blank");
            item.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    void BuildDropZoneContent(RenderTreeBuilder builder)
    {
        // Multiple selection is allowed, and accept=".csv" only sets the browser picker's filter;
        // OnInputFileChanged still enforces the 50-file limit.
        builder.OpenComponent<InputFile>(0);
        builder.AddComponentParameter(1, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnInputFileChanged));
        builder.AddComponentParameter(2, "multiple", true);
        builder.AddComponentParameter(3, "class", "drag-drop-input");
        builder.AddComponentParameter(4, "accept", ".csv");
        builder.CloseComponent();

        // With nothing selected the placeholder text is shown, and the early return skips the file
        // list.
        if (fileNames.Count == 0)
        {
            builder.OpenComponent<MudText>(10);
            builder.AddComponentParameter(11, "Typo", Typo.h3);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Drag and drop files here or click")));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudList<string>>(20);
        builder.AddComponentParameter(21, "Style", "padding:2em;width:100%;");
        builder.AddComponentParameter(22, "Dense", true);
        builder.AddAttribute(23, "ChildContent", (RenderFragment)(list =>
        {
            foreach (var file in fileNames)
            {
                list.OpenComponent<MudListItem<string>>(0);
                list.AddAttribute(1, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudChip<string>>(0);
                    item.AddComponentParameter(1, "Color", Color.Dark);
                    item.AddComponentParameter(2, "Style", "width:60px; overflow:hidden;");
                    // The chip shows the text after the last dot: "listings.csv" gives "csv", and
                    // a name without a dot shows in full, clipped to 60px.
                    item.AddComponentParameter(3, "Text", file.Split(".").Last());
                    item.CloseComponent();
                    item.AddContent(4, file);
                }));
                // Keying by name lets Blazor match list items across renders instead of by
                // position.
                list.SetKey(file);
                list.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    void BuildButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudButton>(0);
            // Disabled while `fileNames` is empty, so Upload runs only after a selection.
            item.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Upload()));
            item.AddComponentParameter(2, "Disabled", !fileNames.Any());
            item.AddComponentParameter(3, "Color", Color.Primary);
            item.AddComponentParameter(4, "Variant", Variant.Filled);
            item.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Upload")));
            item.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(10);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudButton>(0);
            // Empties only the displayed names, which disables both buttons and brings back the
            // placeholder text.
            item.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => fileNames.Clear()));
            item.AddComponentParameter(2, "Disabled", !fileNames.Any());
            item.AddComponentParameter(3, "Color", Color.Secondary);
            item.AddComponentParameter(4, "Variant", Variant.Outlined);
            item.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Clear")));
            item.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(20);
        builder.AddAttribute(21, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudButton>(0);
            // Always enabled, so the dialog can be dismissed at any point.
            item.AddComponentParameter(1, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            item.AddComponentParameter(2, "Color", Color.Secondary);
            item.AddComponentParameter(3, "Variant", Variant.Outlined);
            item.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Cancel")));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
