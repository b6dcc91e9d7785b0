/*
 * Provides shared plumbing for Blazor pages. On initialization each page restores the login token,
 * customer and environment flag from browser local storage, one page at a time under a static
 * semaphore. It then reconciles them with the shared app state, builds the API helper and loads
 * user preferences. Most of this state is static, so every page in the process sees the same
 * token, customer, preferences, API helper and message banner. Helpers turn API responses into
 * success flags, snackbar or banner messages and a redirect on 401, and wrap MudBlazor dialogs and
 * tables so calls run on the renderer's context. Picture upload validates selected files, uploads
 * each at three sizes to blob storage through a cached SAS URL, and assigns them in groups to
 * listings.
 */
#pragma warning disable CA1305

namespace SharedUserInterface.Shared;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using Cloudcrate.AspNetCore.Blazor.Browser.Storage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using MudBlazor;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharedUserInterface.Helpers;
using SharedUserInterface.Messages;
using SharedUserInterface.Models;
using DordaNix.Library;
using DordaNix.Library.Api.Requests;
using DordaNix.Library.Api.Responses;
using DordaNix.Library.Core;
using DordaNix.Library.DataAccess;
using DordaNix.Library.DataAccess.Models;
using DordaNix.Library.Messages;
using DordaNix.Library.Types;
using WLWebApp.Resources;

/// <summary>
/// Pages derive from this class and receive their services by injection. The constructor flag says
/// whether a page is routable. Only routable pages run the first-render title, description and
/// window-size logic.
/// </summary>
public abstract class BasePage : ComponentBase, IDisposable
{
    /// <summary>
    /// Caps the number of files one selection may carry. AssignImages rejects larger selections
    /// before reading any file and passes the same cap to GetMultipleFiles.
    /// </summary>
    private const int MAX_IMAGE_TO_BE_UPLOADED_AT_ONCE = 250;

    private const long MAX_IMAGE_SIZE_IN_MB = 7;

    /// <summary>
    /// 7 * 1024 * 1024 = 7,340,032 bytes. Each selected file is checked against it, and it is also
    /// the read limit when a file is streamed to storage.
    /// </summary>
    private const long MAX_IMAGE_SIZE_IN_BYTES = MAX_IMAGE_SIZE_IN_MB * 1024 * 1024;

    /// <summary>
    /// Page sizes offered to grids. The first entry, 25, becomes the PageSize that every page
    /// starts with.
    /// </summary>
    private static readonly List<int> _availablePageSizes = [25, 50, 100, 250];

    /// <summary>
    /// Static, so the window dimensions are read once per app run, on the first render of the first
    /// routable page, not on every page.
    /// </summary>
    private static bool dimensionSet;

    private string pageTitle;

    private string pageDescription;

    /// <summary>
    /// Cached SAS URL for the pictures container, shared by all pages. GetPictureStorageSasUrl
    /// replaces it once sasUrlExpiresAt has passed.
    /// </summary>
    private static string sasUrl;

    private static DateTime? sasUrlExpiresAt;

    private static bool isInitialized;

    /// <summary>
    /// Becomes true after the desktop path has sent UserLoggedInMessage, so that message goes out
    /// once per login. Init resets it whenever no customer is stored.
    /// </summary>
    private static bool isUserLoginProcessed;

    private readonly bool isRoutablePage;

    /// <summary>
    /// One permit and static, so page initializations across the whole app run one after another.
    /// Two pages therefore never read storage and replace the shared static state at the same time.
    /// </summary>
    private static readonly SemaphoreSlim semaphoreSlim = new(1, 1);

    /// <summary>
    /// This single instance is reused for the clear message sent on every desktop page
    /// initialization.
    /// </summary>
    private static readonly ClearMessageMessage clearMessageMessage = new();

    /// <summary>
    /// Built once per page in the constructor and used only by ShowComponentAsDialog.
    /// </summary>
    private readonly DialogOptions dialogOptions;

    [Inject]
    public ISnackbar Snackbar { get; set; }

    [Inject]
    public LocalStorage Storage { get; set; }

    [Inject]
    public IStringLocalizer<LocalizedMessages> Localizer { get; set; }

    [Inject]
    public NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// PageNumber counts from 1. ZeroBasedPageNumber derives the zero-based form from it.
    /// </summary>
    public int PageNumber { get; set; } = 1;

    [Inject]
    protected IJSRuntime JsRuntime { get; set; }

    [Inject]
    protected IDialogService DialogService { get; set; }

    /// <summary>
    /// Returns a new array on each call, so callers cannot change the shared list of sizes.
    /// </summary>
    public static int[] AvailablePageSizes => [.. _availablePageSizes];

    public int PageSize { get; set; }

    /// <summary>
    /// Banner text shared by all pages. The Display*Message methods set it together with
    /// MessageType. Because the constructor resets it to empty, a newly created page starts without
    /// a leftover banner.
    /// </summary>
    public static string MessageText { get; set; }

    public static DisplayMessageTypeEnum MessageType { get; set; }

    /// <summary>
    /// For PageNumber 1 this gives 0, for APIs that count pages from zero.
    /// </summary>
    public int ZeroBasedPageNumber => PageNumber - 1;

    /// <summary>
    /// Height and Width are set once from JavaScript on the first routable render and are shared by
    /// all pages.
    /// </summary>
    public static int Height { get; set; }

    public static int Width { get; set; }

    /// <summary>
    /// Token and Customer are static and filled by Init from local storage. HasUserLoggedIn,
    /// CreateApiHelper and LoadPreferences all depend on Token being non-blank.
    /// </summary>
    protected static string Token { get; set; }

    protected static CustomerResponse Customer { get; set; }

    protected static bool IsDevEnvironment { get; private set; }

    protected static RunTimeEnvironmentEnum RunTimeEnvironment { get; private set; }

    /// <summary>
    /// A single helper shared by all pages. CreateApiHelper decides when it is replaced.
    /// </summary>
    protected static IApiHelperForFrontEnd ApiHelper { get; set; }

    protected static Preferences UserPreferences { get; set; }

    protected static CustomerResponse LoggedInUser => Customer;

    /// <summary>
    /// True when the customer has no parent account. It is also true when no customer is loaded,
    /// because the null-conditional yields null and a null string counts as blank.
    /// </summary>
    protected static bool IsAccountOwner => string.IsNullOrWhiteSpace(Customer?.ParentCustomerId);

    public BasePage(bool isRoutablePage = true)
    {
        this.isRoutablePage = isRoutablePage;
        // Every page instance starts on the smallest offered page size, 25.
        PageSize = AvailablePageSizes[0];
        MessageText = string.Empty;
        // Full-width dialog at top center that closes by its button, the Escape key or a backdrop
        // click. It is used for component dialogs.
        this.dialogOptions = new()
        {
            FullWidth = true,
            CloseButton = true,
            Position = DialogPosition.TopCenter,
            NoHeader = false,
            CloseOnEscapeKey = true,
            BackdropClick = true,
        };
    }

    // A closed page stops receiving messages; new listings all share ListingId 0.
    public virtual void Dispose() => WeakReferenceMessenger.Default.UnregisterAll(this);

    /// <summary>
    /// Holds the static semaphore across the base initialization and Init, so concurrent page
    /// initializations queue up. The finally block releases the semaphore even when Init throws;
    /// otherwise every later page would wait forever.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            await semaphoreSlim.WaitAsync().ConfigureAwait(false);
            await base.OnInitializedAsync().ConfigureAwait(false);
            if (SharedAppState.IsDesktop)
            {
                // On desktop, each page initialization first sends the shared clear message to
                // every recipient registered for that message type.
                WeakReferenceMessenger.Default.Send(clearMessageMessage);
            }

