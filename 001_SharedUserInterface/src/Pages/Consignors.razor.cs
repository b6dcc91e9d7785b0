/*
 * Code-behind for a consignors page that shows the list in a MudTable and lets the user add, edit
 * and delete entries. On initialization it fetches the consignor list through ApiHelper, converts
 * the response into Consignor objects and builds the column definitions. Add and Edit open a
 * ConsignorEditor dialog on a Consignor instance and pass it to Save only when the dialog is not
 * cancelled. Delete first asks for confirmation in a message box. Save and delete report failure
 * through DisplayError and stop; on success they reload the whole list with Load, so the table
 * reflects server state.
 */
using System.Reflection;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace SharedUserInterface.Pages;

public partial class Consignors : BasePage
{
    private readonly PropertyInfo[] props;
    /// <summary>
    /// Set in a finally block, so it becomes true even if loading or column building throws.
    /// </summary>
    private bool isInitialized;
    private List<Consignor>? AvailableModels { get; set; }
    private List<ColumnProperty> AvailableColumns { get; set; } = [];
    private MudTable<Consignor>? table;

    public Consignors() : base(true)
    {
        Type type = typeof(Consignor);
        props = type.GetProperties();
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);

        try
        {
            await Load().ConfigureAwait(false);
            BuildListOfColumns();
        }
        finally
        {
            isInitialized = true;
        }
    }

    private async Task Load()
    {
        ApiResponse response = await ApiHelper.GetConsignors().ConfigureAwait(false);

        // A failed response does not throw; it shows the errors and leaves AvailableModels
        // unchanged, which means null on the first load.
        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());
            return;
        }

        AvailableModels = JTokenToDotNetObject.Convert<List<Consignor>>(response);
    }

    /// <summary>
    /// Columns are appended in display order and the list is never cleared, so this must run only
    /// once, as OnInitializedAsync does.
    /// </summary>
    private void BuildListOfColumns()
    {
        ColumnProperty cp = new()
        {
            PropertyName = nameof(Consignor.ConsignorId),
            ColumnTitle = Localizer["Consignor Id"],
            DataType = DataTypeEnum.Number
        };
        AvailableColumns.Add(cp);

        cp = new()
        {
            PropertyName = nameof(Consignor.ConsignorName),
            ColumnTitle = Localizer["Consignor Name"],
            DataType = DataTypeEnum.String
        };
        AvailableColumns.Add(cp);

        cp = new()
        {
            PropertyName = nameof(Consignor.City),
            ColumnTitle = Localizer["City"],
            DataType = DataTypeEnum.String
        };
        AvailableColumns.Add(cp);

        cp = new()
        {
            PropertyName = nameof(Consignor.State),
            ColumnTitle = Localizer["State"],
            DataType = DataTypeEnum.String
        };
        AvailableColumns.Add(cp);

        cp = new()
        {
            PropertyName = nameof(Consignor.ZipCode),
            ColumnTitle = Localizer["Zip Code"],
            DataType = DataTypeEnum.String
        };
        AvailableColumns.Add(cp);

        cp = new()
        {
            PropertyName = nameof(Consignor.Country),
            ColumnTitle = Localizer["Country"],
            DataType = DataTypeEnum.String
        };
        AvailableColumns.Add(cp);
    }

    /// <summary>
    /// Copies only the editable fields; ConsignorId is not part of the request body and is passed
    /// separately to SaveConsignor.
    /// </summary>
    private static ConsignorRequest CreateRequestObject(Consignor consignor)
    {
        ConsignorRequest request = new()
        {
            ConsignorName = consignor.ConsignorName,
            AddressLine1 = consignor.AddressLine1,
            AddressLine2 = consignor.AddressLine2,
            AddressLine3 = consignor.AddressLine3,
            City = consignor.City,
            State = consignor.State,
            ZipCode = consignor.ZipCode,
            Country = consignor.Country,
            Tel01 = consignor.Tel01,
            Tel02 = consignor.Tel02,
            Email01 = consignor.Email01,
            Email02 = consignor.Email02,
            WebPage = consignor.WebPage,
            Notes = consignor.Notes
        };

        return request;
    }

    private async Task Save(Consignor consignor)
    {
        ConsignorRequest request = CreateRequestObject(consignor);
        // For a model created by Add, ConsignorId holds whatever default a new Consignor has.
        ApiResponse response = await ApiHelper.SaveConsignor(request, consignor.ConsignorId).ConfigureAwait(false);

        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());
            return;
        }

        DisplaySuccess("Consignor successfully saved");

        // Reloading replaces AvailableModels with freshly converted instances, so the previously
        // selected object is no longer one of the listed items.
        await Load().ConfigureAwait(false);
    }

    private async Task Delete(Consignor consignor)
    {
        ApiResponse response = await ApiHelper.DeleteConsignor(consignor.ConsignorId).ConfigureAwait(false);

        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());
            return;
        }

        DisplaySuccess("Consignor successfully deleted");

        await Load().ConfigureAwait(false);
    }

    private async Task Add()
    {
        // The dialog receives this instance as its "Model" parameter, and Save reads the same
        // instance after the dialog closes.
        Consignor model = new();

        DialogParameters parameters = new()
        {
            { "Model", model }
        };

        DialogResult result = await this.ShowDialogAndGetResult<ConsignorEditor>
            ("Add Consignor", parameters);

        if (!result.Canceled)
        {
            await Save(model).ConfigureAwait(false);
            // The awaits above use ConfigureAwait(false) and may resume off the renderer's
            // context, so StateHasChanged is marshalled back through InvokeAsync.
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
    }

    private async Task Edit()
    {
        if(table?.SelectedItem == null)
        {
            DisplayError("Please select a consignor");
            return;
        }

        // The selected row object itself is handed to the dialog, not a copy.
        Consignor model = table.SelectedItem!;

        DialogParameters parameters = new()
        {
            { "Model", model }
        };

        DialogResult result = await this.ShowDialogAndGetResult<ConsignorEditor>
            ("Edit Consignor", parameters);

        if (!result.Canceled)
        {
            await Save(model).ConfigureAwait(false);
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
    }

    private async Task Delete()
    {
        if(table?.SelectedItem == null)
        {
            DisplayError("Please select a consignor");
            return;
        }

        Consignor model = table.SelectedItem!;

        MessageBoxOptions options = new()
        {
            Title = "Delete Consignor?",
            Message = "Are you sure you want to delete consignor '" + model.ConsignorName + "'",
            YesText = "Yes, I'm sure'",
            NoText = "Never mind"
        };

        // The result is nullable, so a dismissed box gives null rather than false.
        bool? confirmed = await ShowDialogMessageBox(options);

        // Only an explicit yes deletes; null or false does nothing.
        if (confirmed == true)
        {
            // Calls the Delete(Consignor) overload, which sends the id to the API and reloads the
            // list on success.
            await Delete(model).ConfigureAwait(false);
            await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        }
    }

    private void OnRowClick()
    {

    }
}
