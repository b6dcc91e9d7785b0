/*
 * Edits a StorageLocation passed in by the parent component and loads the selectable countries
 * when it starts. Initialization fetches countries through ApiHelper, converts the response into a
 * dictionary of name/value lists and keeps the "Countries" entry, or shows the response's error
 * messages if processing fails. IsDataValid checks the model's required fields and reports a
 * problem through DisplayError.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using SharedUserInterface.Helpers;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared;
public partial class StorageLocationEditor : BasePage
{
    private bool isInitialized = false;

    [Parameter] public StorageLocation Model { get; set; }

    private List<NameAndValue> AvailableCountries { get; set; } = new List<NameAndValue>();

    public StorageLocationEditor() : base(true)
    {
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);

        ApiResponse response = await ApiHelper.GetCountries().ConfigureAwait(false);
        if (ProcessResponse(response))
        {
            Dictionary<string, List<NameAndValue>> jsonData = JTokenToDotNetObject.Convert<
                                                                Dictionary<string, List<NameAndValue>>>(response);

            AvailableCountries = jsonData["Countries"];
        }
        else
        {
            DisplayError(response.GetErrorMessages());
        }

        // Set whether or not the country request succeeded, so after a failure the editor still
        // proceeds with an empty country list.
        isInitialized = true;
    }
    
    private bool IsDataValid()
    {
        bool success = true;

        // The checks form an else-if chain, so each call reports at most one message, the first
        // failing rule.
        if (string.IsNullOrWhiteSpace(Model.LocationName))
        {
            success = false;
            DisplayError("Location name must be entered");
        }
        else if (string.IsNullOrWhiteSpace(Model.Country))
        {
            success = false;
            DisplayError("Country must be entered");
        }
        else if (string.IsNullOrWhiteSpace(Model.PostalCode) && string.IsNullOrWhiteSpace(Model.Location))
        {
            success = false;
            DisplayError("Postal Code or Location or Both must be entered");
        }

        return success;
    }
}
