/*
 * Code-behind for a Blazor component that lets the user pick item specifics, which are names with
 * one or more values, for the listing held by the cascaded SinglePageEditor, and edits that
 * editor's ItemSpecificModels in place. LastChanged links the handlers: OnSelected or
 * OnSelectClicked first picks the item specific to edit, then OnValueChanged, OnValuesChanged or
 * OnUserEnteredValuesChanged write values into it and usually clear it. User-created specifics are
 * edited through NameToAdd and ValueToAdd and saved by OnAddNewItemSpecific. Saving and refreshing
 * are passed on to the parent's callbacks only when the parent has set them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Messages;
using SharedUserInterface.Models;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Shared.ListingEditor;

public partial class SelectItemSpecifics : BasePage
{
    /// <summary>
    /// The item specific that the next value change applies to. It is null when no edit is in
    /// progress, and OnValuesChanged does nothing while it is null.
    /// </summary>
    private ItemSpecific LastChanged;
    private readonly ItemSpecific EmptyValue;

    /// <summary>
    /// The editor owns Listing and the ItemSpecificModels list, so changes made here are visible to
    /// it without a copy.
    /// </summary>
    [CascadingParameter]
    public SinglePageEditor SinglePageEditor { get; set; }

    [Parameter]
    public EventCallback OnSave { get; set; }

    [Parameter]
    public EventCallback RefreshItemSpecifics { get; set; }

    [Parameter]
    public EventCallback<List<string>> OnItemSpecificUsed { get; set; }

    public ListingResponse Listing => SinglePageEditor.Listing;

    public string AllUserEnteredValues { get; set; }

    public string UserEnteredValue { get; set; }

    public string NameToAdd { get; set; }

    public string ValueToAdd { get; set; }

    public SelectItemSpecifics() : base(false)
    {
        // The handler is registered once, in the constructor. Messages for other listings are
        // ignored, and the rerender goes through InvokeAsync so StateHasChanged runs on the
        // renderer's context.
        WeakReferenceMessenger.Default.Register<PrimaryCategoryDetailsChangedMessage>(this, async (r, m) =>
        {
            if (m.ListingId != Listing.ListingId)
            {
                return;
            }

            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        });
    }

    protected override Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            ConsoleWriteLine("SelectItemSpecifics->OnAfterRenderAsync()");
        }

        return base.OnAfterRenderAsync(firstRender);
    }

    /// <summary>
    /// A name is returned only if its specific is selected, has at least one value and is not used
    /// by variations. For example, A selected with [x], B selected with [] and C used by variations
    /// gives [A].
    /// </summary>
    public string[] GetSelectedNames()
    {
        var toSend = new List<string>();

        foreach (var model in SinglePageEditor.ItemSpecificModels)
        {
            if (model.IsUsedByVariations)
            {
                continue;
            }

            if (!model.IsSelected)
            {
                continue;
            }

            if (model.SelectedValues == null)
            {
                continue;
            }

            if (model.SelectedValues.Count == 0)
            {
                continue;
            }

            toSend.Add(model.Name);
        }

        return toSend.ToArray();
    }

    /// <summary>
    /// Does nothing when the parent has not set OnSave, which matches the rule in ToShowSaveButton.
    /// </summary>
    private async Task OnSaveAsync(MouseEventArgs args)
    {
        if (!OnSave.HasDelegate)
        {
            return;
        }

        await InvokeAsync(() =>
        {
            return OnSave.InvokeAsync();
        }).ConfigureAwait(false);
    }

    private bool ToShowSaveButton()
    {
        if (!OnSave.HasDelegate)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// This expects a user-created specific to have at least one value, because the first value is
    /// copied into the add fields.
    /// </summary>
    private async Task OnSelected(ItemSpecific selected)
    {
        selected.IsSelected = true;
        LastChanged = selected;

        if (selected.IsUserCreated)
        {
            NameToAdd = selected.Name;
            ValueToAdd = selected.SelectedValues[0];
        }

        ConsoleWriteLine("Editing " + NameToAdd + ", current value: " + ValueToAdd);

        await InvokeAsync(StateHasChanged).ConfigureAwait(false);
    }

    /// <summary>
    /// Clearing the values as well as the flags means a later reselect starts empty.
    /// </summary>
    private void OnUnselected(ItemSpecific unSelected)
    {
        unSelected.IsSelected = false;
        unSelected.SelectedValues.Clear();
        unSelected.IsUsedByItemSpecifics = false;
    }

    /// <summary>
    /// A blank value deselects the target but keeps LastChanged and its old values. A non-blank
    /// value replaces all values with that one value and ends the edit.
    /// </summary>
    private void OnValueChanged(string value)
    {
        ConsoleWriteLine("User entered value was: " + value);

        if (string.IsNullOrWhiteSpace(value))
        {
            LastChanged.IsSelected = false;
            LastChanged.IsUsedByItemSpecifics = false;

            return;
        }

        if (LastChanged.SelectedValues == null)
        {
            LastChanged.SelectedValues = new List<string>();
        }

        LastChanged.SelectedValues.Clear();
        LastChanged.SelectedValues.Add(value);
        LastChanged.IsUsedByItemSpecifics = true;
        LastChanged = null;
        UserEnteredValue = null;
    }

    /// <summary>
    /// The incoming set replaces the values rather than adding to them. The Contains check keeps
    /// the list free of duplicates.
    /// </summary>
    private void OnValuesChanged(HashSet<string> values)
    {
        if (LastChanged == null)
        {
            return;
        }

        if (LastChanged.SelectedValues == null)
        {
            LastChanged.SelectedValues = new List<string>();
        }
        else
        {
            LastChanged.SelectedValues.Clear();
        }

        foreach (var value in values)
        {
            if (LastChanged.SelectedValues.Contains(value))
            {
                continue;
            }

            LastChanged.SelectedValues.Add(value);
        }

        LastChanged.IsUsedByItemSpecifics = true;
        LastChanged = null;
    }

    private void OnUserEnteredValuesChanged(string valuePerLine)
    {
        ConsoleWriteLine("OnUserEnteredValuesChanged: " + valuePerLine);

        // Lines are split on Environment.NewLine and blank lines are dropped. The HashSet removes
        // duplicates, so "a\n\na\nb" becomes {a, b}. The text holds only the values that are not
        // among AvailableValues, so the values picked from that list are kept ahead of them.
        var values = valuePerLine.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        var newHash = new HashSet<string>((LastChanged?.SelectedValues.Intersect(LastChanged.AvailableValues ?? new List<string>()) ?? Enumerable.Empty<string>()).Concat(values));

        this.OnValuesChanged(newHash);
    }

    /// <summary>
    /// If the name is not found, LastChanged stays null, so later value changes are ignored until a
    /// known specific is chosen.
    /// </summary>
    private async Task OnSelectClicked(string name)
    {
        LastChanged = SinglePageEditor.FindItemSpecificByName(name);

        if (LastChanged == null)
        {
            return;
        }

        if (LastChanged.IsUserCreated)
        {
            NameToAdd = LastChanged.Name;
            ValueToAdd = LastChanged.SelectedValues[0];
        }

        ConsoleWriteLine("Editing " + NameToAdd + ", current value: " + ValueToAdd);

        await InvokeAsync(StateHasChanged).ConfigureAwait(false);
    }

    /// <summary>
    /// Both fields must be non-blank before anything changes. An existing specific with the same
    /// name is reused and its values are replaced by ValueToAdd. Otherwise a new selected,
    /// user-created specific is appended to the editor's list.
    /// </summary>
    private void OnAddNewItemSpecific()
    {
        if (string.IsNullOrWhiteSpace(NameToAdd))
        {
            DisplayError("Name must be entered");
            return;
        }

        if (string.IsNullOrWhiteSpace(ValueToAdd))
        {
            DisplayError("Value must be entered");
            return;
        }

        var itemSpecific = SinglePageEditor.FindItemSpecificByName(NameToAdd);
        if (itemSpecific == null)
        {
            itemSpecific = new ItemSpecific
            {
                Name = NameToAdd,
                IsSelected = true,
                IsUsedByItemSpecifics = true,
                SelectionMode = string.Empty,
                IsUserCreated = true
            };

            SinglePageEditor.ItemSpecificModels.Add(itemSpecific);
        }

        itemSpecific.SelectedValues.Clear();
        itemSpecific.SelectedValues.Add(ValueToAdd);
        itemSpecific.IsSelected = true;
        itemSpecific.IsUsedByItemSpecifics = true;

        // The fields are reset only after a successful add, so the inputs are emptied for the next
        // entry.
        NameToAdd = string.Empty;
        ValueToAdd = string.Empty;
    }

    /// <summary>
    /// The refresh is left to the parent, and nothing happens when the parent has not set a
    /// callback.
    /// </summary>
    private async Task OnRefreshItemSpecifics()
    {
        if (!RefreshItemSpecifics.HasDelegate)
        {
            return;
        }

        await RefreshItemSpecifics.InvokeAsync()
            .ConfigureAwait(false);
    }
}
