/*
 * Shows the storage locations from the API in a table sorted by name, with a toolbar to add, edit
 * or delete one. Load fetches the list, converts it to StorageLocation objects and sorts it with
 * LocatioComparer. The toolbar handlers open an editor dialog or a confirmation box, then call
 * Save or Delete, which go to the API and reload the list. The render method shows a Loading
 * component until the first load has run, then the toolbar and the table. It also captures the
 * table reference that the edit and delete handlers read the selected row from.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using DordaNix.Library;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Pages;

[Route("/StorageLocations")]
public class StorageLocations : BasePage
{
    /// <summary>
    /// One comparer instance is reused by every Load to sort the fetched list by LocationName.
    /// </summary>
    private readonly LocatioComparer locationComparer = new();

    /// <summary>
    /// Stays null until a load succeeds; a failed reload keeps the previous list, so the table goes
    /// on showing the last good data.
    /// </summary>
    private List<StorageLocation> AvailableModels;
    /// <summary>
    /// Set only after the first Load finishes, and set even if that load failed, so the page leaves
    /// its loading state either way.
    /// </summary>
    private bool isInitialized;
    /// <summary>
    /// Filled by the component reference capture when the table renders; the edit and delete
    /// handlers read SelectedItem from it.
    /// </summary>
    private MudTable<StorageLocation> table;

    public StorageLocations()
        : base(true) { }

    /// <inheritdoc/>
    protected async override Task OnInitializedAsync()
    {
        // The base page initialises first, and only then is the list requested.
        await base.OnInitializedAsync().ConfigureAwait(false);
        
        await Load().ConfigureAwait(false);
        
        // Setting the flag after awaiting Load means the first render after initialisation already
        // has the data, or the error, in place.
        isInitialized = true;
    }

    private async Task Load()
    {
        // The raw response is checked by ProcessResponse before any conversion, so a failed call
        // never reaches the JSON conversion.
        var loaded = await ApiHelper.GetStorageLocations().ConfigureAwait(false);
        if (ProcessResponse(loaded))
        {
            AvailableModels = JTokenToDotNetObject.Convert<List<StorageLocation>>(loaded);
            // Sorting in place after conversion gives alphabetical rows, for example "Annex"
            // before "Berth", and nulls first if any are present.
            AvailableModels.Sort(locationComparer);
        }
        else
        {
            DisplayError(loaded.GetErrorMessages());
        }
    }

    private async Task Save(StorageLocation model)
    {
        // The request body is built from the model's values whichever branch runs, so create and
        // update send the same shape.
        var req = model.CreateTargetFromSource<StorageLocationRequest, StorageLocation>();
        ApiResponse result;
        // A positive LocationId marks a row that already exists on the server and becomes an
        // update. A new StorageLocation, whose LocationId is still 0, takes the create branch.
        if (model.LocationId > 0)
        {
            result = await ApiHelper.UpdateStorageLocation(model.LocationId, req).ConfigureAwait(false);
        }
        else
        {
            result = await ApiHelper.CreateStorageLocation(req).ConfigureAwait(false);
        }
        
        if (!ProcessResponse(result))
        {
            DisplayError(result.GetErrorMessages());
        }

        // The reload runs whether or not the save succeeded, so the table shows server state
        // rather than the values typed into the dialog.
        await Load().ConfigureAwait(false);
    }

    private async Task Delete(StorageLocation model)
    {
        var req = model.CreateTargetFromSource<StorageLocationRequest, StorageLocation>();
        // The delete call takes both the id and a request body built from the model.
        var loaded = await ApiHelper.DeleteStorageLocation(model.LocationId, req).ConfigureAwait(false);
        // Unlike Save, the list is reloaded only when the delete succeeded; on failure the current
        // rows stay as they are.
        if (ProcessResponse(loaded))
        {
            await Load().ConfigureAwait(false);
        }
        else
        {
            DisplayError(loaded.GetErrorMessages());
        }
    }


    /// <summary>
    /// Each sequence number passed to the builder is a fixed constant, which lets Blazor diff
    /// renders by position. New elements need numbers that are unique within this method.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<MudContainer>(0);
        __builder.AddComponentParameter(1, "class", "px-0 px-lg-3 px-md-3 mx-auto bg-f py-3 my-3");
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)((__builder2) =>
        {
            // Until initialisation completes, only the Loading component is emitted and the rest
            // of the tree is skipped.
            if (!isInitialized)
            {
                __builder2.OpenComponent<Loading>(3);
                __builder2.CloseComponent();
                return;
            }

            __builder2.OpenComponent<MudGrid>(4);
            __builder2.AddComponentParameter(5, "Spacing", 1);
            __builder2.AddAttribute(6, "ChildContent", (RenderFragment)((__builder3) =>
            {
                __builder3.OpenComponent<MudItem>(7);
                __builder3.AddComponentParameter(8, "xs", 12);
                __builder3.AddAttribute(9, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.OpenComponent<MudToolBar>(10);
                    __builder4.AddAttribute(11, "ChildContent", (RenderFragment)((__builder5) =>
                    {
                        __builder5.OpenComponent<MudSpacer>(12);
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(13, "\r\n                    ");
                        __builder5.OpenComponent<MudTooltip>(14);
                        __builder5.AddComponentParameter(15, "Text", "Add");
                        __builder5.AddComponentParameter(16, "Placement", Placement.End);
                        __builder5.AddAttribute(17, "ChildContent", (RenderFragment)((__builder6) =>
                        {
                            __builder6.OpenComponent<MudIconButton>(18);
                            __builder6.AddComponentParameter(19, "Icon", Icons.Material.Rounded.Add);
                            __builder6.AddComponentParameter(20, "Color", Color.Primary);
                            __builder6.AddComponentParameter(21, "Size", Size.Medium);
                            __builder6.AddComponentParameter(22, "Class", "mx-2");
                            // Each toolbar button binds to its handler through
                            // EventCallback.Factory with this component as receiver, so Blazor
                            // re-renders the page after the handler completes.
                            __builder6.AddComponentParameter(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddLocation));
                            __builder6.CloseComponent();
                        }));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(24, "\r\n                    ");
                        __builder5.OpenComponent<MudTooltip>(25);
                        __builder5.AddComponentParameter(26, "Text", "Edit");
                        __builder5.AddComponentParameter(27, "Placement", Placement.End);
                        __builder5.AddAttribute(28, "ChildContent", (RenderFragment)((__builder6) =>
                        {
                            __builder6.OpenComponent<MudIconButton>(29);
                            __builder6.AddComponentParameter(30, "Icon", Icons.Material.Rounded.Edit);
                            __builder6.AddComponentParameter(31, "Color", Color.Primary);
                            __builder6.AddComponentParameter(32, "Size", Size.Medium);
                            __builder6.AddComponentParameter(33, "Class", "mx-2");
                            __builder6.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, EditLocation));
                            __builder6.CloseComponent();
                        }));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(35, "\r\n                    ");
                        __builder5.OpenComponent<MudTooltip>(36);
                        __builder5.AddComponentParameter(37, "Text", "Delete");
                        __builder5.AddComponentParameter(38, "Placement", Placement.End);
                        __builder5.AddAttribute(39, "ChildContent", (RenderFragment)((__builder6) =>
                        {
                            __builder6.OpenComponent<MudIconButton>(40);
                            __builder6.AddComponentParameter(41, "Icon", Icons.Material.Rounded.Delete);
                            __builder6.AddComponentParameter(42, "Color", Color.Primary);
                            __builder6.AddComponentParameter(43, "Size", Size.Medium);
                            __builder6.AddComponentParameter(44, "Class", "mx-2");
                            __builder6.AddComponentParameter(45, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, DeleteLocation));
                            __builder6.CloseComponent();
                        }));
                        __builder5.CloseComponent();
                    }));
                    __builder4.CloseComponent();
                }));
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();

            // The table is rendered in the same pass as the toolbar, so the reference capture
            // below has run by the time any toolbar button can be clicked.
            __builder2.OpenComponent<MudTable<StorageLocation>>(46);
            // The table receives the same list instance that Load replaces, so each successful
            // reload is picked up on the next render.
            __builder2.AddComponentParameter(47, "Items", AvailableModels);
            __builder2.AddComponentParameter(48, "OnRowClick", EventCallback.Factory.Create<TableRowClickEventArgs<StorageLocation>>(this, OnRowClick));
            __builder2.AddComponentParameter(49, "Dense", true);
            __builder2.AddComponentParameter(50, "Hover", true);
            __builder2.AddComponentParameter(51, "Bordered", true);
            __builder2.AddComponentParameter(52, "Striped", true);
            __builder2.AddComponentParameter(53, "Height", "70vh");
            // The row index the table supplies is ignored; each row's style comes from
            // SetRowStyle, given the captured table and the row item.
            __builder2.AddComponentParameter(54, "RowStyleFunc", new Func<StorageLocation, int, string>((d, i) => SetRowStyle(table, d)));
            __builder2.AddComponentParameter(55, "Style", "border:none;border-top:1px solid var(--a-clr);");
            __builder2.AddAttribute(56, "HeaderContent", (RenderFragment)((__builder3) =>
            {
                __builder3.OpenComponent<MudTh>(57);
                __builder3.AddAttribute(58, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.AddContent(59, "Name");
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(60, "\r\n                ");
                __builder3.OpenComponent<MudTh>(61);
                __builder3.AddAttribute(62, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.AddContent(63, "Country");
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(64, "\r\n                ");
                __builder3.OpenComponent<MudTh>(65);
                __builder3.AddAttribute(66, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.AddContent(67, "Postal Code");
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(68, "\r\n                ");
                __builder3.OpenComponent<MudTh>(69);
                __builder3.AddAttribute(70, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.AddContent(71, "Location");
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(72, "\r\n                ");
                __builder3.OpenComponent<MudTh>(73);
                __builder3.AddAttribute(74, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.AddContent(75, "Id");
                }));
                __builder3.CloseComponent();
            }));
            // The row template emits the cells in the same order as the header cells above. A
            // column added to one must be added to the other at the same position.
            __builder2.AddAttribute(76, "RowTemplate", (RenderFragment<StorageLocation>)((context) => (__builder3) =>
            {
                __builder3.OpenComponent<MudTd>(77);
                __builder3.AddComponentParameter(78, "DataLabel", "Name");
                __builder3.AddAttribute(79, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.AddContent(80, context.LocationName);
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(81, "\r\n                ");
                __builder3.OpenComponent<MudTd>(82);
                __builder3.AddComponentParameter(83, "DataLabel", "Country");
                __builder3.AddAttribute(84, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.AddContent(85, context.Country);
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(86, "\r\n                ");
                __builder3.OpenComponent<MudTd>(87);
                __builder3.AddComponentParameter(88, "DataLabel", "Postal Code");
                __builder3.AddAttribute(89, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.AddContent(90, context.PostalCode);
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(91, "\r\n                ");
                __builder3.OpenComponent<MudTd>(92);
                __builder3.AddComponentParameter(93, "DataLabel", "Location");
                __builder3.AddAttribute(94, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.AddContent(95, context.Location);
                }));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(96, "\r\n                ");
                __builder3.OpenComponent<MudTd>(97);
                __builder3.AddComponentParameter(98, "DataLabel", "Id");
                __builder3.AddAttribute(99, "ChildContent", (RenderFragment)((__builder4) =>
                {
                    __builder4.AddContent(100, context.LocationId);
                }));
                __builder3.CloseComponent();
            }));
            // The capture stores the rendered MudTable instance in the table field.
            __builder2.AddComponentReferenceCapture(101, (__value) =>
            {
                table = (MudTable<StorageLocation>)__value;
            });
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
    }

    private async Task AddLocation()
    {
        // The dialog edits this fresh instance directly, and Save then sends the edited object.
        // Its LocationId keeps its default, so Save creates a new location.
        var model = new StorageLocation();
        var dialogParams = new DialogParameters { { "Model", model } };
        // The editor receives the model under the parameter name "Model", which must match the
        // parameter the editor declares.
        var result = await this.ShowDialogAndGetResult<StorageLocationEditor>("Add Storage Location", dialogParams);   

        if (!result.Canceled)
        {
            await Save(model).ConfigureAwait(false);
            // The awaits above use ConfigureAwait(false) and may resume off the renderer's
            // context, so the re-render is routed through InvokeAsync.
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
    }

    private async Task EditLocation()
    {
        // With no row selected there is nothing to edit, so the user gets an error and no dialog
        // opens.
        if (table.SelectedItem == null)
        {
            DisplayError("Please select a location");
            return;
        }
        // A copy of the selected row is handed to the editor, so edits leave the instance shown
        // in the table untouched. Save then sends that copy.
        var model = table.SelectedItem.CreateTargetFromSource<StorageLocation, StorageLocation>();
        var dialogParams = new DialogParameters { { "Model", model } };
        var result = await this.ShowDialogAndGetResult<StorageLocationEditor>("Edit Storage Location", dialogParams);

        if (!result.Canceled)
        {
            // The edited copy still carries the selected row's LocationId, so Save takes the
            // update branch for it.
            await Save(model).ConfigureAwait(false);
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
    }

    private async Task DeleteLocation()
    {
        if (table.SelectedItem == null)
        {
            DisplayError("Please select a location");
            return;
        }
        // The selected instance itself is used here, not a copy, since only its name goes into the
        // prompt and its id and values into the delete request.
        var model = table.SelectedItem;

        MessageBoxOptions options = new()
        {
            Title = "Delete Location?",
            Message = $"Are you sure you want to delete location '{model.LocationName}'",
            YesText = "Yes, I'm sure'",
            NoText = "Never mind"
        };
            
        var res = await ShowDialogMessageBox(options);
        // Comparing with true means only an explicit yes proceeds; any other result from the
        // message box leaves the location in place.
        if (res == true)
        {
            await Delete(model).ConfigureAwait(false);
            // As in the other handlers, the re-render is routed through InvokeAsync because the
            // awaits may have resumed off the renderer's context.
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
    }

    private void OnRowClick()
    {

    }
}

public class LocatioComparer : IComparer<StorageLocation>
{
    /// <summary>
    /// Orders locations by LocationName with string.CompareTo, which compares using the current
    /// culture. Null entries sort before any non-null entry, and two nulls compare equal.
    /// </summary>
    public int Compare(StorageLocation x, StorageLocation y)
    {
        if (x == null && y == null)
        {
            return 0;
        }

        if (x == null)
        {
            return -1;
        }

        if (y == null)
        {
            return 1;
        }

        return x.LocationName.CompareTo(y.LocationName);
    }
}
