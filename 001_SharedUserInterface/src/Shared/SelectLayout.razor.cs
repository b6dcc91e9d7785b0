/*
 * Loads the layouts a dialog offers, sorts them by view name and hands the chosen one back through
 * the cascading dialog instance. The flags pick the request, with IsSales taking precedence over
 * IsTemplate. On a failed response the errors are shown, the list stays empty and isInitialized
 * stays false. Close returns SelectedLayout as the dialog result, while Cancel returns none.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SharedUserInterface.Helpers;
using DordaNix.Library;
using DordaNix.Library.Api.Responses;

namespace SharedUserInterface.Shared;

public partial class SelectLayout : BasePage
{
    [CascadingParameter] MudDialogInstance MudDialog { get; set; }

    public SelectLayout() : base(true)
    { }

    private bool isInitialized;

    [Parameter] public bool IsTemplate { get; set; }
    [Parameter] public bool IsSales { get; set; }

    ViewResponse SelectedLayout { get; set; }
    List<ViewResponse> AvailableLayouts { get; set; } = new List<ViewResponse>();

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);

        // With both IsSales and IsTemplate true, the transaction-view request is still made; the
        // listing-view list is fetched only when both are false.
        var response = IsSales ? await ApiHelper.GetLayoutsForTransactionView().ConfigureAwait(false)
                         : (IsTemplate ? await ApiHelper.GetLayoutsForListingTemplateView().ConfigureAwait(false)
                                       : await ApiHelper.GetListOfLayoutsForListingView().ConfigureAwait(false));

        if (ProcessResponse(response) == false)
        {
            DisplayError(response.GetErrorMessages());
            return;
        }

        AvailableLayouts = JTokenToDotNetObject.Convert<List<ViewResponse>>(response);
        ConsoleWriteLine($"# of available layouts: {AvailableLayouts.Count}");

        // string.CompareTo compares with the current culture, so the order follows the user's
        // culture rules rather than raw character codes.
        AvailableLayouts.Sort((x, y) => x.ViewName.CompareTo(y.ViewName));

        // This is reached only after a successful response.
        isInitialized = true;
    }

    void Cancel()
    {
        MudDialog.Cancel();
    }
    void Close()
    {
        // The result is whatever the markup bound to SelectedLayout, or null if nothing was
        // picked.
        MudDialog.Close(SelectedLayout);
    }
}
