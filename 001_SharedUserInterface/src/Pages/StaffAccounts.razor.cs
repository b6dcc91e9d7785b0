/*
 * Blazor page where an account owner lists, creates, edits and deletes staff accounts through
 * ApiHelper. OnInitializedAsync turns away users who have a ParentCustomerId, then builds the
 * column definitions and loads the list with Show. SaveAsync sends either a create or an update
 * request, depending on isAdding, built from SelectedModel plus a StaffAccountAdditionalInfo.
 * After a successful save or delete, both SaveAsync and Delete reload the whole list with Show and
 * re-render. SelectedModel and isAdding must be set before SaveAsync or Delete runs.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Shared;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Types;

namespace SharedUserInterface.Pages;

[Route("/StaffAccounts")]
public partial class StaffAccounts : BasePage
{ 
    /// <summary>
    /// Column definitions for the table, filled once by BuildListOfColumns during initialization.
    /// </summary>
    private List<ColumnProperty> AvailableColumns { get; } = new List<ColumnProperty>();
    /// <summary>
    /// Stays null until the first successful Show, and each later successful Show replaces it with
    /// a freshly converted list.
    /// </summary>
    private List<CustomerResponse>? AvailableModels;
    private CustomerResponse? SelectedModel;
    private bool isAdding;
    /// <summary>
    /// Public properties of CustomerResponse, read by reflection once per page instance in the
    /// constructor.
    /// </summary>
    private readonly PropertyInfo[] props;
    /// <summary>
    /// Set inside a finally block, so it becomes true even when the owner check returns early or
    /// loading throws.
    /// </summary>
    private bool isInitialized;
    private MudTable<CustomerResponse>? table;

    public StaffAccounts() : base(true)
    {
        var type = typeof(CustomerResponse);
        props = type.GetProperties();
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync().ConfigureAwait(false);

        try
        {
            // A non-blank ParentCustomerId marks a staff account, which may not manage staff.
            // Returning here skips both column building and loading, so such a user gets an error
            // and no data.
            if (!string.IsNullOrWhiteSpace(LoggedInUser.ParentCustomerId))
            {
                DisplayError("Only account owner can view this page");
                return;
            }
            BuildListOfColumns();
            // Loads only when no list is held yet, so a populated AvailableModels is not fetched
            // again here.
            if (AvailableModels == null || AvailableModels.Count == 0)
            {
                await Show().ConfigureAwait(false);
            }
        }
        finally
        {
            isInitialized = true;
        }
    }

    private async Task Show()
    {
        // On failure AvailableModels keeps its previous value and only an error is displayed.
        var response = await ApiHelper.GetStaffAccounts().ConfigureAwait(false);
        if (ProcessResponse(response))
        {
            // The API response is converted into the typed list that the table binds to.
            AvailableModels = JTokenToDotNetObject.Convert<List<CustomerResponse>>(response);
            ConsoleWriteLine($"# of available staff accounts: {AvailableModels.Count}");
        }
        else
        {
            DisplayError(response.GetErrorMessages());
        }
    }

    /// <summary>
    /// Adds seven columns, and their order in the list follows the order of these Add calls. Each
    /// column ties a CustomerResponse property name to a localized title and a DataType of String,
    /// Boolean or Guid.
    /// </summary>
    private void BuildListOfColumns()
    {
        var column = new ColumnProperty()
        {
            PropertyName = nameof(CustomerResponse.EmailAddress),
            ColumnTitle = Localizer["Email address"],
            DataType = DataTypeEnum.String,
        };
        AvailableColumns.Add(column);

        column = new ColumnProperty()
        {
            PropertyName = nameof(CustomerResponse.FirstName),
            ColumnTitle = Localizer["First name"],
            DataType = DataTypeEnum.String,
        };
        AvailableColumns.Add(column);

        column = new ColumnProperty()
        {
            PropertyName = nameof(CustomerResponse.LastName),
            ColumnTitle = Localizer["Last name"],
            DataType = DataTypeEnum.String,
        };
        AvailableColumns.Add(column);

        column = new ColumnProperty()
        {
            PropertyName = nameof(CustomerResponse.IsEnabled),
            ColumnTitle = Localizer["Is Enabled?"],
            DataType = DataTypeEnum.Boolean,
        };
        AvailableColumns.Add(column);

        column = new ColumnProperty()
        {
            PropertyName = nameof(CustomerResponse.IsAdminstrator),
            ColumnTitle = Localizer["Is Adminstrator?"],
            DataType = DataTypeEnum.Boolean,
        };
        AvailableColumns.Add(column);

        column = new ColumnProperty()
        {
            PropertyName = nameof(CustomerResponse.CustomerId),
            ColumnTitle = Localizer["Customer Id"],
            DataType = DataTypeEnum.Guid,
        };
        AvailableColumns.Add(column);

        column = new ColumnProperty()
        {
            PropertyName = nameof(CustomerResponse.ParentCustomerId),
            ColumnTitle = Localizer["Owner Customer Id"],
            DataType = DataTypeEnum.Guid,
        };
        AvailableColumns.Add(column);
    }

    /// <summary>
    /// Returns true only after the API accepted the save and the list was reloaded. With no
    /// SelectedModel it returns false and sends nothing. The values in info are used only when
    /// adding.
    /// </summary>
    private async Task<bool> SaveAsync(StaffAccountAdditionalInfo info)
    {
        if (SelectedModel == null)
        {
            return false;
        }

        ApiResponse response;

        // A create also sends IsDesktop, EmailAddress, CompanyName and both passwords. The update
        // request has none of these, so editing cannot change them, and the account is identified
        // by SelectedModel.CustomerId instead.
        if (isAdding)
        {
            var request = new CreateStaffAccountRequest()
            {
                IsDesktop = SelectedModel.IsDesktop,
                EmailAddress = SelectedModel.EmailAddress,
                VerifyEmailAddress = info.VerifyEmailAddress,
                Password = info.Password,
                Password2 = info.Password2,
                FirstName = SelectedModel.FirstName,
                MiddleInitial = SelectedModel.MiddleInitial,
                LastName = SelectedModel.LastName,
                TelephoneNumber = SelectedModel.TelephoneNumber,
                CompanyName = SelectedModel.CompanyName,
                IsEnabled = SelectedModel.IsEnabled,
                IsAdminstrator = SelectedModel.IsAdminstrator,
                CanDeleteListings = SelectedModel.CanDeleteListings,
                CanEndListings = SelectedModel.CanEndListings,
                CanManageAutoListRules = SelectedModel.CanManageAutoListRules,
                CanManageAutoRelistRules = SelectedModel.CanManageAutoRelistRules,
                CanManageBusinessProfiles = SelectedModel.CanManageBusinessProfiles,
                CanManageDescriptionTemplates = SelectedModel.CanManageDescriptionTemplates,
                CanManageeBayAccounts = SelectedModel.CanManageeBayAccounts,
                CanManageeBaySites = SelectedModel.CanManageeBaySites,
                CanManagePreferences = SelectedModel.CanManagePreferences,
                CanManageSalePromotions = SelectedModel.CanManageSalePromotions,
                CanManageSales = SelectedModel.CanManageSales,
                CanCreateListings = SelectedModel.CanCreateListings,
                CanSubmitListings = SelectedModel.CanSubmitListings,
                CanViewConsignorReport = SelectedModel.CanViewConsignorReport,
                CanViewSalesReport = SelectedModel.CanViewSalesReport,
            };
            response = await ApiHelper.CreateStaffAccount(request).ConfigureAwait(false);
        }
        else
        {
            var request = new UpdateStaffAccountRequest()
            {
                FirstName = SelectedModel.FirstName,
                MiddleInitial = SelectedModel.MiddleInitial,
                LastName = SelectedModel.LastName,
                TelephoneNumber = SelectedModel.TelephoneNumber,
                IsEnabled = SelectedModel.IsEnabled,
                IsAdminstrator = SelectedModel.IsAdminstrator,
                CanDeleteListings = SelectedModel.CanDeleteListings,
                CanEndListings = SelectedModel.CanEndListings,
                CanManageAutoListRules = SelectedModel.CanManageAutoListRules,
                CanManageAutoRelistRules = SelectedModel.CanManageAutoRelistRules,
                CanManageBusinessProfiles = SelectedModel.CanManageBusinessProfiles,
                CanManageDescriptionTemplates = SelectedModel.CanManageDescriptionTemplates,
                CanManageeBayAccounts = SelectedModel.CanManageeBayAccounts,
                CanManageeBaySites = SelectedModel.CanManageeBaySites,
                CanManagePreferences = SelectedModel.CanManagePreferences,
                CanManageSalePromotions = SelectedModel.CanManageSalePromotions,
                CanManageSales = SelectedModel.CanManageSales,
                CanCreateListings = SelectedModel.CanCreateListings,
                CanSubmitListings = SelectedModel.CanSubmitListings,
                CanViewConsignorReport = SelectedModel.CanViewConsignorReport,
                CanViewSalesReport = SelectedModel.CanViewSalesReport,
            };
            response = await ApiHelper.UpdateStaffAccount(SelectedModel.CustomerId, request).ConfigureAwait(false);
        }

        // On a rejected response the error is shown, false is returned and the current list is
        // left unchanged.
        if (!ProcessResponse(response))
        {
            DisplayError(response.GetErrorMessages());
            return false;
        }

        // The list is reloaded before re-rendering so the table shows the server's state.
        // InvokeAsync is used because, after ConfigureAwait(false), execution may no longer be on
        // the renderer's context.
        await Show().ConfigureAwait(false);
        await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        DisplaySuccess("Account successfully saved");
        return true;
    }

    /// <summary>
    /// Requires SelectedModel to be set, because the null-forgiving access throws if it is null. On
    /// success the list is reloaded and re-rendered the same way as after a save.
    /// </summary>
    private async Task Delete()
    {
        var response = await ApiHelper.DeleteStaffAccount(SelectedModel!.CustomerId).ConfigureAwait(false);
        if (!ProcessResponse(response))
        {
            DisplayError($"An error occurred while deleting. Error: {response.GetErrorMessages()}");
            return;
        }

        await Show().ConfigureAwait(false);
        await InvokeAsync(StateHasChanged).ConfigureAwait(false);
        DisplaySuccess("Account successfully deleted");
    }
}

/// <summary>
/// Holds the create-only inputs that CustomerResponse does not carry: the email confirmation and
/// the two password entries that SaveAsync copies into CreateStaffAccountRequest.
/// </summary>
public class StaffAccountAdditionalInfo
{
    public string? VerifyEmailAddress { get; set; }
    public string? Password { get; set; }
    public string? Password2 { get; set; }
}
