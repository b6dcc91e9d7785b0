/*
 * Search bar on top of the field-selection base: after the first render it focuses the search
 * button, a click or Enter passes the base's Search() result to OnSearch, and Cancel calls
 * OnCancel.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Toolbelt.Blazor.HotKeys2;
using DordaNix.Library.DataAccess.Models.Shared;

namespace SharedUserInterface.Shared;

public partial class SearchBar : SelectSearchFields
{
    #region Constructor

    public SearchBar() : base(true)
    {
    }

    #endregion

    #region On . . .

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The button reference is bound during rendering, so focusing has to wait until after
            // the first render.
            await _searchButtonRef.FocusAsync().ConfigureAwait(false);
        }

        await base.OnAfterRenderAsync(firstRender).ConfigureAwait(false);
    }

    #endregion

    #region Event Handlers & Callbacks

    private async Task SearchButtonClicked()
    {
        var search = Search();
        // A null search is dropped, and nothing is sent when the parent bound no handler.
        if (search is not null && OnSearch.HasDelegate)
        {
            // Send the search data to caller
            await OnSearch.InvokeAsync(search).ConfigureAwait(false);
        }
    }

    private MudButton? _searchButtonRef;

    [Parameter]
    public EventCallback OnCancel { get; set; }

    private async Task Cancel()
    {
        // Without a bound handler, Cancel does nothing.
        if (OnCancel.HasDelegate)
        {
            await OnCancel.InvokeAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Called from the MudForm to start the search when Enter is pressed.
    /// </summary>
    private async void HandleKeyPress(KeyboardEventArgs args)
    {
        // Both the main and numeric-keypad Enter keys start the search, and any other key is
        // ignored.
        if (args.Code == "Enter" || args.Code == "NumpadEnter")
        {
            await SearchButtonClicked().ConfigureAwait(false);
        }
    }

    #endregion
}
