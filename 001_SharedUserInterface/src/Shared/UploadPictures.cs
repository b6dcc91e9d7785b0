/*
 * A MudBlazor dialog lets the user click or drop image files, lists them, and uploads them one at
 * a time when Upload is pressed. The markup is built by hand: BuildRenderTree wraps a drop zone
 * (BuildDropZone, BuildFileList) and a button row (BuildButtons) in a MudDialog. The `files` list
 * is shared between them and decides what is shown and whether Upload and Clear are enabled.
 * OnInputFileChanged refills `files` on each selection. Upload passes each file to UploadImage,
 * stores the results by file name in UploadedUrls, raises OnPicturesUploaded and closes the dialog
 * with those results.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using MudBlazor.Utilities;
using SharedUserInterface.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SharedUserInterface.Shared;

public class UploadPictures : BasePage
{
    /// <summary>
    /// BuildRenderTree emits this CSS after the dialog. The file input is transparent and
    /// absolutely positioned over the 400px drop zone, so a click or drop anywhere there reaches
    /// the input; drag-enter raises the zone's elevation.
    /// </summary>
    private const string DragDropStyles = "<style>\r\n    .drag-drop-zone {\r\n        display: flex;align-items: center;justify-content: center;transition: all .4s;height: 400px;\r\n    }\r\n    .drag-drop-input {\r\n        position: absolute;width: 100vw;height: 400px;opacity: 0;cursor:pointer;\r\n        z-index:2;\r\n        border: 1px solid red;\r\n    }\r\n    .drag-enter {\r\n        box-shadow: var(--mud-elevation-10);\r\n    }\r\n    .list{\r\n        padding:2em;min-width:100%;\r\n    }\r\n</style>";

    public UploadPictures() : base(true)
    {
    }

    /// <summary>
    /// Cascaded from the enclosing MudBlazor dialog; Cancel and Upload close through it, so the
    /// component has to be shown as a dialog.
    /// </summary>
    [CascadingParameter]
    MudDialogInstance MudDialog { get; set; }

    [Parameter]
    public int PictureWidth { get; set; } = 200;

    /// <summary>
    /// Receives the whole UploadedUrls dictionary after each upload run, including results kept
    /// from earlier runs.
    /// </summary>
    [Parameter]
    public EventCallback<Dictionary<string, UploadImageResult>> OnPicturesUploaded { get; set; }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Files are awaited one after another, so the progress message counts up 1/N, 2/N and so on.
    /// With three files of which one fails, the run ends with "1 pictures failed to upload".
    /// </summary>
    private async Task Upload(IList<IBrowserFile> files)
    {
        DisplayInfo($"Uploading {files.Count} pictures...");

        int nbrFailed = 0;
        int picIdx = 0;
        foreach (var file in files)
        {
            DisplayInfo($"Uploading {++picIdx}/{files.Count} pictures...");
            var uploadResult = await UploadImage(file).ConfigureAwait(false);
            // Results are keyed by file name: a second file with the same name, or a retry,
            // replaces the earlier entry, leaving one result per name.
            if (!UploadedUrls.TryAdd(uploadResult.FileName, uploadResult))
            {
                UploadedUrls[uploadResult.FileName] = uploadResult;
            }
            // A failed result is still stored, so receivers can see which names failed.
            if (!uploadResult.IsImageUploadSuccessful) nbrFailed++;
        }

        if (nbrFailed == 0)
        {
            DisplaySuccess("All Pictures successfully uploaded");
        }
        else
        {
            DisplayError($"{nbrFailed} pictures failed to upload, please try again.");
        }

        // After ConfigureAwait(false) the code may not be on the renderer's context, so
        // InvokeAsync marshals the re-render and the callback back onto it.
        await InvokeAsync(StateHasChanged).ConfigureAwait(false);

        if (OnPicturesUploaded.HasDelegate)
        {
            await InvokeAsync(() => OnPicturesUploaded.InvokeAsync(UploadedUrls)).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Kept for the dialog's lifetime and not cleared here, so results build up across repeated
    /// uploads.
    /// </summary>
    Dictionary<string, UploadImageResult> UploadedUrls { get; set; } = new();

    /// <summary>
    /// The current selection; read by BuildDropZone, BuildFileList and BuildButtons on every
    /// render.
    /// </summary>
    List<IBrowserFile> files = new List<IBrowserFile>();

    // what the user has selected and is going to upload when they click the upload button.
    private void OnInputFileChanged(InputFileChangeEventArgs e)
    {
        // Clearing first makes a new selection replace the previous one instead of appending to
        // it.
        files.Clear();

        // GetMultipleFiles throws if more than 50 files are selected; the selection is then
        // rejected with an error message.
        IReadOnlyList<IBrowserFile> tempFiles;
        try
        {
            tempFiles = e.GetMultipleFiles(50);
        }
        catch (InvalidOperationException ex)
        {
            DisplayError("Error selecting files: " + ex.Message);
            return;
        }

        foreach (var file in tempFiles)
        {
            try
            {
                files.Add(file);
            }
            catch (Exception ex)
            {
                DisplayError("Error uploading file. File: " + file.Name + " Error: " + ex.Message);
            }
        }
    }

    /// <summary>
    /// Closes the dialog as cancelled, without any result.
    /// </summary>
    private void Cancel() => MudDialog.Cancel();

    /// <summary>
    /// Upload button handler: once every file has been processed, the dialog closes with
    /// DialogResult.Ok carrying the same dictionary that OnPicturesUploaded received.
    /// </summary>
    private async Task Upload()
    {
        await Upload(files).ConfigureAwait(false);
        DialogResult closeResult = DialogResult.Ok(UploadedUrls);
        await CloseMudDialog(MudDialog, closeResult).ConfigureAwait(false);
    }

    /// <summary>
    /// Extra class added to the drop zone while a drag is over it; cleared on drag leave or drag
    /// end. When null, the Class value is "drag-drop-zone " with a trailing space.
    /// </summary>
    string _dragEnterStyle = null;

    /// <summary>
    /// Sequence numbers are fixed constants per call site, which Blazor's diffing uses to match
    /// frames between renders; the style markup sits after the dialog, not inside it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBlazor.MudDialog>(0);
        builder.AddAttribute(1, "DialogContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudPaper>(2);
            content.AddAttribute(3, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, () => _dragEnterStyle = "drag-enter"));
            content.AddAttribute(4, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, () => _dragEnterStyle = null));
            content.AddAttribute(5, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, () => _dragEnterStyle = null));
            content.AddAttribute(6, "Class", "drag-drop-zone " + _dragEnterStyle);
            content.AddAttribute(7, "ChildContent", (RenderFragment)BuildDropZone);
            content.CloseComponent();

            content.OpenComponent<MudGrid>(8);
            content.AddAttribute(9, "Justify", Justify.Center);
            content.AddAttribute(10, "Spacing", 4);
            content.AddAttribute(11, "Class", "mt-5");
            content.AddAttribute(12, "ChildContent", (RenderFragment)BuildButtons);
            content.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(13, DragDropStyles);
    }

    /// <summary>
    /// The InputFile is rendered in both branches, so the zone still accepts a click or drop while
    /// the list is shown.
    /// </summary>
    private void BuildDropZone(RenderTreeBuilder builder)
    {
        builder.OpenComponent<InputFile>(20);
        builder.AddAttribute(21, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnInputFileChanged));
        builder.AddAttribute(22, "multiple", true);
        builder.AddAttribute(23, "class", "drag-drop-input");
        // The accept list limits the browser's file picker to these extensions.
        builder.AddAttribute(24, "accept", ".jpg, .jpeg, .png, .gif");
        builder.CloseComponent();

        if (files.Count == 0)
        {
            builder.OpenComponent<MudText>(25);
            builder.AddAttribute(26, "Typo", Typo.h3);
            builder.AddAttribute(27, "ChildContent", (RenderFragment)(text => text.AddContent(28, "Drag and drop files here or click")));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudList<string>>(29);
            builder.AddAttribute(30, "Style", "padding:2em;width:100%;height:100%;overflow:scroll;");
            builder.AddAttribute(31, "Dense", true);
            builder.AddAttribute(32, "ChildContent", (RenderFragment)BuildFileList);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// The chip shows the text after the last dot, for example "photo.final.jpg" gives "jpg"; a
    /// name without a dot shows the whole name.
    /// </summary>
    private void BuildFileList(RenderTreeBuilder builder)
    {
        foreach (var file in files)
        {
            builder.OpenComponent<MudListItem<string>>(40);
            builder.AddAttribute(41, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenComponent<MudChip<string>>(42);
                item.AddAttribute(43, "Color", Color.Dark);
                item.AddAttribute(44, "Style", "width:60px; overflow:hidden;");
                item.AddAttribute(45, "Text", file.Name.Split(".").Last());
                item.CloseComponent();
                item.AddMarkupContent(46, " ");
                item.AddContent(47, file.Name);
            }));
            // Keying items by file name lets the diff match list entries across re-renders instead
            // of by position.
            builder.SetKey(file.Name);
            builder.CloseComponent();
        }
    }

    private void BuildButtons(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudItem>(50);
        builder.AddAttribute(51, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudButton>(52);
            item.AddAttribute(53, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Upload));
            // Evaluated at render time, so Upload and Clear stay disabled until at least one file
            // is selected.
            item.AddAttribute(54, "Disabled", !files.Any());
            item.AddAttribute(55, "Color", Color.Primary);
            item.AddAttribute(56, "Variant", Variant.Filled);
            item.AddAttribute(57, "ChildContent", (RenderFragment)(label => label.AddContent(58, "Upload")));
            item.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(60);
        builder.AddAttribute(61, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudButton>(62);
            // Bound straight to files.Clear; the EventCallback re-renders the component
            // afterwards, so the prompt text returns and the buttons disable.
            item.AddAttribute(63, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, files.Clear));
            item.AddAttribute(64, "Disabled", !files.Any());
            item.AddAttribute(65, "Color", Color.Secondary);
            item.AddAttribute(66, "Variant", Variant.Outlined);
            item.AddAttribute(67, "ChildContent", (RenderFragment)(label => label.AddContent(68, "Clear")));
            item.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudItem>(70);
        builder.AddAttribute(71, "ChildContent", (RenderFragment)(item =>
        {
            item.OpenComponent<MudButton>(72);
            // Cancel has no Disabled binding and can be pressed with or without a selection.
            item.AddAttribute(73, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
            item.AddAttribute(74, "Color", Color.Secondary);
            item.AddAttribute(75, "Variant", Variant.Outlined);
            item.AddAttribute(76, "ChildContent", (RenderFragment)(label => label.AddContent(77, "Cancel")));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
