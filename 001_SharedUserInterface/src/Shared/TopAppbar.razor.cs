/*
 * Runs the top app bar: it takes the logged-in user's first name and email, sets a sandbox suffix
 * in the dev environment and a Desktop/Online label, and keeps the eBay and Shopify marketplace
 * flags in step with Storage. On initialization it first writes false to the logged-in key, then
 * runs the base page's initialization, then reads the user details and both marketplace flags. If
 * neither stored flag is true, eBay is chosen and saved. The two marketplace setters clear both
 * flags, raise one and write both back, so after either call exactly one is true. Every other
 * handler opens one page component as a dialog through the base page's ShowComponentAsDialog.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using SharedUserInterface.Helpers;
using SharedUserInterface.Pages;
using SharedUserInterface.Pages.Shopify;
using Syncfusion.Blazor.RichTextEditor;

namespace SharedUserInterface.Shared;

public partial class TopAppbar : BasePage
{
    /// <summary>
    /// Copied from LoggedInUser in InitializeAsync; both stay null when there is no logged-in user,
    /// because of the null-conditional access.
    /// </summary>
    private string fn;
    private string email;

    /// <summary>
    /// Holds " - (Sandbox)" when IsDevEnvironment is true and an empty string otherwise, so it can
    /// be appended to text without a further check.
    /// </summary>
    private string env;
    /// <summary>
    /// The two flags come from Storage at startup and are changed only by the setters below.
    /// </summary>
    private bool isMarketplaceSetToeBay;
    private bool isMarketplaceSetToShopify;

    /// <summary>
    /// Fixed once in the constructor from SharedAppState.IsDesktop and never changed afterwards.
    /// </summary>
    private readonly string OnlineOrDesktop;
    public TopAppbar() : base(false)
    {
        if (SharedAppState.IsDesktop)
        {
            OnlineOrDesktop = "Desktop";
        }
        else
        {
            OnlineOrDesktop = "Online";
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // Runs before the base initialization, so the stored logged-in flag is false while the
        // base page initializes.
        await Storage.SetItemAsync($"{CachedDataItemKey.IsUserLoggedIn}", false);
        await base.OnInitializedAsync().ConfigureAwait(false);
        await InitializeAsync().ConfigureAwait(false);
    }

    protected async Task InitializeAsync()
    {
        // Reads LoggedInUser after base.OnInitializedAsync has completed, so the user is taken
        // from whatever the base set up.
        fn = LoggedInUser?.FirstName;
        email = LoggedInUser?.EmailAddress;

        if (IsDevEnvironment)
        {
            env = " - (Sandbox)";

        }
        else
        {
            env = string.Empty;
        }
        // The key is the enum member's name, which is the same string that the interpolated keys
        // in SaveMarketPlace produce, so reads and writes use matching keys.
        bool marketplaceValue = await Storage.GetItemAsync<bool>(CachedDataItemKey.IsMarketplaceSetToeBay.ToString()).ConfigureAwait(false);

        isMarketplaceSetToeBay = marketplaceValue;

        marketplaceValue = await Storage.GetItemAsync<bool>(CachedDataItemKey.IsMarketplaceSetToShopify.ToString()).ConfigureAwait(false);
        isMarketplaceSetToShopify = marketplaceValue;

        // Defaulting rule: if storage returns false for both, for example on a first run, eBay is
        // set and saved. The stored pair then becomes eBay true and Shopify false. If both stored
        // values are true, nothing is changed here.
        if (!isMarketplaceSetToeBay && !isMarketplaceSetToShopify)
        {
            await SetMarketplaceToeBayAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Changes only the in-memory flags; nothing is persisted until SaveMarketPlace runs.
    /// </summary>
    private void ResetMarketplaces()
    {
        isMarketplaceSetToeBay = false;
        isMarketplaceSetToShopify = false;
    }

    /// <summary>
    /// Writes both flags rather than only the selected one, so the marketplace that was chosen
    /// before is also cleared in storage.
    /// </summary>
    private async Task SaveMarketPlace()
    {
        await Storage.SetItemAsync($"{CachedDataItemKey.IsMarketplaceSetToeBay}", isMarketplaceSetToeBay).ConfigureAwait(false);
        await Storage.SetItemAsync($"{CachedDataItemKey.IsMarketplaceSetToShopify}", isMarketplaceSetToShopify).ConfigureAwait(false);
    }

    /// <summary>
    /// Reset, set, then save: without the reset both flags could end up true, and without the save
    /// the choice would be lost when the component initializes again.
    /// </summary>
    private async Task SetMarketplaceToeBayAsync()
    {
        ResetMarketplaces();
        isMarketplaceSetToeBay = true;
        await SaveMarketPlace().ConfigureAwait(false);
    }

    private async Task SetMarketplaceToShopifyAsync()
    {
        ResetMarketplaces();
        isMarketplaceSetToShopify = true;
        await SaveMarketPlace().ConfigureAwait(false);
    }
    /// <summary>
    /// Each of these handlers passes a component type and a title to ShowComponentAsDialog and
    /// awaits it; none of them keeps any state in this component.
    /// </summary>
    private async Task ShowReportsDialog() => await ShowComponentAsDialog(typeof(Reports), "Reports").ConfigureAwait(false);

    private async Task ShowActivityLogsDialog() => await ShowComponentAsDialog(typeof(ActivityLogs), "Activity Logs").ConfigureAwait(false);

    private async Task ShowEditProfileDialog() => await ShowComponentAsDialog(typeof(EditProfile), "Edit Profile").ConfigureAwait(false);

    private async Task ShowChangePasswordDialog() => await ShowComponentAsDialog(typeof(ChangePassword), "Change Password").ConfigureAwait(false);

    private async Task ShowSubscriptionsDialog() => await ShowComponentAsDialog(typeof(Subscriptions), "Subscriptions").ConfigureAwait(false);

    private async Task ShowAPIManagementDialog() => await ShowComponentAsDialog(typeof(APIManagement), "API Management").ConfigureAwait(false);

    private async Task ShowPaymentsDialog() => await ShowComponentAsDialog(typeof(Payments), "Payments").ConfigureAwait(false);

    private async Task ShoweBaySyncDialog() => await ShowComponentAsDialog(typeof(EbaySync), "eBay Sync").ConfigureAwait(false);

    private async Task ShowTestMudSelectDialog() => await ShowComponentAsDialog(typeof(TestMudSelect), "Test Mud Select").ConfigureAwait(false);

    /// <summary>
    /// Qualified with the Pages namespace so the type resolves to
    /// SharedUserInterface.Pages.Preferences.
    /// </summary>
    private async Task ShowPreferencesDialog() => await ShowComponentAsDialog(typeof(Pages.Preferences), "Preferences").ConfigureAwait(false);

    private async Task ShoweBaySitesDialog() => await ShowComponentAsDialog(typeof(EBaySites), "eBay Sites").ConfigureAwait(false);

    private async Task ShowStorageLocationsDialog() => await ShowComponentAsDialog(typeof(StorageLocations), "Storage Locations").ConfigureAwait(false);

    private async Task ShowConsignorsDialog() => await ShowComponentAsDialog(typeof(Consignors), "Consignors").ConfigureAwait(false);

    private async Task ShowConsignorPoliciesDialog() => await ShowComponentAsDialog(typeof(ConsignorPolicies), "Consignor Policies").ConfigureAwait(false);

    private async Task ShowManageFoldersDialog() => await ShowComponentAsDialog(typeof(ManageFolders), "Manage Folders").ConfigureAwait(false);

    private async Task ShowManageLayoutsDialog() => await ShowComponentAsDialog(typeof(ManageLayouts), "Manage Layouts").ConfigureAwait(false);

    private async Task ShowPaymentPoliciesDialog() => await ShowComponentAsDialog(typeof(PaymentPolicies), "Payment Policies").ConfigureAwait(false);

    private async Task ShowShippingPoliciesDialog() => await ShowComponentAsDialog(typeof(ShippingPolicies), "Shipping Policies").ConfigureAwait(false);

    private async Task ShowReturnPoliciesDialog() => await ShowComponentAsDialog(typeof(ReturnPolicies), "Return Policies").ConfigureAwait(false);

    private async Task ShowManageeBayAccountsDialog() => await ShowComponentAsDialog(typeof(ManageeBayAccounts), "eBay Accounts").ConfigureAwait(false);

    private async Task ShowManageShopifyAccountsDialog() => await ShowComponentAsDialog(typeof(ManageShopifyAccounts), "Shopify Accounts").ConfigureAwait(false);

    private async Task ShowStaffAccountsDialog() => await ShowComponentAsDialog(typeof(StaffAccounts), "Staff Accounts").ConfigureAwait(false);

    private async Task ShowDescriptionTemplateTagsDialog() => await ShowComponentAsDialog(typeof(DescriptionTemplateTags), "Description Template Tags").ConfigureAwait(false);

    private async Task ShowDescriptionTemplatesDialog() => await ShowComponentAsDialog(typeof(DescriptionTemplates), "Description Templates").ConfigureAwait(false);

    private async Task ShowInvoiceTemplateTagsDialog() => await ShowComponentAsDialog(typeof(InvoiceTemplateTags), "Invoice Template Tags").ConfigureAwait(false);

    private async Task ShowInvoiceTemplatesDialog() => await ShowComponentAsDialog(typeof(InvoiceTemplates), "Invoice Templates").ConfigureAwait(false);

    private async Task ShowAutoListRulesDialog() => await ShowComponentAsDialog(typeof(AutoListRules), "Auto List Rules").ConfigureAwait(false);

    private async Task ShowAutoRelistRulesDialog() => await ShowComponentAsDialog(typeof(AutoRelistRules), "Auto Relist Rules").ConfigureAwait(false);

    private async Task ShowFeedbackAutomationRulesDialog() => await ShowComponentAsDialog(typeof(FeedbackAutomationRules), "Feedback Automation Rules").ConfigureAwait(false);

    private async Task ShowCustomFieldsDialog() => await ShowComponentAsDialog(typeof(CustomFields), "Custom Fields").ConfigureAwait(false);

    private async Task ShowCustomFieldGroupsDialog() => await ShowComponentAsDialog(typeof(CustomFieldGroups), "Custom Field Groups").ConfigureAwait(false);

    private async Task ShowManageShopifyProductsDialog() => await ShowComponentAsDialog(typeof(ManageShopifyProducts), "Shopify Products").ConfigureAwait(false);

    private async Task ShowContactusDialog() => await ShowComponentAsDialog(typeof(Contactus), "Contact us").ConfigureAwait(false);

    /// <summary>
    /// This handler and the two revision-history handlers pass an explicit null third argument,
    /// which the other handlers do not.
    /// </summary>
    private async Task ShowRestoreDatabaseDialog() => await ShowComponentAsDialog(typeof(RestoreDatabase), "Restore Database", null).ConfigureAwait(false);

    /// <summary>
    /// This handler and the next share the title "Revision History" but open different components,
    /// DesktopAppRevisionHistory and RevisionHistory.
    /// </summary>
    private async Task ShowDesktopAppRevisionHistoryDialog() => await ShowComponentAsDialog(typeof(DesktopAppRevisionHistory), "Revision History", null).ConfigureAwait(false);

    private async Task ShowRevisionHistoryDialog() => await ShowComponentAsDialog(typeof(RevisionHistory), "Revision History", null).ConfigureAwait(false);
}
