/*
 * Code-behind for a page that lets the user build, save and delete column layouts for a few view
 * types. Choosing a view type fetches that type's columns and saved layouts from the API. Choosing
 * a layout then fetches its details and moves its columns from the available list into the
 * selected list. Drag-and-drop handlers move columns between the two tables and reorder the
 * selected list, using a flag set when a drag starts. Saving or deleting reloads the view type,
 * which clears the chosen layout and its columns.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;

using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;
using DordaNix.Library.Messages;
using CommunityToolkit.Mvvm.Messaging;
using System;

namespace SharedUserInterface.Pages;

[Route("/ManageLayouts")]
public partial class ManageLayouts : BasePage

{
    /// <summary>Initializes a new instance of the <see cref="ManageLayouts" /> class.</summary>
    public ManageLayouts() : base(true)
    {
        // Only these view types are offered in the page's view type choice.
        AvailableViewTypes.Add(ViewTypeEnum.ListingView);
        AvailableViewTypes.Add(ViewTypeEnum.ListingTemplateView);
        AvailableViewTypes.Add(ViewTypeEnum.TransactionView);
    }

    /// <inheritdoc />
	protected override async Task OnInitializedAsync()
	{
		// calls the base's initialization to ensure authentication redirection etc is consistent
		await base.OnInitializedAsync().ConfigureAwait(false);
    }

    private readonly List<ViewTypeEnum> AvailableViewTypes = new();

    private ViewTypeEnum SelectedViewType;
    private List<ColumnProperty> AvailableColumns = new();
    /// <summary>
    /// Mirrors the rows ticked in the available columns table; the drop handlers read it and then
    /// clear it together with the table's own selection.
    /// </summary>
    private HashSet<ColumnProperty> AvailableColumnsSelected = new();
    private List<ColumnProperty> SelectedColumns = new();
    private HashSet<ColumnProperty> SelectedColumnsSelected = new();
    private List<ViewResponse> AvailableLayouts = new();
    private ViewResponse SelectedLayout;
    private ViewResponse SelectedLayoutDetails;
    /// <summary>
    /// Prefilled with the loaded layout's name, so keeping it saves over that layout and changing
    /// it makes a new one.
    /// </summary>
    private string SaveAsLayoutName;
    private MudTable<ColumnProperty> availableColumnsTable;
    private MudTable<ColumnProperty> selectedColumnsTable;

    private async Task OnSelectedViewTypeChangedAsync(ViewTypeEnum selectedViewType)
    {
        // Both API calls must succeed before the lists are reset; if the second call fails,
        // AvailableColumns already holds the new type's columns while the old layout and selected
        // columns remain.
        SelectedViewType = selectedViewType;

        ApiResponse response = await ApiHelper.GetListOfLayoutColumnsForViewType(SelectedViewType);

        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());
            return;
        }
        
        AvailableColumns = JTokenToDotNetObject.Convert<List<ColumnProperty>>(response);
        SortAvailableColumns();

        response = await ApiHelper.GetListOfLayoutsForViewType(SelectedViewType);

        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());
            return;
        }

        AvailableLayouts = JTokenToDotNetObject.Convert<List<ViewResponse>>(response);
        SelectedLayout = null;
        SelectedColumns = new();
    }

    async Task OnSelectedLayoutChangedAsync(ViewResponse selectedLayout)
    {
        SelectedLayout = selectedLayout;

        ApiResponse response = await ApiHelper.GetLayoutDetails(SelectedViewType, SelectedLayout.ViewName, SelectedLayout.IsSystem).ConfigureAwait(false);
        if(!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());
            return;
        }

        SelectedLayoutDetails = JTokenToDotNetObject.Convert<ViewResponse>(response);

        // Columns of the previously loaded layout go back to the available list before the new
        // layout's columns are taken, so none are lost when switching layouts.
        AvailableColumns.AddRange(SelectedColumns);
        SortAvailableColumns();
        SelectedColumns = SelectedLayoutDetails.Columns;
        foreach (var cp in SelectedColumns)
        {
            // Matched by DocumentType and PropertyName rather than by reference, because the
            // layout's columns come from a separate deserialization.
            var column = AvailableColumns.FirstOrDefault(x => x.DocumentType == cp.DocumentType && x.PropertyName == cp.PropertyName);
            if (column != null)
            {
                AvailableColumns.Remove(column);
            }
        }

        // Puts the layout's columns in ascending DisplayIndex order.
        SelectedColumns.Sort((ColumnProperty x, ColumnProperty y) =>
        {
            if (x.DisplayIndex > y.DisplayIndex)
            {
                return 1;
            }

            return -1;
        });

        SaveAsLayoutName = SelectedLayout.ViewName;
    }

    private void OnAvailableColumnsSelected(HashSet<ColumnProperty> selectedColumns)
    {
        AvailableColumnsSelected = selectedColumns;
    }

    private void OnSelectedColumnsSelected(HashSet<ColumnProperty> selectedColumns)
    {
        SelectedColumnsSelected = selectedColumns;
    }

    void SortAvailableColumns()
    {
        if (AvailableColumns == null)
        {
            return;
        }

        AvailableColumns.Sort((ColumnProperty x, ColumnProperty y) =>
        {
            // Culture-sensitive comparison of ColumnTitle.
            return x.ColumnTitle.CompareTo(y.ColumnTitle);
        });
    }

    private async Task SaveLayoutAsync()
    {
		if (string.IsNullOrWhiteSpace(SaveAsLayoutName))
		{
			DisplayError("Layout name must be entered");

			return;
		}

		// The name "Overview" is refused regardless of case.
		if (SaveAsLayoutName.Equals("Overview", StringComparison.InvariantCultureIgnoreCase))
        {
            DisplayError("Layout name 'Overview' is a reserved name. Please use a fifferent name.");

            return;
        }
        else if (SelectedColumns.Count == 0)
        {
            DisplayError("At least one column must be selected");

            return;
        }

        ViewRequest request = new()
        {
            ViewType = SelectedViewType,
            ViewName = SaveAsLayoutName,
            NumOfFrozenColumns = null
        };

        // Columns are sent in the current order of SelectedColumns.
        foreach (ColumnProperty p in SelectedColumns)
        {
            ViewColumnRequest vcr = new()
            {
                DocumentType = p.DocumentType.ToString(),
                PropertyName = p.PropertyName,
            };

            request.Columns.Add(vcr);
        }

        // True when the name differs from the loaded layout's name or when no layout is loaded,
        // e.g. loaded "Sales" saved as "Sales2" gives true.
        bool createNew = SaveAsLayoutName != SelectedLayout?.ViewName;
        ApiResponse response = await ApiHelper.SaveLayout(request, createNew).ConfigureAwait(false);

        if (!ProcessResponse(response))
        {
			DisplayError(response.GetErrorMessages());

			return;
		}

		// The reload clears SelectedLayout and SelectedColumns. SaveAsLayoutName keeps its value
		// for the message below.
		await OnSelectedViewTypeChangedAsync(SelectedViewType).ConfigureAwait(false);

        // notify interested parties that layouts need a reload.
        WeakReferenceMessenger.Default.Send(new LayoutCreatedOrChangedMessage(SelectedViewType, SaveAsLayoutName, createNew));

        DisplaySuccess("Layout successfully saved");
    }

    private bool availableColumnsAreBeingDragged = false;
    void HandleDropOnSelectedColumns(DragEventArgs args, ColumnProperty target)
    {
        // The flag comes from whichever table's drag start handler ran last.
        if (availableColumnsAreBeingDragged)
        {
            HandleAvailableColumnsDroppedOnSelectedColumnsAsync();
        }
        else
        {
            HandleSelectedColumnsDroppedOnSelectedColumnsAsync(target);
        }
    }

    void HandleSelectedColumnsDroppedOnSelectedColumnsAsync(ColumnProperty target)
    {
        if (target == null)
        {
            return;
        }

        SharedUserInterface.Shared.BasePage.ConsoleWriteLine("Drop at column: " + target.ColumnTitle);
        // The first selected column whose title matches the drop target is the anchor that moved
        // columns are placed before.
        var first = SelectedColumns.First(x => x.ColumnTitle == target.ColumnTitle);

        foreach (var item in SelectedColumnsSelected)
        {
            if (first == item)
            {
                continue;
            }

            SelectedColumns.Remove(item);
        }


        int knownIndex = SelectedColumns.IndexOf(first);

        // Walking the set backwards and inserting each item at the anchor's index keeps them in
        // the set's enumeration order. For example, with [A,B,C,D], {B,D} ticked and a drop on A,
        // the list becomes [A,C], then [D,A,C], then [B,D,A,C]. A ticked anchor stays where it is.
        for (int i = SelectedColumnsSelected.Count - 1; i >= 0; i--)
        {
            var item = SelectedColumnsSelected.ElementAt(i);
            if (first == item)
            {
                continue;
            }

            SelectedColumns.Insert(knownIndex, item);
            SharedUserInterface.Shared.BasePage.ConsoleWriteLine($"Inserting {item.ColumnTitle} at index {knownIndex}, # of entries: {SelectedColumns.Count}");
        }

        SelectedColumnsSelected.Clear();
    }

    void HandleAvailableColumnsDroppedOnSelectedColumnsAsync()
    {

        foreach (var item in AvailableColumnsSelected)
        {
            // Dropped columns are appended at the end of the selected list.
            SelectedColumns.Add(item);
        }

        // Every selected column is removed from the available list, including ones added here.
        foreach (var item in SelectedColumns)
        {
            AvailableColumns.Remove(item);
        }

        AvailableColumnsSelected.Clear();
        // The table's selection is cleared as well, so it stays in step with
        // AvailableColumnsSelected.
        availableColumnsTable.SelectedItems.Clear();
    }

    /// <summary>
    /// Runs on a drop onto the available table. It moves the ticked selected columns back and
    /// re-sorts them by title.
    /// </summary>
    void HandleSelectedColumnsDropAsync(DragEventArgs args)
    {
        foreach (var item in SelectedColumnsSelected)
        {
            AvailableColumns.Add(item);
        }

        foreach (var item in SelectedColumnsSelected)
        {
            SelectedColumns.Remove(item);
        }

        SelectedColumnsSelected.Clear();
        selectedColumnsTable.SelectedItems.Clear();

        SortAvailableColumns();
    }

    void HandleAvailableColumnsDragStart(DragEventArgs args)
    {
        availableColumnsAreBeingDragged = true;
    }

    void HandleSelectedColumnsDragStart(DragEventArgs args)
    {
        availableColumnsAreBeingDragged = false;
    }

    /// <summary>
    /// Does nothing when no layout is loaded; after a successful delete the reload clears the
    /// selection.
    /// </summary>
    async Task DeleteLayout()
    {
        if(SelectedLayout == null)
        {
            return;
        }

        ApiResponse response = await ApiHelper.DeleteLayout(SelectedViewType.ToString(), SelectedLayout.ViewName);

        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());

            return;
        }

        await OnSelectedViewTypeChangedAsync(SelectedViewType).ConfigureAwait(false);

        DisplaySuccess("Layout successfully deleted");
    }

}