            await this.Init().ConfigureAwait(false);
        }
        finally
        {
            isInitialized = true;
            semaphoreSlim.Release();
        }
    }

    /// <summary>
    /// Pages constructed with isRoutablePage false return at once and skip both the head metadata
    /// and the window measurement.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            if (false == this.isRoutablePage)
            {
                return;
            }

            // On the first render of a non-desktop page, picks a title and meta description from
            // the current URL. The branches test substrings in order and the first match wins.
            // Contains with CurrentCulture is case-sensitive, so a URL holding "/login" in lower
            // case keeps the default pair below, while "/Login" selects the login pair.
            if (firstRender && false == SharedAppState.IsDesktop)
            {
                var currentPageUrl = this.NavigationManager.Uri;

                ConsoleWriteLine("BasePage->OnAfterRender()->currentPageUrl: " + currentPageUrl);

                // Default pair used when no path fragment below matches the URL.
                this.pageTitle = "eBay Product Listing Services | Dordanix | eBay Listing Software";
                this.pageDescription = "Are you looking for the best eBay listing software? Make your listings " +
                                        "stand out with our affordable eBay listing application. Start your 100% free trial.";

                if (currentPageUrl.Contains("/affordable", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Efficient, easy-to-use, affordable eBay listing application";
                    this.pageDescription = "While offering numerous time saving features, still, we have priced it " +
                                            "such that it is extremely affordable. Whether you are just starting your online business" +
                                            " or have been selling online for decades, you will find DordaNix useful in making " +
                                            "your day - to - day operations easy and efficient.";
                }
                else if (currentPageUrl.Contains("/DataRetention", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Unlimited data retention";
                    this.pageDescription = "DordaNix allows you to retain all your data forever. " +
                        "Thus, you can still use a listing that " +
                                            "you might have created decades ago, including all its associated pictures. " +
                                            "Similarly, all your sales transactions are kept for ever, " +
                                            "thus, you can get access to your sales history whenever you so wish.";
                }
                else if (currentPageUrl.Contains("/Customization", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | User interface customization";
                    this.pageDescription = "Large number of available preferences let you customize the " +
                        "listing editor according to your specific needs. " +
                                            "Similarly, you can enable / diable features or alter the behavior " +
                                            "of how certain features work. Important Grids like the ones showing Listings, Listing Template and " +
                                            "Sales are fully customizable.You can create your own grid layouts - this allows " +
                                            "you to define what data you wish to see in those grids.";
                }
                else if (currentPageUrl.Contains("/Staff-Accounts-With-Security", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Staff accounts with permission based security";
                    this.pageDescription = "Create unlimited staff accounts and set permissions as to what " +
                        "they are allowed to do. Helps you tap global workforce.";
                }
                else if (currentPageUrl.Contains("/Multiple-eBay-Accounts-Single-SignIn", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Multiple eBay accounts, single sign-in";
                    this.pageDescription = "With a single login, see all the data for all eBay accounts " +
                                            "and for all eBay sites";
                }
                else if (currentPageUrl.Contains("/Schedule-Submissions", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Schedule submissions | Save eBay scheduling fees";
                    this.pageDescription = "Create listings ahead of time and schedule submissions " +
                        "at your desired date/time without paying any eBay fees.";
                }
                else if (currentPageUrl.Contains("/Reach-Global-Audience", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Reach global audience";
                    this.pageDescription = "Tap into global audience by easily tweeting your listings.";
                }
                else if (currentPageUrl.Contains("/Supports-Variations", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Support for listings with variations";
                    this.pageDescription = "Lets you create listings with variations but for DordaNix " +
                                            "subscription, a vaiation listing is still counted as a single listing!.";
                }
                else if (currentPageUrl.Contains("/Supports-Compatibilities", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Support for listings with compatibilities (aka Fitments)";
                    this.pageDescription = "Lets you create listings with parts compatibilities. Compatibilities " +
                        "by K-Type is also supported for sites supported by eBay.";
                }
                else if (currentPageUrl.Contains("/Transfer-Listings", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Transfer listings between your own accounts / sites";
                    this.pageDescription = "Easily duplicate and bulk edit to transfer listings " +
                                            "between accounts and/or sites";
                }
                else if (currentPageUrl.Contains("/Powerful-Bulk-Editing", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Powerful bulk editing";
                    this.pageDescription = "Often, you are required to edit a whole lot of listings for a similar change. " +
                                            "Bulk Edit lets you accomplish this with a breeze.";
                }
                else if (currentPageUrl.Contains("/Picture-Hosting", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Multiple picture hosting options";
                    this.pageDescription = "As most online sellers list on multiple platforms, " +
                                            "pictures need to be shared between those platforms. Hosting " +
                                            "on DordaNix lets you accomplish this easily.";
                }
                else if (currentPageUrl.Contains("/Make-your-listings-standout", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Make your listings standout from the crowd";
                    this.pageDescription = "Create a standard template for your description or use a third-party " +
                                            "template to ensure your listings look beautiful and modern.";
                }
                else if (currentPageUrl.Contains("/Single-change-impact-many", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Single change to update description of multiple listings";
                    this.pageDescription = "Instead of modifying description of each individual listing one-by-one, " +
                                            "simply make a change in the description template and that change will " +
                                            "get applied to all listings using that template.";
                }
                else if (currentPageUrl.Contains("/Third-party-templates", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Support for third party Description Templates";
                    this.pageDescription = "If you so wish, you can use a third-party description template with minor " +
                                            "changes to make it work with DordaNix.";
                }
                else if (currentPageUrl.Contains("/Easy-listing-creation", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Easy listing creation";
                    this.pageDescription = "Numerous ways exist to create listings so you can choose the best possible way.";
                }
                else if (currentPageUrl.Contains("/Supports-Consignor-selling", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Supports consignor selling";
                    this.pageDescription = "Calculate your commission automatically based on policies you create.";
                }
                else if (currentPageUrl.Contains("/Improve-your-bottom-line", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Improves your bottom line";
                    this.pageDescription = "Numerous features exists that save you time, make you more efficient and " +
                                            "helps you grow your business";
                }
                else if (currentPageUrl.Contains("/Automatic-Feedback", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Leave feedback automatically";
                    this.pageDescription = "Setup your feedback comments once and let DordaNix do " +
                        "the mundane task of leaving feedback for your buyers.";
                }
                else if (currentPageUrl.Contains("/Folders", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Organize your data the way you want";
                    this.pageDescription = "Easily organize your data so you get to it easily when you need it.";
                }
                else if (currentPageUrl.Contains("/Sales-Report-With-Profil-Loss", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Sales Report with Profit & Loss";
                    this.pageDescription = "Sales report that tracks your profit/loss so you get deep insight " +
                                            "as to how your business is performing";
                }
                else if (currentPageUrl.Contains("/Supports-Custom-Fields", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Support for your own fields (aka Custom Fields)";
                    this.pageDescription = "Attach data to your listings, data that is important to your business";
                }
                else if (currentPageUrl.Contains("/Globally-accessible", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Globally accessible";
                    this.pageDescription = "DordaNix can be accessed from all across the world as long as " +
                                            "you have an internet connection. All you need is a modern web browser. " +
                                            "DordaNix works with most browsers including Internet explorer, Chrome, " +
                                            "Firefox, Safari etc.";
                }
                else if (currentPageUrl.Contains("/Device-independent", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Device independent";
                    this.pageDescription = "You can use DordaNix using your web browser running on your desktop computer (Windows/Mac etc) " +
                                            "or an iPad or even on your Smart phone";
                }
                else if (currentPageUrl.Contains("/World-Class-Support", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | World class Support - at no cost to you";
                    this.pageDescription = "Support relating to DordaNix comes to you free of cost while most competitors charge for support";
                }
                else if (currentPageUrl.Contains("/Benefits", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "Multiple eBay accounts, multiple eBay sites";
                    this.pageDescription = "Manage all your listing for multiple eBay accounts and multiple eBay sites with a single login, " +
                                            "Create eBay listings, then, submit to eBay during free listing promotions, " +
                                            "list on any eBay site including US, UK, Canada, Australia, Germany, Singapore, Hongkong, India and others, " +
                                            "in-built scheduling saves you eBay fees, listings data is saved and is available for as long as you want, " +
                                            "Twitter Integration boosts your sales, free world class support";
                }
                else if (currentPageUrl.Contains("/Features", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "Bulk listing and editing | Easy to use single page editor";
                    this.pageDescription = "DordaNix - an excellent eBay TurboLister replacement option - Can import inventory items from TurboLister " +
                                            "and has an easy to use single page editor, allows bulk listing and editing, create folders to organize eBay listings data, " +
                                            "automation rules to create eBay listings, computes profit & loss on eBay sales, " +
                                            "supports consignment selling and consignor commission calculations";
                }
                else if (currentPageUrl.Contains("/What-You-Cannot-Do-On-eBay", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | eBay Lister that far exceeds TurboLister or Selling Manager";
                    this.pageDescription = "DordaNix has numerous features that you do not get even on eBay. Like single signon to access your data belonging " +
                                            "to multiple eBay accounts and/or eBay sites.";
                }
                else if (currentPageUrl.Contains("/Pricing", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "Pricing | DordaNix | Sign up and start your 100% free trial now!";
                    this.pageDescription = "DordaNix is a powerful eBay Listings & Order Management Platform. " +
                                            "It is also extremely affordable with prices starting as low as $10 a month!";
                }
                else if (currentPageUrl.Contains("/Testimonials", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Users love this eBay Lister whose capabilities go far beyond TurboLister's";
                    this.pageDescription = "DordaNix - the most viable and affordable eBay lister that you will find to replace TurboLister." +
                    " Read what users have to say and why they simply love us.";
                }
                else if (currentPageUrl.Contains("/Contact-us", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Get in touch, we can help!";
                    this.pageDescription = "For any questions or clarifications, simply email our support team (support@listingapp.example) " +
                    "and we will get back to you as soon as possible.";
                }
                else if (currentPageUrl.Contains("/Register", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Sign up for DordaNix Account";
                    this.pageDescription = "Register now and get started with your 100% free trial!";
                }
                else if (currentPageUrl.Contains("/Login", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Log In to DordaNix Account";
                    this.pageDescription = "Log in to your DordaNix account. If you haven't yet registered, Sign up now " +
                        "to get started with your 100% free trial";
                }
                else if (currentPageUrl.Contains("/Reset-Password", System.StringComparison.CurrentCulture))
                {
                    this.pageTitle = "DordaNix | Reset DordaNix account password";
                    this.pageDescription = "Forgot your password? No problem, you can reset it online";
                }

                // Calls page-side JavaScript functions named setTitle and setDescription. The
                // description call is skipped only when the description is blank, but every branch
                // above, and the default, sets one.
                await this.JsRuntime.InvokeVoidAsync("setTitle", this.pageTitle);
                if (false == string.IsNullOrWhiteSpace(this.pageDescription))
                {
                    await this.JsRuntime.InvokeVoidAsync("setDescription", this.pageDescription);
                }
            }

            // Set the height and width when initialized. Resize event will update these values when changed
            if (firstRender && false == dimensionSet)
            {
                // Measured only once per app run because dimensionSet is static. Desktop routable
                // pages also take this step.
                var windowDimension = await JsRuntime.InvokeAsync<WindowDimension>("getWindowDimensions");
                Height = windowDimension.Height;
                Width = windowDimension.Width;
                dimensionSet = true;
            }

            await base.OnAfterRenderAsync(firstRender);
        }
        finally
        {
            isInitialized = true;
        }
    }

    /// <summary>
    /// Reads the API token, customer and dev-environment flag from local storage. Any failure while
    /// reading leaves Token and Customer null, so the page is treated as logged out. The flag goes
    /// through SetEnvironment, which also decides whether ConsoleWriteLine writes anything.
    /// </summary>
    private async Task Init()
    {
        try
        {
            // (is the customer login stage completed)
            Token = await this.Storage.GetItemAsync($"{CachedDataItemKey.ApiToken}").ConfigureAwait(false);
            Customer = await this.Storage.GetItemAsync<CustomerResponse>($"{CachedDataItemKey.Customer}").ConfigureAwait(false);
            SetEnvironment(await this.Storage.GetItemAsync<bool>($"{CachedDataItemKey.IsDevEnvironment}").ConfigureAwait(false));
        }
        catch
        {
            Token = null;
            Customer = null;
        }

        // With no stored customer the user counts as logged out, so the next matching customer on
        // desktop sends UserLoggedInMessage again.
        if (Customer == null)
        {
            isUserLoginProcessed = false;
        }

        if (SharedAppState.IsDesktop)
        {
            if (Customer != null)
            {
                // The expected id is EmployeeCustomerId when set, otherwise CustomerId. The stored
                // customer counts as different when there is no expected id, or when its id equals
                // neither the app's CustomerId nor the expected id. Example: with app CustomerId
                // "A" and EmployeeCustomerId "E", a stored customer "A" or "E" matches and a
                // stored "B" does not.
                var isDifferentCustomer = false;
                var customerId = SharedAppState.CustomerId;
                if (false == string.IsNullOrWhiteSpace(SharedAppState.EmployeeCustomerId))
                {
                    customerId = SharedAppState.EmployeeCustomerId;
                }

                if (string.IsNullOrWhiteSpace(customerId) ||
                    (Customer.CustomerId != SharedAppState.CustomerId && Customer.CustomerId != customerId))
                {
                    isDifferentCustomer = true;
                }

                if (isDifferentCustomer)
                {
                    // On a mismatch, all local storage and the static login state are wiped and
                    // the shared API service drops its customer. The page then continues as logged
                    // out.
                    await this.Storage.ClearAsync().ConfigureAwait(false);
                    Token = null;
                    Customer = null;
                    SharedAppState.WLSharedApiService.Customer = null;
                }
                else
                {
                    // Otherwise the shared API service gets a Customer model copied from the
                    // stored response.
                    SharedAppState.WLSharedApiService.Customer =
                        UtilsType.CreateTargetFromSource<DordaNix.Library.DataAccess.Models.Customer, CustomerResponse>(Customer);
                }

                // Sent once per login. Later page initializations with the same customer skip it
                // because isUserLoginProcessed stays true.
                if (false == isDifferentCustomer && false == isUserLoginProcessed)
                {
                    isUserLoginProcessed = true;
                    WeakReferenceMessenger.Default.Send(new UserLoggedInMessage());
                }
            }
        }
        else
        {
            if (Customer != null)
            {
                // (child accounts are used for employees that are added to a main account)
                // (child accounts do not have subscriptions)
                if (string.IsNullOrWhiteSpace(Customer.ParentCustomerId))
                {
                    // is an account owner
                    // both set to owners account Id
                    SharedAppState.CustomerId = Customer.CustomerId;
                    SharedAppState.EmployeeCustomerId = Customer.CustomerId;
                }
                else
                {
                    // is an employee -> essentially a child account
                    // since child account does not have a subscription
                    // we will use the parent's customer Id
                    SharedAppState.CustomerId = Customer.ParentCustomerId;
                    SharedAppState.EmployeeCustomerId = Customer.CustomerId;
                }
            }
        }

        // The API helper is created or refreshed even when logged out. Preferences need a token,
        // so they load only when one exists.
        CreateApiHelper();
        if (false == string.IsNullOrWhiteSpace(Token))
        {
            await this.LoadPreferences().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Replaces the shared helper when forced, when none exists, or when the current one has no
    /// token but Token is now set. Because &amp;&amp; binds tighter than ||, those last two checks
    /// form one condition. A helper that already has a token is kept even if Token changed, unless
    /// forceCreate is passed. Desktop reuses the SharedAppState helper, which must be an
    /// ApiHelperDesktop, and hands it the token. Web builds a new online helper and publishes it to
    /// SharedAppState.
    /// </summary>
    protected static void CreateApiHelper(bool forceCreate = false)
    {
        if (forceCreate || ApiHelper == null || false == ApiHelper.HasToken && false == string.IsNullOrWhiteSpace(Token))
        {
            if (SharedAppState.IsDesktop)
            {
                ApiHelper = SharedAppState.ApiHelperForFrontEnd;
                ((ApiHelperDesktop)ApiHelper).SetToken(Token);
            }
            else
            {
                ApiHelper = new SharedUserInterface.Helpers.Online.ApiHelperOnline(Token);
                SharedAppState.ApiHelperForFrontEnd = ApiHelper;
            }
        }
    }

    /// <summary>
    /// Nulls the shared banner and asks for a re-render. Every Display* method calls this when
    /// given a blank message, so passing an empty string is how callers hide the banner.
    /// </summary>
    public void ClearMessage()
    {
        MessageText = null;
        this.InvokeAsync(StateHasChanged);
        Task.Delay(1);
    }

    /// <summary>
    /// The snackbar variants add a transient MudBlazor toast with the matching severity and leave
    /// the shared banner untouched.
    /// </summary>
    public void DisplayError(string msg)
    {
        if (string.IsNullOrWhiteSpace(msg))
        {
            this.ClearMessage();
            return;
        }

        // msg is used as a localization key. When no entry exists, the localizer returns the key
        // itself, so raw server error text still shows. Messages may hold HTML (the services' error
        // lists), shown as markup as MudBlazor 6 showed every message.
        this.Snackbar.Add(new MarkupString(this.Localizer[msg]), Severity.Error);
    }

    /// <summary>
    /// Unlike DisplayError, the localized text goes into the static banner, so it stays visible on
    /// whichever page renders the banner until it is replaced or cleared. Here it is a plain
    /// string, not wrapped as markup.
    /// </summary>
    public async Task DisplayErrorMessage(string msg)
    {
        if (string.IsNullOrWhiteSpace(msg))
        {
            this.ClearMessage();
            return;
        }

        MessageType = DisplayMessageTypeEnum.Error;
        MessageText = this.Localizer[msg];
        await this.InvokeAsync(StateHasChanged).ConfigureAwait(false);
    }

    public void DisplayInfo(string msg)
    {
        if (string.IsNullOrWhiteSpace(msg))
        {
            this.ClearMessage();
            return;
        }

        this.Snackbar.Add(new MarkupString(this.Localizer[msg]), Severity.Info);
    }

    /// <summary>
    /// After requesting the re-render this awaits a 1 ms delay. The upload code calls it many times
    /// in a row to show progress text.
    /// </summary>
    public async Task DisplayInfoMessage(string msg)
    {
        if (string.IsNullOrWhiteSpace(msg))
        {
            this.ClearMessage();
            return;
        }

        MessageType = DisplayMessageTypeEnum.Info;
        MessageText = this.Localizer[msg];
        await this.InvokeAsync(StateHasChanged);
        await Task.Delay(1);
    }

    public void DisplaySuccess(string msg)
    {
        if (string.IsNullOrWhiteSpace(msg))
        {
            this.ClearMessage();
            return;
        }

        this.Snackbar.Add(new MarkupString(this.Localizer[msg]), Severity.Success);
    }

    public async Task DisplaySuccessMessage(string msg)
    {
        if (string.IsNullOrWhiteSpace(msg))
        {
            this.ClearMessage();
            return;
        }

        MessageType = DisplayMessageTypeEnum.Success;
        MessageText = this.Localizer[msg];
        await this.InvokeAsync(StateHasChanged).ConfigureAwait(false);
    }

    public void DisplayWarning(string msg)
    {
        if (string.IsNullOrWhiteSpace(msg))
        {
            this.ClearMessage();
            return;
        }

        this.Snackbar.Add(new MarkupString(this.Localizer[msg]), Severity.Warning);
    }

    public async Task DisplayWarningMessage(string msg)
    {
        if (string.IsNullOrWhiteSpace(msg))
        {
            this.ClearMessage();
            return;
        }

        MessageType = DisplayMessageTypeEnum.Warning;
        MessageText = this.Localizer[msg];
        await this.InvokeAsync(StateHasChanged).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns true only for status codes 200 through 299, and false for a null response. Example:
    /// 204 gives true, 500 gives false with no side effect. For 401 it also starts clearing local
    /// storage and, once that clear completes, navigates to /login. The method does not wait for
    /// this and returns false at once.
    /// </summary>
    public bool ProcessResponse(ApiResponse apiResponse)
    {
        if (apiResponse == null)
        {
            return false;
        }

        if (apiResponse.StatusCode == 401)
        {
            this.Storage.ClearAsync().ConfigureAwait(false).GetAwaiter()
                .OnCompleted(() => this.NavigationManager.NavigateTo("/login", false));
        }

        if (apiResponse.StatusCode >= 200 && apiResponse.StatusCode < 300)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Unlike the 401 path in ProcessResponse, this awaits the storage clear before navigating.
    /// </summary>
    protected async Task RedirectToLoginPageAsync()
    {
        await this.Storage.ClearAsync();
        this.NavigationManager.NavigateTo("/login", false);
    }

    /// <summary>
    /// Looks only at the static token, not at Customer.
    /// </summary>
    public static bool HasUserLoggedIn()
    {
        return false == string.IsNullOrWhiteSpace(Token);
    }

    /// <summary>
    /// Finds the property by exact, case-sensitive name in the supplied array and reads it from
    /// instance; the first match wins. An unknown name yields null, which callers cannot tell apart
    /// from a property whose value is null.
    /// </summary>
    public static object GetValue(object instance, string propertyName, PropertyInfo[] props)
    {
        var propInfo = props.Where(x => x.Name == propertyName).FirstOrDefault();
        if (propInfo != null)
        {
            var val = propInfo.GetValue(instance);
            return val;
        }

        return null;
    }

    /// <summary>
    /// Highlights a row when it is among the multi-selected items or equals the single selected
    /// item, using the CSS custom property --m-clr. Any other row gets an empty style. Matching
    /// uses the row type's Equals.
    /// </summary>
    public static string SetRowStyle<T>(MudDataGrid<T> table, T rowData)
    {
        if (table.SelectedItems.Contains(rowData))
        {
            return "background-color: var(--m-clr)";
        }

        if (table.SelectedItem != null)
        {
            if (table.SelectedItem.Equals(rowData))
            {
                return "background-color: var(--m-clr)";
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Same highlighting rule, for MudTable instead of MudDataGrid.
    /// </summary>
    public static string SetRowStyle<T>(MudTable<T> table, T rowData)
    {
        if (table.SelectedItems.Contains(rowData))
        {
            return "background-color: var(--m-clr)";
        }

        if (table.SelectedItem != null)
        {
            if (table.SelectedItem.Equals(rowData))
            {
                return "background-color: var(--m-clr)";
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// RoundtripKind makes a string ending in Z parse as UTC, so it is converted to local time. A
    /// string with no zone parses as Unspecified, and ToLocalTime treats that as UTC too. Blank
    /// input returns null and an unparsable string throws FormatException. The output uses a
    /// 24-hour clock.
    /// </summary>
    protected static string AsLocalTime(string utcDateTime)
    {
        if (string.IsNullOrWhiteSpace(utcDateTime))
        {
            return null;
        }

        var dt = DateTime.Parse(utcDateTime, null, System.Globalization.DateTimeStyles.RoundtripKind);
        return dt.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
    }

    /// <summary>
    /// The value must hold UTC. SpecifyKind relabels it as UTC whatever its kind, so ToLocalTime
    /// always applies the local offset. Null returns null.
    /// </summary>
    protected static string AsLocalTime(DateTime? utcDateTime)
    {
        if (utcDateTime == null)
        {
            return null;
        }

        utcDateTime = DateTime.SpecifyKind((DateTime)utcDateTime, DateTimeKind.Utc);
        var dt = (DateTime)utcDateTime;
        dt = dt.ToLocalTime();
        return dt.ToString("yyyy-MM-dd HH:mm:ss");
    }

    /// <summary>
    /// N2 gives group separators and two decimals in the current culture; for example, 1234.5
    /// becomes "1,234.50" under en-US. Null gives an empty string, not null.
    /// </summary>
    protected static string AmountAsString(decimal? amount)
    {
        if (amount == null)
        {
            return string.Empty;
        }

        return ((decimal)amount).ToString("N2");
    }

    /// <summary>
    /// Fetches the shipping discount profiles for an account and site and converts the response
    /// data to a dictionary of JObject lists. Each profile's name and id become one NameAndValue
    /// pair. A failed response shows the error and returns null, so callers must check for null. A
    /// response without the "shippingDiscountProfiles" key makes the indexer throw
    /// KeyNotFoundException.
    /// </summary>
    protected async Task<List<DordaNix.Library.DataAccess.NameAndValue>> BuildDiscountProfilesAsync(string eBayUserId, string siteId)
    {
        var apiResponse = await ApiHelper.GetShippingDiscountProfiles(eBayUserId, siteId, true);
        if (!this.ProcessResponse(apiResponse))
        {
            this.DisplayError(apiResponse.GetErrorMessages() ?? string.Empty);
            return null;
        }

        var profiles = JTokenToDotNetObject.Convert<Dictionary<string, List<JObject>>>(apiResponse)["shippingDiscountProfiles"];
        var data = new List<DordaNix.Library.DataAccess.NameAndValue>();
        foreach (var item in profiles)
        {
            var profileData = new DordaNix.Library.DataAccess.NameAndValue
            {
                Name = item.Value<string>("discountProfileName"),
                Value = item.Value<string>("discountProfileId"),
            };
            data.Add(profileData);
        }

        return data;
    }

    /// <summary>
    /// Reads preferences from local storage first; a cached copy is used as is, with no API call.
    /// Otherwise they are fetched, defaulted and written back to storage, so later page loads skip
    /// the request. The task list holds at most the one preferences request, so WhenAll either
    /// awaits it or returns at once on a cache hit.
    /// </summary>
    private async Task LoadPreferences()
    {
        List<Task<ApiResponse>> tasks = [];

        Task<ApiResponse> preferencesTask = null;
        var preferencesAsString = await this.Storage.GetItemAsync($"{CachedDataItemKey.UserPreferences}").ConfigureAwait(false);
        if (preferencesAsString != null)
        {
            ConsoleWriteLine("UserPreferences loaded from Local storage");
            UserPreferences = JsonConvert.DeserializeObject<Preferences>(preferencesAsString);
            // A ThumbnailHeight of 0 is treated as unset and becomes 50, on both the cached and
            // the fetched path.
            if (UserPreferences.ThumbnailHeight == 0)
            {
                UserPreferences.ThumbnailHeight = 50;
            }
        }
        else
        {
            ConsoleWriteLine("UserPreferences loaded from database");
            preferencesTask = ApiHelper.GetPreferences();
            tasks.Add(preferencesTask);
        }

        await Task.WhenAll(tasks).ConfigureAwait(false);
        if (preferencesTask != null)
        {
            var apiResponse = await preferencesTask.ConfigureAwait(false);
            // On failure UserPreferences keeps its previous value, which is null on a first load,
            // and nothing is cached.
            if (false == this.ProcessResponse(apiResponse))
            {
                this.DisplayError(apiResponse.GetErrorMessages());
                return;
            }

            UserPreferences = JTokenToDotNetObject.Convert<Preferences>(apiResponse);
            if (UserPreferences.ThumbnailHeight == 0)
            {
                UserPreferences.ThumbnailHeight = 50;
            }

            await this.Storage.SetItemAsync($"{CachedDataItemKey.UserPreferences}", JsonConvert.SerializeObject(UserPreferences)).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Compares the lower-cased address against a fixed list of one entry. It then falls back to a
    /// suffix test, so any address whose lower-cased form ends in "test.com" also counts, including
    /// subdomains of it. A null address throws at ToLowerInvariant.
    /// </summary>
    protected static bool IsSandboxUser(string emailAddress)
    {
        List<string> testUsers = ["support@listingapp.example"];
        var result = testUsers.Contains(emailAddress.ToLowerInvariant());
        if (false == result)
        {
            result = emailAddress.ToLowerInvariant().EndsWith("test.com");
        }

        return result;
    }

    /// <summary>
    /// Passes the enum member's name, not its number, as the event name to the page-side
    /// fireGoogleEvent function.
    /// </summary>
    protected async Task FireGoogleEventAsync(GoogleEvents eventName)
    {
        await this.JsRuntime.InvokeVoidAsync("fireGoogleEvent", $"{eventName}");
    }

    /// <summary>
    /// Writes only when SetEnvironment marked the dev environment. The message goes to the shared
    /// logger at Debug level when one exists, and always to the console with a local timestamp.
    /// </summary>
    protected static void ConsoleWriteLine(string message)
    {
        if (IsDevEnvironment)
        {
            var logger = SharedAppState.Logger;
            logger?.LogDebug(message);

            Console.WriteLine(TimestampMessage(message));
        }
    }

    /// <summary>
    /// The "G" format gives the current culture's short date and long time.
    /// </summary>
    private static string TimestampMessage(string message)
    {
        return $"{DateTime.Now:G} - {message}";
    }

    /// <summary>
    /// Reads the customer afresh from local storage rather than using the static Customer. The
    /// check fails only when all of these hold: no lifetime free grant, no CS login flag, a
    /// MinSubscriptionLevelNeeded that parses as a SubscriptionLevelEnum name or number, and a
    /// current level lower by enum value. It then shows an info toast, navigates to /Subscriptions
    /// and returns false. An empty or unparsable minimum passes.
    /// </summary>
    protected async Task<bool> IsMinSubscriptionLevelSatisfied()
    {
        var custResponse = await Storage.GetItemAsync<CustomerResponse>($"{CachedDataItemKey.Customer}").ConfigureAwait(false);
        var isCSLoggedIn = await Storage.GetItemAsync<bool>($"{CachedDataItemKey.IsCSLoggedIn}").ConfigureAwait(false);
        SubscriptionLevelEnum minSubscriptionLevelNeeded;
        if (false == custResponse.IsGrantedFreeSubsForLife &&
            false == isCSLoggedIn &&
            Enum.TryParse(custResponse.MinSubscriptionLevelNeeded, out minSubscriptionLevelNeeded) &&
            custResponse.CurrentSubscriptionLevel < minSubscriptionLevelNeeded)
        {
            DisplayInfo("Based on your current data, we have determined that you need to upgrade your subscription level. " +
                $"Current level: {custResponse.CurrentSubscriptionLevel}, Needed: {minSubscriptionLevelNeeded}");
            this.NavigationManager.NavigateTo("/Subscriptions", false);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Validates a file selection and hands the accepted files to Upload. Order of checks: an
    /// optional warning when the files exceed what the remaining listings can take, the 250-file
    /// cap, then per-file size and extension checks that stop at the first bad file. After that
    /// come the non-empty check and, when a per-listing count is set, a multiple check and a name
    /// sort. UserPreferences must already be loaded.
    /// </summary>
    protected async Task AssignImages(InputFileChangeEventArgs e, bool isTemplate, long startingListingId, List<ListingResponse> Models)
    {
        List<IBrowserFile> files = [];
        if (UserPreferences.Editor.NbrOfPicturesPerListing > 0)
        {
            // With 3 pictures per listing and 7 listings from the starting one to the end of
            // Models, more than 21 files raise the warning dialog. Cancelling aborts. Confirming
            // continues, and Upload then drops the surplus files.
            var idx = DetermineNumberOfAvailableListingsToUpdate(Models, startingListingId);
            if (e.FileCount > idx * UserPreferences.Editor.NbrOfPicturesPerListing)
            {
                DialogOptions options = new()
                {
                    CloseButton = true,
                    Position = DialogPosition.Center,
                };

                var result = await this.ShowDialogAndGetResult<ExcessivePicturesSelectedWarningDialog>("Warning!", options);
                if (result.Canceled)
                {
                    return;
                }
            }
        }

        await this.DisplayInfoMessage("Validating pictures...").ConfigureAwait(false);
        // This check comes before GetMultipleFiles, which throws when the selection has more files
        // than the count it is given.
        if (e.FileCount > MAX_IMAGE_TO_BE_UPLOADED_AT_ONCE)
        {
            await this.DisplayErrorMessage($"Maximum number that can be processed at once is {MAX_IMAGE_TO_BE_UPLOADED_AT_ONCE}").ConfigureAwait(false);
            return;
        }

        // Extensions are compared after lower-casing, so "IMG.JPG" passes. A name without an
        // extension yields an empty string and is rejected.
        var allowedPictureExtensions = new[] { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tiff" };
        files.Clear();
        foreach (var file in e.GetMultipleFiles(MAX_IMAGE_TO_BE_UPLOADED_AT_ONCE))
        {
            try
            {
                if (file.Size > MAX_IMAGE_SIZE_IN_BYTES)
                {
                    await this.DisplayErrorMessage($"{file.Name} exceeds eBay allowed max picture size of: {MAX_IMAGE_SIZE_IN_MB} MB").ConfigureAwait(false);
                    return;
                }

                var curExtension = Path.GetExtension(file.Name);
                if (false == string.IsNullOrWhiteSpace(curExtension))
                {
                    curExtension = curExtension.ToLowerInvariant();
                }

                if (false == allowedPictureExtensions.Contains(curExtension))
                {
                    await this.DisplayErrorMessage($"Error: Only images of type {string.Join(',', allowedPictureExtensions)} are allowed");
                    return;
                }

                files.Add(file);
            }
            catch (System.Exception ex)
            {
                await this.DisplayErrorMessage($"Error uploading file. File: {file.Name} Error: {ex.Message}").ConfigureAwait(false);
                return;
            }
        }

        if (files.Count == 0)
        {
            await this.DisplayErrorMessage("No picture was selected").ConfigureAwait(false);
            return;
        }

        // Gotta sort the pictures based on file name
        var sortedFiles = new List<IBrowserFile>();
        if (UserPreferences.Editor.NbrOfPicturesPerListing > 0)
        {
            // The count must divide evenly so every listing gets the same number of pictures; for
            // example, 10 files at 3 per listing are rejected and 9 are accepted.
            if (files.Count % UserPreferences.Editor.NbrOfPicturesPerListing != 0)
            {
                await this.DisplayErrorMessage($"Number of pictures selected must be a multiple of {UserPreferences.Editor.NbrOfPicturesPerListing}").ConfigureAwait(false);
                return;
            }

            // Sorts by file name with the default string comparer, so "img10.jpg" comes before
            // "img2.jpg". Two files with the same name make Add throw ArgumentException. That
            // happens outside the try block above, so the exception leaves this method.
            var files2 = new SortedDictionary<string, IBrowserFile>();
            foreach (var item in files)
            {
                files2.Add(item.Name, item);
            }

            var cnt = 1;
            foreach (var fileName in files2.Keys)
            {
                ConsoleWriteLine($"After sorting, Picture Name ({cnt++}): {fileName}");
                sortedFiles.Add(files2[fileName]);
            }
        }
        else
        {
            // Without a per-listing count, the browser's selection order is kept.
            foreach (var item in files)
            {
                sortedFiles.Add(item);
            }
        }

        await this.Upload(sortedFiles, isTemplate, startingListingId, Models).ConfigureAwait(false);
    }

    protected async Task<string> GetPictureStorageSasUrl()
    {
        if (string.IsNullOrWhiteSpace(sasUrl) || sasUrlExpiresAt < DateTime.UtcNow)
        {
            var apiResponse = await ApiHelper.GetSasUrlForPicturesContainer().ConfigureAwait(false);
            if (!this.ProcessResponse(apiResponse))
            {
                await this.DisplayErrorMessage(apiResponse.GetErrorMessages()).ConfigureAwait(false);
                return null;
            }

            sasUrl = apiResponse.Data as string;
            sasUrlExpiresAt = DateTime.UtcNow.AddHours(23); // (sas url expires in 24 hrs)
        }

        return sasUrl;
    }

    /// <summary>
    /// Builds the target listing ids from the starting listing to the end of Models, starting from
    /// the first model when no id matches. It starts all uploads without awaiting them and waits
    /// until they finish. It then groups the results, in order, into one UpdateListingPictures
    /// request per listing and polls those requests until they are done.
    /// </summary>
    private async Task Upload(List<IBrowserFile> sortedFiles, bool isTemplate, long startingListingId, List<ListingResponse> Models)
    {
        List<long> listingIdsToProcess = [];
        var startIdx = 0;
        for (int i = 0; i < Models.Count; i++)
        {
            var c = Models.ElementAt(i);
            if (c.ListingId == startingListingId)
            {
                startIdx = i;
                break;
            }
        }

        for (var i = startIdx; i < Models.Count; i++)
        {
            listingIdsToProcess.Add(Models.ElementAt(i).ListingId);
        }

        if (UserPreferences.Editor.NbrOfPicturesPerListing > 0)
        {
            // Ids are sorted ascending so the name-sorted files pair with listings in id order.
            // The first N files go to the lowest id, the next N to the next id, and so on.
            listingIdsToProcess.Sort();
            var cnt = 0;
            foreach (var item in listingIdsToProcess)
            {
                ConsoleWriteLine($"ListingIds after sorting, {cnt++} -> {item}");
            }
        }

        // With no per-listing count the group size equals the file count, so every file goes to
        // the first listing. Example: 5 listings at 3 per listing with 9 files gives min(15, 9) =
        // 9 uploads across three listings. With 21 files only the first 15 are uploaded.
        var nbrOfPicturesPerListing = UserPreferences.Editor.NbrOfPicturesPerListing > 0 ? UserPreferences.Editor.NbrOfPicturesPerListing : sortedFiles.Count;
        var maxPicturesToUpload = listingIdsToProcess.Count * nbrOfPicturesPerListing;
        if (maxPicturesToUpload > sortedFiles.Count)
        {
            maxPicturesToUpload = sortedFiles.Count;
        }

        List<Task<ApiResponse>> updateListingTasks = [];
        var uploadImageResultTasks = new Task<UploadImageResult>[maxPicturesToUpload];
        var uploadStartTime = DateTime.UtcNow;
        int fIdx = 0;
        foreach (var file in sortedFiles)
        {
            if (fIdx >= maxPicturesToUpload)
            {
                break;
            }

            // Before each upload starts, this pauses 50 ms and updates the progress banner. The
            // upload task itself is stored, not awaited.
            await Task.Delay(50).ConfigureAwait(false);
            await this.DisplayInfoMessage($"Uploading picture {fIdx + 1} / {maxPicturesToUpload}, name: {file.Name}").ConfigureAwait(false);

            // Start the request, but not wait. This lets a bonch
            // of pictures get uploaded concurrently.
            uploadImageResultTasks[fIdx] = this.UploadImage(file);
            fIdx++;
        }

        // Waits until every upload task has completed, so the .Result reads below return without
        // blocking.
        await this.ShowCompletionStatusOfTasks(uploadImageResultTasks).ConfigureAwait(false);
        var uploadEndTime = DateTime.UtcNow;
        // Measured from before the first upload started, so the time includes the 50 ms pauses.
        var totalUploadTimeInSecs = (uploadEndTime - uploadStartTime).TotalSeconds;

        // Assign the pictures to individual listings
        var numUploaded = uploadImageResultTasks.Length;
        var tidx = 0;
        var allUploadedSuccessfully = true;
        var lidx = 0;
        // Consumes results in blocks of nbrOfPicturesPerListing. When a block contains a failed
        // original upload, that listing is not sent and the loop stops there. Only the listings
        // before it are updated.
        while (lidx < listingIdsToProcess.Count && tidx < uploadImageResultTasks.Length)
        {
            await Task.Delay(50).ConfigureAwait(false);
            await this.DisplayInfoMessage($"Saving listing: {lidx + 1} / {listingIdsToProcess.Count}").ConfigureAwait(false);
            UpdateListingPicturesRequest request = new()
            {
                IsTemplate = isTemplate,
                ListingId = listingIdsToProcess[lidx],
            };

            for (var x = 0; x < nbrOfPicturesPerListing; x++)
            {
                var iuResult = uploadImageResultTasks[tidx++].Result;
                if (iuResult.IsImageUploadSuccessful)
                {
                    ConsoleWriteLine($"Assigning picture to listing Id: {listingIdsToProcess[lidx]}, URL: {iuResult.ImageUrl}");
                    // The thumbnail and medium URLs are added even when those resizes failed; the
                    // entry is then null, which keeps the three lists index-aligned.
                    request.UploadedPathsLocal.Add(iuResult.ImageUrl);
                    request.Thumbnails.Add(iuResult.ThumbnailUrl);
                    request.Mediums.Add(iuResult.MediumUrl);
                }
                else
                {
                    allUploadedSuccessfully = false;
                    break;
                }
            }

            if (!allUploadedSuccessfully)
            {
                break;
            }

            // Update requests start without being awaited, like the uploads, and are polled below.
            updateListingTasks.Add(ApiHelper.UpdateListingPictures(request));
            lidx++;
        }

        if (!allUploadedSuccessfully)
        {
            await this.DisplayInfoMessage("Some pictures could not be uploaded. Updating listings whose pictures were successfully uploaded.")
                .ConfigureAwait(false);
        }

        if (updateListingTasks.Count > 0)
        {
            await this.DisplayInfoMessage("Waiting for requests to complete").ConfigureAwait(false);
            var allDone = false;
            lidx = 0;

            // Re-counts the finished requests every 100 ms. cnt counts successes and lidx is
            // reused as the failure count. Both reset on each pass, so the banner always shows the
            // current totals.
            while (false == allDone)
            {
                allDone = true;
                var cnt = 0;
                lidx = 0;
                foreach (var task in updateListingTasks)
                {
                    if (false == task.IsCompleted)
                    {
                        allDone = false;
                    }
                    else
                    {
                        var response = task.Result;
                        if (this.ProcessResponse(response))
                        {
                            cnt++;
                        }
                        else
                        {
                            lidx++;
                            if (task.Exception != null)
                            {
                                ConsoleWriteLine("Error updating listing. Error:" + task.Exception.Flatten().Message);
                            }
                            else
                            {
                                ConsoleWriteLine("Error updating listing. Error:Unknown");
                            }
                        }
                    }
                }

                await this.DisplayInfoMessage($"Number of listings successfully updated: {cnt}, in error: {lidx}").ConfigureAwait(false);
                if (!allDone)
                {
                    await Task.Delay(100).ConfigureAwait(false);
                }
            }

            // Any failed listing ends in an error banner. Otherwise the banner is cleared and a
            // success toast reports the average upload time.
            if (lidx > 0)
            {
                await this.DisplayErrorMessage($"{lidx} listings could not be updated. Please try again after some time.").ConfigureAwait(false);
            }
            else
            {
                await this.DisplayInfoMessage(string.Empty).ConfigureAwait(false);
                // Average seconds per picture over all uploaded files: 20 pictures in 31 seconds
                // gives 1.55. Zero files gives 0.
                var msg = $"All pictures successfully assigned. Average upload speed: {(numUploaded > 0 ? Math.Round(totalUploadTimeInSecs / numUploaded, 2) : 0)} secs / picture";
                this.DisplaySuccess(msg);
            }
        }
    }

    /// <summary>
    /// Polls every 50 ms and updates the banner with the completed count until every task has
    /// completed. Faulted and cancelled tasks count as completed. An empty array shows 0 / 0 once
    /// and returns.
    /// </summary>
    private async Task ShowCompletionStatusOfTasks<T>(Task<T>[] tasks)
    {
        var allDone = false;
        while (false == allDone)
        {
            allDone = true;
            var cnt = 0;
            foreach (var task in tasks)
            {
                if (task.IsCompleted)
                {
                    cnt++;
                    continue;
                }

                allDone = false;
            }

            await this.DisplayInfoMessage($"# of images uploaded {cnt} / {tasks.Length}").ConfigureAwait(false);
            if (false == allDone)
            {
                await Task.Delay(50).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Uploads the file three times: unchanged, then resized to fit 50×50, then resized to fit
    /// 250×250. Only the first upload sets IsImageUploadSuccessful and ErrorMessage. A failed
    /// smaller version just leaves its URL null. Exceptions thrown in these steps are caught into
    /// ErrorMessage.
    /// </summary>
    protected async Task<UploadImageResult> UploadImage(IBrowserFile file)
    {
        var result = new UploadImageResult
        {
            FileName = file.Name,
        };

        try
        {
            var b = false;

            // Actual picture
            (b, string s) = await this.ResizeAndSavePictureInBlobStorage(file).ConfigureAwait(false);
            if (b)
            {
                result.ImageUrl = s;
                result.IsImageUploadSuccessful = true;
            }
            else
            {
                result.ErrorMessage = s;
            }

            // Thumbnail picture
            (b, var s2) = await this.ResizeAndSavePictureInBlobStorage(file, 50).ConfigureAwait(false);
            if (b)
            {
                result.ThumbnailUrl = s2;
            }

            // Medium picture
            (b, var s3) = await this.ResizeAndSavePictureInBlobStorage(file, 250).ConfigureAwait(false);
            if (b)
            {
                result.MediumUrl = s3;
            }
        }
        catch (Exception ex)
        {
            result.ErrorMessage = ex.Message;
        }

        return result;
    }

    /// <summary>
    /// When a per-listing count is set, this counts the models from the one whose ListingId equals
    /// startingListingId to the end. Example: 10 models with the match at index 3 give 7, and no
    /// match gives 0. Without a per-listing count it returns 1.
    /// </summary>
    private static int DetermineNumberOfAvailableListingsToUpdate(IEnumerable<ListingResponse> Models, long startingListingId)
    {
        var idx = 0;
        if (UserPreferences.Editor.NbrOfPicturesPerListing > 0)
        {
            var foundIdx = -1;
            for (var i = 0; i < Models.Count(); i++)
            {
                if (foundIdx != -1 || (Models.ElementAt(i).ListingId == startingListingId))
                {
                    foundIdx = foundIdx == -1 ? i : foundIdx;
                    idx++;
                }
            }
        }
        else
        {
            idx = 1;
        }

        return idx;
    }

    /// <summary>
    /// True maps to the Sandbox runtime and false to Production. The same flag controls whether
    /// ConsoleWriteLine writes anything.
    /// </summary>
    protected static void SetEnvironment(bool isDevEnvironment)
    {
        IsDevEnvironment = isDevEnvironment;
        RunTimeEnvironment = IsDevEnvironment ? RunTimeEnvironmentEnum.Sandbox : RunTimeEnvironmentEnum.Production;
    }

    /// <summary>
    /// Returns (account count, accounts needing re-authorization). An account is flagged when its
    /// site, auth token or refresh token is blank, on top of any flag the server already set.
    /// Example: three accounts, one missing a refresh token and none flagged by the server, gives
    /// (3, 1). On failure the error is shown and (0, 0) is returned.
    /// </summary>
    protected async Task<(int, int)> GetNumberOfeBayAccountsAsync()
    {
        var numAccountsNeedingReAuth = 0;
        var response = new List<DordaNix.Library.DataAccess.Models.eBaySellerAccount>();
        var apiResponse = await ApiHelper.GetListOfeBayAccounts().ConfigureAwait(false);
        if (this.ProcessResponse(apiResponse))
        {
            response = JTokenToDotNetObject.Convert<List<DordaNix.Library.DataAccess.Models.eBaySellerAccount>>(apiResponse);
            foreach (var item in response)
            {
                if (string.IsNullOrWhiteSpace(item.Site) || string.IsNullOrWhiteSpace(item.eBayAuthToken) || string.IsNullOrWhiteSpace(item.RefreshToken))
                {
                    item.NeedsReAuth = true;
                }

                if (item.NeedsReAuth)
                {
                    numAccountsNeedingReAuth++;
                }
            }

            ConsoleWriteLine($"# of available accounts: {response.Count}");
        }
        else
        {
            this.DisplayError(apiResponse.GetErrorMessages());
        }

        return (response.Count, numAccountsNeedingReAuth);
    }

    // Create a resized version of original
    private async Task<(bool, string)> ResizeAndSavePictureInBlobStorage(IBrowserFile file, int height = 0)
    {
        string url = null;
        var isSuccessful = false;
        // The shared cached SAS URL is fetched for each size. Without one, nothing is read and
        // (false, message) is returned.
        var sasUrl = await this.GetPictureStorageSasUrl().ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(sasUrl))
        {
            return (false, "Could not generate Sas Url");
        }

        if (file.Size > MAX_IMAGE_SIZE_IN_BYTES)
        {
            return (isSuccessful, "File too large. Max allowed size is 7 MB");
        }

        try
        {
            var fileName = file.Name;
            var extension = Path.GetExtension(fileName).ToLowerInvariant();
            var nameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            var fileNameInWhichToSave = string.Empty;
            // Names the blob after the source file. For example, "Photo.JPG" is saved as
            // "Photo_50x50.jpg" at height 50 and as "Photo_original.jpg" at height 0.
            if (height > 0)
            {
                fileNameInWhichToSave = $"{nameWithoutExtension}_{height}x{height}{extension}";
            }
            else
            {
                fileNameInWhichToSave = nameWithoutExtension + "_original" + extension;
            }

            IBrowserFile file2;
            if (height > 0)
            {
                // RequestImageFileAsync with equal maximum width and height scales the picture to
                // fit within that square, keeping its aspect ratio and content type.
                file2 = await file.RequestImageFileAsync(file.ContentType, height, height).ConfigureAwait(false);
            }
            else
            {
                file2 = file;
            }

            using (var stream = file2.OpenReadStream(MAX_IMAGE_SIZE_IN_BYTES))
            {
                // The blob goes under the current Customer's id, so Customer must be loaded. Any
                // exception in this block returns (false, exception message).
                url = await BlobStorageService.SavePictureInBlobStorage(Customer.CustomerId, sasUrl, stream, fileNameInWhichToSave).ConfigureAwait(false);
            }

            isSuccessful = true;
        }
        catch (Exception ex)
        {
            url = ex.Message;
        }

        return (isSuccessful, url);
    }

    /// <summary>
    /// Rejects a negative pictures-per-listing count before sending any request. On success the
    /// cached JSON in local storage is replaced with the current static object. Later
    /// LoadPreferences calls therefore read the saved values without a request. The success toast
    /// appears only when asked for; a failure always shows the server's error.
    /// </summary>
    protected async Task SavePreferencesAsync(bool showSuccessMessage = false)
    {
        if (UserPreferences.Editor.NbrOfPicturesPerListing < 0)
        {
            this.DisplayError("Number of pictures per listing must be greater than or equal to zero");
            return;
        }

        var request = CreatePreferencesRequest();
        ConsoleWriteLine("Updating Preferences...");
        var apiResponse = await ApiHelper.UpdatePreferences(request).ConfigureAwait(false);
        if (false == this.ProcessResponse(apiResponse))
        {
            this.DisplayError(apiResponse.GetErrorMessages());
        }
        else
        {
            ConsoleWriteLine("Preferences updated...");

            await this.Storage.RemoveItemAsync($"{CachedDataItemKey.UserPreferences}").ConfigureAwait(false);
            ConsoleWriteLine("Current UserPreferences object is:");
            ConsoleWriteLine(JsonConvert.SerializeObject(UserPreferences));

            await this.Storage.SetItemAsync($"{CachedDataItemKey.UserPreferences}", JsonConvert.SerializeObject(UserPreferences)).ConfigureAwait(false);
            if (showSuccessMessage)
            {
                this.DisplaySuccess("Saved successfully");
            }
        }
    }

    /// <summary>
    /// Copies UserPreferences field by field, including the nested editor, duplication, folder and
    /// database sections. A preference property not listed here is not sent with the update.
    /// UserPreferences and each nested section must be non-null.
    /// </summary>
    private static PreferencesRequest CreatePreferencesRequest()
    {
        var request = new PreferencesRequest
        {
            HideSchedulingOptions = UserPreferences.HideSchedulingOptions,
            HideCommissionInConsignorReport = UserPreferences.HideCommissionInConsignorReport,
            SyncEndListingsWithSameSku = UserPreferences.SyncEndListingsWithSameSku,
            AutoArchiveListingsPolicy = UserPreferences.AutoArchiveListingsPolicy,
            ThumbnailHeight = UserPreferences.ThumbnailHeight,
            HideSalesOptions = UserPreferences.HideSalesOptions,
            SelectedPictureUploadOption = UserPreferences.SelectedPictureUploadOption,
            DoNotUpdatePriceOneBay = UserPreferences.DoNotUpdatePriceOneBay,
            Editor = new EditorCustomization
            {
                MaxCharsForTitle = UserPreferences.Editor.MaxCharsForTitle,
                MaxCharsForSubTitle = UserPreferences.Editor.MaxCharsForSubTitle,
                MaxCharsForSku = UserPreferences.Editor.MaxCharsForSku,
                HideSubTitle = UserPreferences.Editor.HideSubTitle,
                HideSku = UserPreferences.Editor.HideSku,
                HidePictures = UserPreferences.Editor.HidePictures,
                HideConditionDescription = UserPreferences.Editor.HideConditionDescription,
                HideLotSize = UserPreferences.Editor.HideLotSize,
                HideAvgUnitCost = UserPreferences.Editor.HideAvgUnitCost,
                HideTheme = UserPreferences.Editor.HideTheme,
                HideVisitorCounter = UserPreferences.Editor.HideVisitorCounter,
                HideNotes = UserPreferences.Editor.HideNotes,
                HideCustomFields = UserPreferences.Editor.HideCustomFields,
                HideStorageLocationBin = UserPreferences.Editor.HideStorageLocationBin,
                HideDescriptionTemplate = UserPreferences.Editor.HideDescriptionTemplate,
                HideDimensions = UserPreferences.Editor.HideDimensions,
                HideWeight = UserPreferences.Editor.HideWeight,
                HideUniqueIDs = UserPreferences.Editor.HideUniqueIDs,
                HideConsignor = UserPreferences.Editor.HideConsignor,
                HideSecondCategory = UserPreferences.Editor.HideSecondCategory,
                HideBestOffer = UserPreferences.Editor.HideBestOffer,
                HideVariations = UserPreferences.Editor.HideVariations,
                HideCompatibilities = UserPreferences.Editor.HideCompatibilities,
                HideVatPercent = UserPreferences.Editor.HideVatPercent,
                DisableSimpleEditor = UserPreferences.Editor.DisableSimpleEditor,
                NbrOfPicturesPerListing = UserPreferences.Editor.NbrOfPicturesPerListing,
                ShowListingEditorInTabs = UserPreferences.Editor.ShowListingEditorInTabs,
            },
            Duplication = new DuplicatePreferences
            {
                DoNotCopyPictures = UserPreferences.Duplication.DoNotCopyPictures,
                DoNotCopyTitle = UserPreferences.Duplication.DoNotCopyTitle,
                DoNotCopyConditionDescription = UserPreferences.Duplication.DoNotCopyConditionDescription,
                DoNotCopyDescription = UserPreferences.Duplication.DoNotCopyDescription,
                DoNotCopySku = UserPreferences.Duplication.DoNotCopySku,
                AppendRandomString = UserPreferences.Duplication.AppendRandomString,
            },
            FolderBehavior = new DordaNix.Library.DataAccess.Models.FolderBehavior
            {
                AllowFolderSeparation = UserPreferences.FolderBehavior.AllowFolderSeparation,
                EnforceOneItemOneFolderPolicy = UserPreferences.FolderBehavior.EnforceOneItemOneFolderPolicy,
                ShowListingsFolder = UserPreferences.FolderBehavior.ShowListingsFolder,
                ShowListingTemplatesFolder = UserPreferences.FolderBehavior.ShowListingTemplatesFolder,
                ShowSalesFolder = UserPreferences.FolderBehavior.ShowSalesFolder,
            },
            Database = new DordaNix.Library.DataAccess.Models.DatabaseBackup
            {
                BackupFrequencyInDays = UserPreferences.Database.BackupFrequencyInDays,
                BackupDirectory = UserPreferences.Database.BackupDirectory,
            },
        };

        return request;
    }

    /// <summary>
    /// On desktop this navigates within the app. On web it calls window.open with "_blank" through
    /// JS interop, which opens a new tab or window.
    /// </summary>
    protected async Task BlazorOpen(string url)
    {
        if (SharedAppState.IsDesktop)
        {
            this.NavigationManager.NavigateTo(url, false);
        }
        else
        {
            await this.JsRuntime.InvokeVoidAsync("open", url, "_blank")
                        .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Each shorter overload passes null for what it omits to the three-argument form.
    /// </summary>
    protected Task<DialogResult> ShowDialogAndGetResult<T>()
        where T : ComponentBase
    {
        return this.ShowDialogAndGetResult<T>(null, null, null);
    }

    protected Task<DialogResult> ShowDialogAndGetResult<T>(string title)
        where T : ComponentBase
    {
        return this.ShowDialogAndGetResult<T>(title, null, null);
    }

    protected Task<DialogResult> ShowDialogAndGetResult<T>(string title, DialogParameters parameters)
        where T : ComponentBase
    {
        return this.ShowDialogAndGetResult<T>(title, parameters, null);
    }

    protected Task<DialogResult> ShowDialogAndGetResult<T>(string title, DialogOptions options)
        where T : ComponentBase
    {
        return this.ShowDialogAndGetResult<T>(title, null, options);
    }

    /// <summary>
    /// Calls the DialogService.Show overload that matches the non-null arguments; without a title,
    /// parameters and options are not passed at all. Show runs through InvokeAsync so it executes
    /// on the renderer's context. The method then awaits the dialog's Result, which completes when
    /// the dialog closes or is cancelled.
    /// </summary>
    protected async Task<DialogResult> ShowDialogAndGetResult<T>(string title, DialogParameters parameters, DialogOptions options)
        where T : ComponentBase
    {
        IDialogReference dialog = null;
        if (false == string.IsNullOrWhiteSpace(title))
        {
            if (parameters != null)
            {
                if (options != null)
                {
                    await this.InvokeAsync(() =>
                    {
                        dialog = this.DialogService.Show<T>(title, parameters, options);
                    });
                }
                else
                {
                    await this.InvokeAsync(() =>
                    {
                        dialog = this.DialogService.Show<T>(title, parameters);
                    });
                }
            }
            else if (options != null)
            {
                await this.InvokeAsync(() =>
                {
                    dialog = this.DialogService.Show<T>(title, options);
                });
            }
            else
            {
                await this.InvokeAsync(() =>
                {
                    dialog = this.DialogService.Show<T>(title);
                });
            }
        }
        else
        {
            await this.InvokeAsync(() =>
            {
                dialog = this.DialogService.Show<T>();
            });
        }

        return await dialog.Result;
    }

    /// <summary>
    /// The result is MudBlazor's: true for the yes button, false for no, and null when the box is
    /// cancelled or dismissed.
    /// </summary>
    protected async Task<bool?> ShowDialogMessageBox(MessageBoxOptions options)
    {
        bool? result = null;
        await this.InvokeAsync(async () => result = await this.DialogService.ShowMessageBox(options));
        return result;
    }

    protected async Task<bool?> ShowDialogMessageBox(string title, string message, string yesText = "OK", string noText = null, string cancelText = null, DialogOptions options = null)
    {
        bool? result = null;
        await this.InvokeAsync(async () => result = await this.DialogService.ShowMessageBox(title, message, yesText, noText, cancelText, options));
        return result;
    }

    /// <summary>
    /// ReloadServerData runs through InvokeAsync, so callers on other threads can use this, for
    /// example after ConfigureAwait(false).
    /// </summary>
    protected async Task ReloadTable<T>(MudTable<T> table)
    {
        await this.InvokeAsync(() => table.ReloadServerData());
    }

    protected async Task ReloadTable<T>(MudDataGrid<T> table)
    {
        await this.InvokeAsync(() => table.ReloadServerData());
    }

    /// <summary>
    /// Closes with the given result, or with MudBlazor's default result when none is passed, and
    /// runs the close on the renderer's context.
    /// </summary>
    protected async Task CloseMudDialog(MudDialogInstance dialog, DialogResult result = null)
    {
        await this.InvokeAsync(
            () =>
        {
            if (result != null)
            {
                dialog.Close(result);
            }
            else
            {
                dialog.Close();
            }
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns 0 both when there are no active listings and when the request fails; only the
    /// failure case also shows an error toast.
    /// </summary>
    protected async Task<long> GetTotalNumberOfActiveListingsAsync()
    {
        long nbrOfActiveListings = 0;
        var apiResponse = await ApiHelper.GetTotalNumberOfActiveListings().ConfigureAwait(false);
        if (this.ProcessResponse(apiResponse))
        {
            nbrOfActiveListings = JTokenToDotNetObject.Convert<long>(apiResponse);
            ConsoleWriteLine($"# of active listings: {nbrOfActiveListings}");
        }
        else
        {
            this.DisplayError(apiResponse.GetErrorMessages());
        }

        return nbrOfActiveListings;
    }

    /// <summary>
    /// Counts the accounts by collecting each UserId, and returns 0 after an error toast on
    /// failure. Unlike GetNumberOfeBayAccountsAsync, it does no re-authorization check.
    /// </summary>
    protected async Task<int> GetTotalNumberOfeBayAccountsAsync()
    {
        var AvailableAccounts = new List<string>();
        var apiResponse = await ApiHelper.GetListOfeBayAccounts().ConfigureAwait(false);
        if (this.ProcessResponse(apiResponse))
        {
            var response = JTokenToDotNetObject.Convert<List<DordaNix.Library.DataAccess.Models.eBaySellerAccount>>(apiResponse);
            foreach (var item in response)
            {
                AvailableAccounts.Add(item.UserId);
            }

            ConsoleWriteLine($"# of available accounts: {AvailableAccounts.Count}");
        }
        else
        {
            this.DisplayError(apiResponse.GetErrorMessages());
        }

        return AvailableAccounts.Count;
    }

    /// <summary>
    /// Returns the number of sites in the response, or 0 after an error toast on failure.
    /// </summary>
    protected async Task<int> GetNumberOfeBaySitesAsync()
    {
        var apiResponse = await ApiHelper.GetListOfSites().ConfigureAwait(false);
        if (!this.ProcessResponse(apiResponse))
        {
            this.DisplayError(apiResponse.GetErrorMessages());
            return 0;
        }

        var siteResponse = JTokenToDotNetObject.Convert<eBaySiteResponse>(apiResponse);
        return siteResponse.Sites.Count;
    }

    /// <summary>
    /// Opens the generic ShowDialog host with the component type under the "TComponent" parameter,
    /// plus any extra parameters. It uses the dialogOptions built in the constructor. Returns the
    /// dialog's result once the dialog closes, or null when no dialog reference was produced.
    /// </summary>
    protected async Task<DialogResult> ShowComponentAsDialog(Type componentType, string dialogTitle, Dictionary<string, object> parameters = null)
    {
        DialogParameters dialogParameters = new() { { "TComponent", componentType } };
        if (parameters != null)
        {
            foreach (var item in parameters)
            {
                dialogParameters.Add(item.Key, item.Value);
            }
        }

        IDialogReference dialog = null;
        await this.InvokeAsync(async () => dialog = await this.DialogService.ShowAsync<ShowDialog>(
            dialogTitle,
            dialogParameters,
            this.dialogOptions).ConfigureAwait(false));

        if (dialog != null)
        {
            return await dialog.Result.ConfigureAwait(false);
        }

        return null;
    }
}
