/*
 * Shows the signed-in user's linked eBay seller accounts in a table and lets them link,
 * reauthorize, unlink or opt an account in to Business Policies. OnInitializedAsync checks the
 * user and permission, builds the column list and loads the accounts through ApiHelper, and it
 * also refreshes the cached customer when the URI carries a session_id. The toolbar handlers read
 * SelectedAccount, which the table sets when a row is clicked. After a removal or a
 * ListOfeBayAccountsChangedMessage, the account list is reloaded and the "Linked n / max" text is
 * rebuilt before the page re-renders. BuildRenderTree builds the markup by hand, and
 * BuildHeaderContent and BuildRow render one header cell or table cell for each entry in
 * AvailableColumns.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.IdentityModel.Tokens;
using Microsoft.VisualBasic;
using MudBlazor;
using Newtonsoft.Json;
using SharedUserInterface.Helpers;
using SharedUserInterface.Messages;
using SharedUserInterface.Shared;
using System;
using System.Reflection;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.DataAccess.Models.Shared;
using DordaNix.Library.Messages;
using DordaNix.Library.Types;
using static MudBlazor.CategoryTypes;

namespace SharedUserInterface.Pages
{
    /// <summary>
    /// Page component routed at /ManageeBayAccounts. It depends on BasePage members such as
    /// LoggedInUser, ApiHelper, Storage and the DisplayError/DisplayInfo/DisplaySuccess message
    /// helpers.
    /// </summary>
    [Route("/ManageeBayAccounts")]
    public class ManageeBayAccounts : BasePage
    {
        /// <summary>
        /// SVG markup strings handed to MudIconButton's Icon parameter for the four toolbar
        /// buttons.
        /// </summary>
        private const string AddAccountIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M15 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm-9-2V8c0-.55-.45-1-1-1s-1 .45-1 1v2H2c-.55 0-1 .45-1 1s.45 1 1 1h2v2c0 .55.45 1 1 1s1-.45 1-1v-2h2c.55 0 1-.45 1-1s-.45-1-1-1H6zm9 4c-2.67 0-8 1.34-8 4v1c0 .55.45 1 1 1h14c.55 0 1-.45 1-1v-1c0-2.66-5.33-4-8-4z\"/>";
        private const string ReAuthorizeIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm0-6c1.1 0 2 .9 2 2s-.9 2-2 2-2-.9-2-2 .9-2 2-2zm0 7c-2.67 0-8 1.34-8 4v2c0 .55.45 1 1 1h14c.55 0 1-.45 1-1v-2c0-2.66-5.33-4-8-4zm6 5H6v-.99c.2-.72 3.3-2.01 6-2.01s5.8 1.29 6 2v1z\"/>";
        private const string RemoveAccountIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M14,8c0-2.21-1.79-4-4-4S6,5.79,6,8s1.79,4,4,4S14,10.21,14,8z M2,18v1c0,0.55,0.45,1,1,1h14c0.55,0,1-0.45,1-1v-1 c0-2.66-5.33-4-8-4S2,15.34,2,18z M18,10h4c0.55,0,1,0.45,1,1v0c0,0.55-0.45,1-1,1h-4c-0.55,0-1-0.45-1-1v0 C17,10.45,17.45,10,18,10z\"/></g>";
        private const string BusinessPoliciesIcon = "<path d=\"M19 8H5c-.55 0-1-.45-1-1s.45-1 1-1h14c.55 0 1 .45 1 1s-.45 1-1 1zm-2-6H7c-.55 0-1 .45-1 1s.45 1 1 1h10c.55 0 1-.45 1-1s-.45-1-1-1zm5 10v8c0 1.1-.9 2-2 2H4c-1.1 0-2-.9-2-2v-8c0-1.1.9-2 2-2h16c1.1 0 2 .9 2 2zm-6.81 3.56L10 12.73v6.53l5.19-2.82c.35-.19.35-.69 0-.88z\"/>";
        /// <summary>
        /// Red boxed style shared by the import notice, the "no accounts linked" notice and the
        /// helper AddNoticeText's callers.
        /// </summary>
        private const string NoticeStyle = "color:red;border:1px solid red;padding:10px;margin-bottom:16px;";

        /// <summary>
        /// Public properties of eBaySellerAccount, read once by reflection in the constructor and
        /// passed to GetValue for every table cell so no per-cell type lookup is needed.
        /// </summary>
        readonly PropertyInfo[] props;
        /// <summary>
        /// Limit copied from LoggedInUser in ShowAccountsLinkedString; int.MaxValue means unlimited
        /// and keeps the upgrade button hidden.
        /// </summary>
        int maxNbrOfAccountsAllowed;
        string? maxNbrOfAccountsAllowedStr;
        /// <summary>
        /// Set in OnInitializedAsync from the user's administrator or account-management rights;
        /// when false the page renders nothing past the container.
        /// </summary>
        private bool isPermitted;
        /// <summary>
        /// Flipped to true in the finally block of OnInitializedAsync; until then only the Loading
        /// component is rendered.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Filled by the component reference capture on the table and passed to SetRowStyle; it
        /// stays null until the table has rendered once.
        /// </summary>
        private MudTable<eBaySellerAccount>? table;
        /// <summary>
        /// Row chosen in the table via SelectedItemChanged; reauthorize, remove and opt-in all act
        /// on it.
        /// </summary>
        public eBaySellerAccount? SelectedAccount { get; set; }
        /// <summary>
        /// Count of loaded accounts whose NeedsReAuth is true, recomputed on every successful load;
        /// a non-zero value shows the red reauthorization notice.
        /// </summary>
        public int AccountsNeedingReAuth { get; private set; }
        public List<eBaySellerAccount> AvailableAccounts { get; set; } = new();
        /// <summary>
        /// Ordered column definitions; list order is the on-screen column order, and each
        /// PropertyName must match an eBaySellerAccount property for GetValue to find it.
        /// </summary>
        private List<ColumnProperty> AvailableColumns { get; } = new List<ColumnProperty>();

        /// <summary>
        /// Registers with the weak-reference messenger here so any change to the account list
        /// raised elsewhere reloads this page's data.
        /// </summary>
        public ManageeBayAccounts() : base(true)
        {
            var type = typeof(eBaySellerAccount);
            props = type.GetProperties();

            // The handler reloads from the API, rebuilds the linked-count text and re-renders; the
            // weak registration does not keep the page alive once it is discarded.
            WeakReferenceMessenger.Default.Register<ListOfeBayAccountsChangedMessage>(this, async (r, m) =>
            {
                await InitializeAccountsAsync().ConfigureAwait(false);
                ShowAccountsLinkedString();
                // InvokeAsync moves StateHasChanged onto the renderer's synchronization context,
                // because the message can arrive on another thread.
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Order matters: login check, then permission, then columns and data, so unauthorized
        /// users trigger no account API calls. Early returns still reach the finally block.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync().ConfigureAwait(false);
            try
            {
                if (LoggedInUser is null)
                {
                    // Redirects and returns; isInitialized still becomes true through the finally
                    // block.
                    await RedirectToLoginPageAsync().ConfigureAwait(false);
                    return;
                }

                isPermitted = LoggedInUser.IsAdminstrator || LoggedInUser.CanManageeBayAccounts;
                if (!isPermitted)
                {
                    DisplayError("You are not authorized to view this page");
                    return;
                }

                // Columns are built only for permitted users, before any render of the table can
                // read them.
                BuildListOfColumns();

                // Skips the fetch when the list already holds accounts, for example when the
                // messenger handler loaded them first.
                if (AvailableAccounts.Count == 0)
                {
                    await InitializeAccountsAsync().ConfigureAwait(false);
                }

                // A session_id in the URI means the user has come back from the subscription flow,
                // so the customer record is fetched again and the limit shown below may change.
                if (NavigationManager.Uri.Contains("session_id"))
                {
                    DisplayInfo("Fetching your subscription details, please stand by...");

                    var response = await ApiHelper.GetCustomer().ConfigureAwait(false);
                    if (!ProcessResponse(response))
                    {
                        DisplayError(response.GetErrorMessages());
                        return;
                    }

                    // The customer is cached only when the API response succeeds; a failed call
                    // shows its error and skips the linked-count text.
                    var customerResponse = JTokenToDotNetObject.Convert<CustomerResponse>(response);
                    await Storage.SetItemAsync($"{CachedDataItemKey.Customer}", customerResponse); // update the customer as a result of the subscription
                }

                // Needs LoggedInUser, which was checked above; it must run after the account load
                // so the count is current.
                ShowAccountsLinkedString();
            }
            finally
            {
                // Runs on every path, including returns and exceptions, so the spinner never stays
                // up.
                isInitialized = true;
            }
        }

        /// <summary>
        /// Builds the "Linked count / limit" label, e.g. 2 accounts with a limit of 5 gives "Linked
        /// 2 / 5", and a limit of int.MaxValue gives "Linked 2 / unlimited". It also refreshes
        /// maxNbrOfAccountsAllowed for the upgrade-button check.
        /// </summary>
        void ShowAccountsLinkedString()
        {
            var count = AvailableAccounts.Count;
            maxNbrOfAccountsAllowedStr = string.Empty;
            // The null-forgiving operator relies on callers running only after LoggedInUser has
            // been confirmed non-null.
            maxNbrOfAccountsAllowed = LoggedInUser!.MaxNbrOfeBayAccountsAllowed;
            if (maxNbrOfAccountsAllowed == int.MaxValue)
            {
                maxNbrOfAccountsAllowedStr += "unlimited";
            }
            else
            {
                maxNbrOfAccountsAllowedStr += $"{maxNbrOfAccountsAllowed}";
            }
            maxNbrOfAccountsAllowedStr = $"Linked {count} / {maxNbrOfAccountsAllowedStr}";
        }

        /// <summary>
        /// On success, replaces AvailableAccounts, caches it as JSON in Storage and recounts
        /// reauthorization needs; on failure, the previous list and count stay as they were and the
        /// API error is shown.
        /// </summary>
        private async Task InitializeAccountsAsync()
        {
            var response = await ApiHelper.GetListOfeBayAccounts().ConfigureAwait(false);
            if (ProcessResponse(response))
            {
                AvailableAccounts = JTokenToDotNetObject.Convert<List<eBaySellerAccount>>(response);
                // Stores the serialized list under the AvailableAccounts cache key so other parts
                // of the app can read the same account list.
                await Storage.SetItemAsync($"{CachedDataItemKey.AvailableAccounts}", JsonConvert.SerializeObject(AvailableAccounts)).ConfigureAwait(false);
                // Reset before counting so a reload never adds to the old total; e.g. three
                // accounts with one flagged NeedsReAuth leaves 1.
                AccountsNeedingReAuth = 0;
                foreach (var a in AvailableAccounts)
                {
                    if (a.NeedsReAuth)
                    {
                        AccountsNeedingReAuth++;
                    }
                }
            }
            else
            {
                DisplayError(response.GetErrorMessages());
            }
        }

        /// <summary>
        /// Appends seven columns in display order. The DataType of each one picks how BuildRow
        /// renders it (text, local time or disabled checkbox) and whether the header gets centered
        /// alignment; titles go through Localizer.
        /// </summary>
        private void BuildListOfColumns()
        {
            var column = new ColumnProperty { PropertyName = "UserId", ColumnTitle = Localizer["User Id"], DataType = DataTypeEnum.String };
            AvailableColumns.Add(column);
            column = new ColumnProperty { PropertyName = "Site", ColumnTitle = Localizer["Site"], DataType = DataTypeEnum.String };
            AvailableColumns.Add(column);
            column = new ColumnProperty { PropertyName = "IsOAuth2Token", ColumnTitle = Localizer["Is OAuth2 Token?"], DataType = DataTypeEnum.Boolean };
            AvailableColumns.Add(column);
            column = new ColumnProperty { PropertyName = "AccessTokenExpiresAt", ColumnTitle = Localizer["Access Token Expires At"], DataType = DataTypeEnum.DateTime };
            AvailableColumns.Add(column);
            column = new ColumnProperty { PropertyName = "RefreshTokenExpiresAt", ColumnTitle = Localizer["Refresh Token Expires At"], DataType = DataTypeEnum.DateTime };
            AvailableColumns.Add(column);
            column = new ColumnProperty { PropertyName = "SellerProfileOptedIn", ColumnTitle = Localizer["Has Opted-In for Business Policies?"], DataType = DataTypeEnum.Boolean };
            AvailableColumns.Add(column);
            column = new ColumnProperty { PropertyName = "NeedsReAuth", ColumnTitle = Localizer["Requires Reauthorization?"], DataType = DataTypeEnum.Boolean };
            AvailableColumns.Add(column);
        }

        /// <summary>
        /// Gets the eBay OAuth login URL from the API and sends the user there. The desktop host
        /// gets a ShoweBayLoginPageMessage so it can show the page itself, while the browser build
        /// navigates directly.
        /// </summary>
        private async Task HandleAddAccountAsync()
        {
            await DisplayInfoMessage("Invoking eBay Login Page. Please wait...").ConfigureAwait(false);

            var ebayAuthLoginURL = await GeteBayAuthLoginURLAsync().ConfigureAwait(false);

            // A null, empty or whitespace URL, which GeteBayAuthLoginURLAsync returns when the API
            // call fails, ends in an error message instead of navigation.
            if (!string.IsNullOrWhiteSpace(ebayAuthLoginURL))
            {
                if (SharedAppState.IsDesktop)
                {
                    WeakReferenceMessenger.Default.Send(new ShoweBayLoginPageMessage(ebayAuthLoginURL));
                }
                else
                {
                    NavigationManager.NavigateTo(ebayAuthLoginURL, forceLoad: false, replace: false);
                }
                // Clears the "please wait" text once the login page has been handed off.
                ClearMessage();
            }
            else
            {
                await DisplayErrorMessage("Could not get eBay login URL. Please try again later.").ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reauthorization runs the same login flow as adding an account; it does not use
        /// SelectedAccount.
        /// </summary>
        private Task HandleReAuthorizeAccountAsync()
        {
            return HandleAddAccountAsync();
        }

        /// <summary>
        /// Needs SelectedAccount to be non-null, which OnDeleteClick checks before confirming.
        /// After a successful removal the list is reloaded and re-rendered; SelectedAccount still
        /// holds the removed record, so its UserId can go into the success text.
        /// </summary>
        private async Task HandleRemoveAccount()
        {
            var response = await ApiHelper.RemoveAccount(SelectedAccount!.UserId).ConfigureAwait(false);
            if (ProcessResponse(response))
            {
                await InitializeAccountsAsync().ConfigureAwait(false);
                ShowAccountsLinkedString();
                await InvokeAsync(StateHasChanged).ConfigureAwait(false);
                DisplaySuccess("Account '" + SelectedAccount.UserId + "' successfully removed");
            }
            else
            {
                DisplayError("An error occurred while removing account '" + SelectedAccount.UserId + "'. Please try again after some time.");
            }
        }

        /// <summary>
        /// Returns the login URL converted from a successful response, or null after showing the
        /// API error; callers treat null as failure.
        /// </summary>
        private async Task<string?> GeteBayAuthLoginURLAsync()
        {
            string? EbayOAuthLoginURL = null;

            var response = await ApiHelper.GeteBayOAuthLoginUrl().ConfigureAwait(false);
            if (ProcessResponse(response))
            {
                EbayOAuthLoginURL = JTokenToDotNetObject.Convert<string>(response);
                ConsoleWriteLine("ebay OAuth Login URL: " + EbayOAuthLoginURL);
            }
            else
            {
                DisplayError(response.GetErrorMessages());
            }

            return EbayOAuthLoginURL;
        }

        /// <summary>
        /// Sends the selected account's UserId and the current RunTimeEnvironment to the API; with
        /// no selection it shows an error and makes no call.
        /// </summary>
        private async Task OnOptInToBusinessPoliciesClickAsync()
        {
            if (SelectedAccount == null)
            {
                DisplayError("Please select an account");
                return;
            }

            DisplayInfo("Processing request...");
            var response = await ApiHelper.OptInToBusinessPolicies(SelectedAccount.UserId, RunTimeEnvironment);
            if (!ProcessResponse(response))
            {
                DisplayError(response.GetErrorMessages());
                return;
            }

            DisplaySuccess("Successfully opted in to Business Policies...");
        }

        async Task OnAddClick(MouseEventArgs args)
        {
            await HandleAddAccountAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Wired to the "ReAuthorize" toolbar button.
        /// </summary>
        async Task OnEditClick()
        {
            await HandleReAuthorizeAccountAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Asks for confirmation before unlinking, because removal deletes all stored data for the
        /// account.
        /// </summary>
        async Task OnDeleteClick()
        {
            if (SelectedAccount == null)
            {
                DisplayError("Please select an account");
                return;
            }

            var options = new MessageBoxOptions
            {
                Title = "Confirm removal",
                Message = "Are you sure you want to remove account '" + SelectedAccount.UserId + "'? Removing an account will delete all data we have for the account.",
                YesText = "Yes, I\'m sure\'",
                NoText = "No, I changed my mind"
            };
            // Only a result equal to true goes ahead; any other result leaves the account linked.
            var ignore = await ShowDialogMessageBox(options);
            if (ignore == true)
            {
                await HandleRemoveAccount().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Builds the page markup by hand. Each sequence number is a fixed constant tied to its
        /// place in the code, so Blazor's diff can match frames between renders; new frames need
        /// numbers that are not already used in the same builder.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudContainer>(0);
            builder.AddComponentParameter(1, "class", "px-0 px-lg-3 px-md-3 mx-auto bg-f py-3 my-3");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(container =>
            {
                // Before initialization finishes, only the Loading component is shown inside the
                // container.
                if (!isInitialized)
                {
                    container.OpenComponent<Loading>(3);
                    container.CloseComponent();
                    return;
                }

                // Unauthorized users get an empty container.
                if (!isPermitted)
                {
                    return;
                }

                // First grid: the status message area, then the toolbar of action buttons.
                container.OpenComponent<MudGrid>(4);
                container.AddAttribute(5, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(6);
                    grid.AddComponentParameter(7, "xs", 12);
                    grid.AddComponentParameter(8, "Style", "text-align: center;");
                    grid.AddAttribute(9, "ChildContent", (RenderFragment)(item =>
                    {
                        // Shows whatever the BasePage message helpers last set, such as progress,
                        // success or error text.
                        item.OpenComponent<DisplayMessage>(10);
                        item.AddComponentParameter(11, "MessageType", MessageType);
                        item.AddComponentParameter(12, "MessageText", MessageText);
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(14);
                    grid.AddComponentParameter(15, "xs", 12);
                    grid.AddAttribute(16, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudToolBar>(17);
                        item.AddAttribute(18, "ChildContent", (RenderFragment)(toolBar =>
                        {
                            // The spacer pushes the four buttons to the right edge of the toolbar.
                            toolBar.OpenComponent<MudSpacer>(19);
                            toolBar.CloseComponent();

                            toolBar.OpenComponent<MudTooltip>(21);
                            toolBar.AddComponentParameter(22, "Text", "Link an eBay account");
                            toolBar.AddAttribute(23, "ChildContent", (RenderFragment)(tooltip =>
                            {
                                tooltip.OpenComponent<MudIconButton>(24);
                                tooltip.AddComponentParameter(25, "Icon", AddAccountIcon);
                                tooltip.AddComponentParameter(26, "Color", Color.Primary);
                                tooltip.AddComponentParameter(27, "Size", Size.Medium);
                                tooltip.AddComponentParameter(28, "Class", "mx-2");
                                // The OnClick callbacks are created with this as receiver so the
                                // component re-renders after each handler finishes.
                                tooltip.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClick));
                                tooltip.CloseComponent();
                            }));
                            toolBar.CloseComponent();

                            toolBar.OpenComponent<MudTooltip>(31);
                            toolBar.AddComponentParameter(32, "Text", "ReAuthorize");
                            toolBar.AddAttribute(33, "ChildContent", (RenderFragment)(tooltip =>
                            {
                                tooltip.OpenComponent<MudIconButton>(34);
                                tooltip.AddComponentParameter(35, "Icon", ReAuthorizeIcon);
                                tooltip.AddComponentParameter(36, "Color", Color.Primary);
                                tooltip.AddComponentParameter(37, "Size", Size.Medium);
                                tooltip.AddComponentParameter(38, "Class", "mx-2");
                                tooltip.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnEditClick));
                                tooltip.CloseComponent();
                            }));
                            toolBar.CloseComponent();

                            toolBar.OpenComponent<MudTooltip>(41);
                            toolBar.AddComponentParameter(42, "Text", "Unlink an eBay account");
                            toolBar.AddAttribute(43, "ChildContent", (RenderFragment)(tooltip =>
                            {
                                tooltip.OpenComponent<MudIconButton>(44);
                                tooltip.AddComponentParameter(45, "Icon", RemoveAccountIcon);
                                tooltip.AddComponentParameter(46, "Color", Color.Primary);
                                tooltip.AddComponentParameter(47, "Size", Size.Medium);
                                tooltip.AddComponentParameter(48, "Class", "mx-2");
                                tooltip.AddComponentParameter(49, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDeleteClick));
                                tooltip.CloseComponent();
                            }));
                            toolBar.CloseComponent();

                            toolBar.OpenComponent<MudTooltip>(51);
                            toolBar.AddComponentParameter(52, "Text", "OptIn to Business Policies");
                            toolBar.AddAttribute(53, "ChildContent", (RenderFragment)(tooltip =>
                            {
                                tooltip.OpenComponent<MudIconButton>(54);
                                tooltip.AddComponentParameter(55, "Icon", BusinessPoliciesIcon);
                                tooltip.AddComponentParameter(56, "Color", Color.Primary);
                                tooltip.AddComponentParameter(57, "Size", Size.Medium);
                                tooltip.AddComponentParameter(58, "Class", "mx-2");
                                tooltip.AddComponentParameter(59, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOptInToBusinessPoliciesClickAsync));
                                tooltip.CloseComponent();
                            }));
                            toolBar.CloseComponent();
                        }));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();
                }));
                container.CloseComponent();

                // The notice and table appear only when at least one account is linked; otherwise
                // a single "none linked" notice takes their place.
                if (AvailableAccounts.Count > 0)
                {
                    container.OpenElement(60, "div");
                    container.AddAttribute(61, "style", NoticeStyle);
                    // AddNoticeText uses four consecutive sequence numbers (start to start+3), so
                    // the starts 62, 67 and 72 cover 62–65, 67–70 and 72–75 and never overlap; the
                    // table then starts at 76.
                    AddNoticeText(container, 62, "*** Listings and Sales data for newly added account will be automatically imported from eBay. ***");
                    AddNoticeText(container, 67, "*** It may take some time depending on how much data there is to import. ***");
                    AddNoticeText(container, 72, "*** You will receive emails when your listings and Sales are imported ***");
                    container.CloseElement();

                    container.OpenComponent<MudTable<eBaySellerAccount>>(76);
                    container.AddComponentParameter(77, "Items", AvailableAccounts);
                    container.AddComponentParameter(78, "MultiSelection", false);
                    container.AddComponentParameter(79, "Hover", true);
                    container.AddComponentParameter(80, "Dense", true);
                    container.AddComponentParameter(81, "FixedHeader", true);
                    container.AddComponentParameter(82, "Bordered", true);
                    container.AddComponentParameter(83, "Style", "max-height: 70vh;border:none;border-top:1px solid var(--a-clr);");
                    // Every row's style is worked out by SetRowStyle from the table reference and
                    // the account; the row index is ignored.
                    container.AddComponentParameter(84, "RowStyleFunc", new Func<eBaySellerAccount, int, string>((account, index) => SetRowStyle(table, account)));
                    // Single selection: the table reports the clicked row through
                    // SelectedItemChanged, which stores it for the toolbar handlers.
                    container.AddComponentParameter(85, "SelectedItem", SelectedAccount);
                    container.AddComponentParameter(86, "SelectedItemChanged", EventCallback.Factory.Create<eBaySellerAccount>(this, (eBaySellerAccount value) =>
                    {
                        SelectedAccount = value;
                    }));
                    // Header and row cells come from helper methods that use the ranges 88–100 and
                    // 102–121, which sit between the table's own numbers 87 and 122.
                    container.AddComponentParameter(87, "HeaderContent", (RenderFragment)BuildHeaderContent);
                    container.AddComponentParameter(101, "RowTemplate", (RenderFragment<eBaySellerAccount>)(context => row => BuildRow(row, context)));
                    // Keeps the live MudTable instance in table for later RowStyleFunc calls.
                    container.AddComponentReferenceCapture(122, reference => table = (MudTable<eBaySellerAccount>)reference);
                    container.CloseComponent();
                }
                else
                {
                    container.OpenElement(123, "div");
                    container.AddAttribute(124, "style", NoticeStyle);
                    AddNoticeText(container, 125, "*** You haven't linked any of your eBay accounts. ***");
                    container.CloseElement();
                }

                // Shown only when the last successful load found accounts with NeedsReAuth set,
                // and it includes their count.
                if (AccountsNeedingReAuth > 0)
                {
                    container.OpenElement(129, "div");
                    container.AddAttribute(130, "style", "color:red;border:1px solid red;padding:10px;margin-top:16px;margin-bottom:16px;");
                    container.OpenComponent<MudText>(131);
                    container.AddComponentParameter(132, "Typo", Typo.body2);
                    container.AddAttribute(133, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(134, "*** Attention: ");
                        text.AddContent(135, AccountsNeedingReAuth);
                        text.AddContent(136, " accounts need to be manually reauthorized. Select the account(s) in the table above and Click on the option \"ReAuthorize\". ***");
                    }));
                    container.CloseComponent();
                    container.CloseElement();
                }

                // Bottom grid: the "Linked n / max" text, plus an upgrade button when the limit
                // has been reached.
                container.OpenComponent<MudGrid>(137);
                container.AddComponentParameter(138, "Spacing", 1);
                container.AddComponentParameter(139, "Class", "mt-2");
                container.AddAttribute(140, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(141);
                    grid.AddComponentParameter(142, "xs", 12);
                    grid.AddAttribute(143, "ChildContent", (RenderFragment)(item =>
                    {
                        item.OpenComponent<MudText>(144);
                        item.AddComponentParameter(145, "Typo", Typo.body1);
                        item.AddAttribute(146, "ChildContent", (RenderFragment)(text => text.AddContent(147, maxNbrOfAccountsAllowedStr)));
                        item.CloseComponent();
                    }));
                    grid.CloseComponent();

                    // True when the linked count has reached the limit, e.g. 3 accounts with a
                    // limit of 3; an unlimited plan (int.MaxValue) never reaches it.
                    if (AvailableAccounts.Count >= maxNbrOfAccountsAllowed)
                    {
                        grid.OpenComponent<MudItem>(148);
                        grid.AddComponentParameter(149, "xs", 12);
                        grid.AddComponentParameter(150, "Style", "display:flex;flex-direction:column;align-items:flex-end;");
                        grid.AddAttribute(151, "ChildContent", (RenderFragment)(item =>
                        {
                            item.OpenComponent<MudButton>(152);
                            item.AddComponentParameter(153, "Style", "text-align:center");
                            item.AddComponentParameter(154, "Variant", Variant.Outlined);
                            item.AddComponentParameter(155, "Color", Color.Secondary);
                            item.AddComponentParameter(156, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                            {
                                NavigationManager.NavigateTo("/Subscriptions", false, false);
                            }));
                            item.AddAttribute(157, "ChildContent", (RenderFragment)(button => button.AddContent(158, "Upgrade subscription")));
                            item.CloseComponent();
                        }));
                        grid.CloseComponent();
                    }
                }));
                container.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Adds one body2 MudText holding the message and uses sequence numbers from sequence to
        /// sequence+3; callers must leave that block free.
        /// </summary>
        private static void AddNoticeText(RenderTreeBuilder builder, int sequence, string message)
        {
            builder.OpenComponent<MudText>(sequence);
            builder.AddComponentParameter(sequence + 1, "Typo", Typo.body2);
            builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(text => text.AddContent(sequence + 3, message)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Adds one sortable header cell for each column, with the property name as the sort label.
        /// </summary>
        private void BuildHeaderContent(RenderTreeBuilder header)
        {
            foreach (var columnProperty in AvailableColumns)
            {
                var sortLabel = columnProperty.PropertyName ?? "";
                // Boolean columns take a separate branch with its own sequence numbers and center
                // alignment, to match the checkbox cells below them.
                if (columnProperty.DataType == DataTypeEnum.Boolean)
                {
                    header.OpenComponent<MudTh>(88);
                    header.AddAttribute(89, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<eBaySellerAccount>>(90);
                        th.AddComponentParameter(91, "SortLabel", sortLabel);
                        th.AddComponentParameter(92, "Style", "align-items:center;");
                        th.AddAttribute(93, "ChildContent", (RenderFragment)(label => label.AddContent(94, columnProperty.ColumnTitle)));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();
                }
                else
                {
                    header.OpenComponent<MudTh>(95);
                    header.AddAttribute(96, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<eBaySellerAccount>>(97);
                        th.AddComponentParameter(98, "SortLabel", sortLabel);
                        th.AddAttribute(99, "ChildContent", (RenderFragment)(label => label.AddContent(100, columnProperty.ColumnTitle)));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();
                }
            }
        }

        /// <summary>
        /// Adds one cell per column for the given account, in AvailableColumns order; a null
        /// account renders an empty row.
        /// </summary>
        private void BuildRow(RenderTreeBuilder row, eBaySellerAccount context)
        {
            if (context == null)
            {
                return;
            }

            foreach (var c in AvailableColumns)
            {
                // GetValue reads the named property from the cached props, and Convert.ToString
                // turns the value into text, which is null or empty when the property is null.
                string? propertyValue = Convert.ToString(GetValue(context, c.PropertyName, props));
                // Blank values are checked first, whatever the column type, so a missing date or
                // flag shows a non-breaking space that keeps the cell's height.
                if (string.IsNullOrWhiteSpace(propertyValue))
                {
                    row.OpenComponent<MudTd>(102);
                    row.AddComponentParameter(103, "DataLabel", c.ColumnTitle);
                    row.AddAttribute(104, "ChildContent", (RenderFragment)(cell => cell.AddContent(105, "\u00A0")));
                    row.CloseComponent();
                }
                else if (c.DataType == DataTypeEnum.DateTime)
                {
                    // Date columns are passed to AsLocalTime as text and kept from wrapping.
                    row.OpenComponent<MudTd>(106);
                    row.AddComponentParameter(107, "Style", "white-space:nowrap");
                    row.AddComponentParameter(108, "DataLabel", c.ColumnTitle);
                    row.AddAttribute(109, "ChildContent", (RenderFragment)(cell => cell.AddContent(110, AsLocalTime(propertyValue))));
                    row.CloseComponent();
                }
                else if (c.DataType == DataTypeEnum.Boolean)
                {
                    // Expects the property's text form, "True" or "False", which bool.Parse reads
                    // regardless of case.
                    bool boolValue = bool.Parse(propertyValue);
                    row.OpenComponent<MudTd>(111);
                    row.AddComponentParameter(112, "DataLabel", c.ColumnTitle);
                    row.AddAttribute(113, "ChildContent", (RenderFragment)(cell =>
                    {
                        // The checkbox is disabled, so it only shows the flag and cannot change
                        // the account.
                        cell.OpenComponent<MudCheckBox<bool>>(114);
                        cell.AddComponentParameter(115, "Value", boolValue);
                        cell.AddComponentParameter(116, "Disabled", true);
                        cell.AddComponentParameter(117, "Style", "align-items:center");
                        cell.CloseComponent();
                    }));
                    row.CloseComponent();
                }
                else
                {
                    // Any other column type is shown as plain text. propertyValue is declared
                    // inside the loop, so each cell's lambda keeps its own value.
                    row.OpenComponent<MudTd>(118);
                    row.AddComponentParameter(119, "DataLabel", c.ColumnTitle);
                    row.AddAttribute(120, "ChildContent", (RenderFragment)(cell => cell.AddContent(121, propertyValue)));
                    row.CloseComponent();
                }
            }
        }
    }
}
