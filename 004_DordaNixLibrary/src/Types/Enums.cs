/*
 * Declares the library's shared sets of named constants for eBay calls, storage tables and
 * collections, subscription tiers, folders, queued message kinds, settings, filters and edit
 * modes. The file has no state and no methods. Every enum here is public except RestApiCallName.
 * All but SubscriptionLevelEnum number their members implicitly, from 0 in declaration order. For
 * those enums, inserting or reordering members changes the integer value of every later member,
 * while appending at the end keeps existing values.
 */
namespace DordaNix.Library.Types
{
    /// <summary>
    /// Three members, numbered 0 to 2. Their lowercase leading letters are part of the names, so
    /// ToString and Enum.Parse must match that exact spelling.
    /// </summary>
    public enum eBayAPIProductMetadataCallName
    {
        getCompatibilitySearchDataVersion, getCompatibilitySearchNames, getCompatibilitySearchValuesBulk
    }

    /// <summary>
    /// Member names mix leading capitals and leading lowercase letters, and C# names are
    /// case-sensitive. Any text produced by ToString therefore reproduces each spelling exactly,
    /// for example "getSellerProfiles" next to "GetStore".
    /// </summary>
    public enum eBayAPICallName
    {
        GetCharities,
        GeteBayOfficialTime,
        GeteBayDetails,
        GetCategories,
        GetCategoryFeatures,
        GetCategorySpecifics,
        GetSellerList,
        GetItem,
        GetBestOffers,
        GetDescriptionTemplates,
        GetOrders,
        GetSessionID,
        FetchToken,
        GetUserPreferences,
        GetUser,
        GetCategoryMappings,
        FindProducts,
        getProductSearchNames,
        AddItem,
        AddFixedPriceItem,
        ReviseItem,
        ReviseFixedPriceItem,
        RelistItem,
        RelistFixedPriceItem,
        VerifyAddItem,
        VerifyAddFixedPriceItem,
        VerifyRelistItem,
        GetAccount,
        RespondToBestOffer,
        GetStore,
        GetMyeBaySelling,
        getSellerProfiles,
        removeProfile,
        addSellerProfile,
        setSellerProfile,
        getProductDetails,
        GetCategory2CS,
        GetSuggestedCategories,
        ReviseCheckoutStatus,
        CompleteSale,
        LeaveFeedback,
        GetFeedback,
        AddOrder,
        GetSellerEvents,
        EndItem,
        SendInvoice,
        GetAllBidders,
        GetMyMessages,
        AddDispute,
        GetDispute,
        GetUserDisputes,
        GetApiAccessRules,
        GetShippingDiscountProfiles,
        AddToItemDescription,
        createUploadJob,
        startUploadJob,
        startDownloadJob,
        getJobStatus,
        uploadFile,
        abortJob,
        getJobs,
        downloadFile,
        GetPromotionalSaleDetails,
        SetPromotionalSale,
        SetPromotionalSaleListings,
        findCompatibilitiesBySpecification,
        GetPrivilege,
        UploadSiteHostedPictures,
        GetMemberMessages,
        AddMemberMessageRTQ,
        SetNotificationPreferences,
    };

    /// <summary>
    /// Because this enum is internal, it cannot appear in the signature of a public member of a
    /// public type in this assembly. It is also not visible to other assemblies.
    /// </summary>
    internal enum RestApiCallName
    {
        GetAllPaymentPolicies, GetAllFulfillmentPolicies, GetAllReturnPolicies, CreatePaymentPolicy, UpdatePaymentPolicy,
        DeletePaymentPolicy, DeleteFulfillmentPolicy, GetAllRateTables, CreateFulfillmentPolicy, UpdateFulfillmentPolicy,
        CreateReturnPolicy, UpdateReturnPolicy, DeleteReturnPolicy, OptInToBusinessPolicies, GetItemConditionPolicies,
    }

    /// <summary>
    /// This list is long and grouped loosely by prefix, with Amzn, Shopify and Etsy members partly
    /// clustered. Values are positional, so eBayReturnPolicyProfiles, which appears after Queue,
    /// takes its number from that position and not from its neighbours by name.
    /// </summary>
    public enum TableNamesEnum
    {
        AutoListRule, CharityProfiles, CISNamesAndValues, CSVMap, CSVMappedColumns, eBayCategories, eBayCategoryFeatures,
        eBayCategoryMappings, eBayCategorySpecificsNames, eBayCategorySpecificsValues, eBayCharities, eBayCompatibilitySearchDataVersion,
        eBayCompatibilitySearchNames, eBayCompatibilitySearchValues, eBayDescTemplateGroups, eBayDescTemplates, eBayDetails, eBayReturnPolicies,
        eBaySellerAccounts, eBayShippingService, eBaySiteProperties, Listing, ListingBestOffers, ListingBRD, ListingCompatibilities, ListingItemSpecifics,
        ListingsInJob, ListingVariations, ListingVariationPictures, Messages, PerformanceData, Pictures, ProductPictures, Products, Queue, eBayReturnPolicyProfiles,
        ShippingServiceOptions, eBayShippingProfiles, Settings, Transactions, Users, AccountEntries, Orders, Addresses, ClientComputerSessions, StoreCategories,
        eBayPaymentProfiles, eBayShippingPolicyInfoService, eBayListingDurations, Views, ViewColumns, ListingAutomationRules, ListingRules, Suppliers, Purchases,
        PurchaseTransactions, eBayMessages, eBayOffers, StorageLocations, Consignors, ConsignorPolicies, CustomFields, Disputes, DisputeMessages,
        DisputeSummary, Inventory, Folders, FolderCounts, ProductsDescription, DashboardCounts, AdTemplates, PropertyNameAndValueGroups, PropertyNamesAndValues,
        AdTemplateTags, TwitterAccounts, ListingsTweeted, FacebookAccounts, ListingsPosted, FolderContents, InvoiceTemplates, InvoiceTemplateTags, ConsignorPolicyRates,
        eBayShippingDiscountProfiles, Jobs, ListingTemplates, ListingTemplateCompatibilities, ListingTemplateItemSpecifics, ListingTemplateVariationPictures,
        ListingTemplateVariations, Promotions, PromotedListings, ListingShippingCostOverride, ListingTemplateShippingCostOverride, ListingTemplatesWithAutoListRule,
        AmznCategories, AmznInventory, AmznListing, AmznOrder, AmznOrderItem, AmznProducts, AmznSellerAccounts, AmznSellerMarketplaces,
        AmznReportRequests, AmznReportsSchedule, ListingsWithAutoListRule, WLProducts, CustomFieldGroups, ShopifyProduct, ShopifyProductOption,
        ShopifyProductVariant, ShopifyProductImage, ShopifyMetafield, EtsyUser, EtsyShop, EtsyListing, EtsyCategories, EtsyProducts, EtsyOfferings,
        EtsyPropertyValues, EtsyShopSections, EtsyListingImages, EtsyShippingTemplates, EtsyPaymentTemplates, ShopifyInventoryLocations, ShopifyInventoryLevels,
        ListingsEndedLog, CompatibilitySets, BannedIPAddresses, ClientMetrics, ClientSettings, Customer, CustomerEmails, PaymentsReceived, PaypalSubscriptionData,
        StripeSubscriptionData
    }

    /// <summary>
    /// The default value of this enum is Sandbox (0), not Unknown (2). A field that is never
    /// assigned therefore reads as Sandbox.
    /// </summary>
    public enum RunTimeEnvironmentEnum
    {
        Sandbox, Production, Unknown
    }

    /// <summary>
    /// This is the only enum here with explicit values, and the values rise with declaration order.
    /// Comparisons follow that order, so Bronze (10) &lt; Gold (50) is true. The numbers have gaps,
    /// so casting 7 yields a value with no name: Enum.IsDefined returns false for it and ToString
    /// gives "7". The default value is FreePack (0).
    /// </summary>
    public enum SubscriptionLevelEnum
    {
        FreePack = 0, NoLogo = 1, Beginner = 5,
        Bronze = 10,
        Silver = 25,
        Gold = 50,
        Platinum = 75,
        Diamond = 100,
        Enterprise125 = 125, Enterprise150 = 150, Enterprise200 = 200, Enterprise250 = 250, Enterprise300 = 300, Enterprise400 = 400,
        Enterprise500 = 500, Enterprise1000 = 1000, Enterprise1500 = 1500, Enterprise2000 = 2000
    }

    /// <summary>
    /// The members are numbered Products = 0 through ShopifyProducts = 5, and the trailing comma
    /// after the last member is legal.
    /// </summary>
    public enum FolderTypeEnum
    {
        Products,
        ListingTemplates,
        Listings,
        Sales,
        AmznSales,
        ShopifyProducts,
    }

    /// <summary>
    /// All is 0 and is also the default value. Archived is 9.
    /// </summary>
    public enum FolderGroupEnum
    {
        All,
        WorkInProgress,
        WaitingToUpload,
        MissingPictures,
        SubmissionErrors,
        OnItsWayToeBay,
        Scheduled,
        Active,
        Ended,
        Archived
    }

    /// <summary>
    /// Unknown is the last member (3), so the default value is Add (0). An unset field reads as
    /// Add, not Unknown.
    /// </summary>
    public enum SubmissionModeEnum
    {
        Add, Revise, Relist, Unknown
    }

    /// <summary>
    /// Members are listed in case-insensitive alphabetical order. Adding a new member in its
    /// alphabetical place therefore shifts the integer value of every member after it.
    /// </summary>
    public enum MessageTypeEnum
    {
        BulkChangeListing, ComputeFolderCountsForCustomer, CreateListingsFromCsv, DeleteActivityLogs, DeleteCustomerData, DeleteListing, DeleteListings, DetermineListingsToRefresh,
        DuplicateListing, DuplicateListings, EndListing, EndListings, ForceEndListing, GeneratePickListReport, GenerateSalesReport, ImportBestOffersForItem, ImportBestOffersForUser, 
        ImportListing, ImportListingsForUser, ImportMemberMessagesForItem, ImportOrdersForUser, LeaveAutomaticFeedback, ProcessAutoListRule, RefreshAccountForUser, 
        RefreshActivePastEndTimeListings, RefreshBusinessPoliciesForCustomer, RefreshCategoriesForSite, RefreshCategoryFeaturesForSite, RefreshCategoryMappingsForSite, RefreshCharities, 
        RefreshCompatibilitiesForSite, RefresheBayDetails, RefresheBayDetailsForSite, RefreshFeedbackLeftByUser, RefreshFeedbackReceivedByUser, RefreshItemConditionPolicies, 
        RefreshItemSpecifics, RefreshListing, RefreshListingsForCustomer, RefreshOrder, RefreshOrdersForUser, RefreshStoreForCustomer, RefreshThemesAndDesignsForSite, 
        RefreshUserPreferencesForCustomer, RefreshUserSpecifiedListings, RespondToMemberMessageForItem, ScheduleListingOnWL, SendBulkEmails, SendToShopify, SubmitListing, 
        TestFunction, TestLocalization, UndoChangesToListing, UpdateListingsFromCsv, VerifyListing, VerifyListings
    }

    /// <summary>
    /// Members are alphabetical up to WLReturnPolicy. FirstPropertyValue, WLPaymentPolicy,
    /// BackgroundTask, MemorySnapshot and WLItemConditionPolicy come after that run, which leaves
    /// the values of all earlier members unchanged.
    /// </summary>
    public enum MongoCollectionNames 
    {
        AccountEntry,
        ActivityLog,
        AutoListRule,
        AutoRelistRule,
        CancellationFeedback,
        CISNameAndValue,
        ClientSetting,
        CodingError,
        CompatibilitySet,
        Consignor,
        ConsignorPolicy,
        CSVMap,
        Customer,
        CustomField,
        CustomFieldGroup,
        DataDeletionRequest,
        DescriptionTemplate,
        eBayCategory,
        eBayCategoryFeature,
        eBayCategoryMapping,
        eBayCompatibilitySearchDataVersion,
        eBayCompatibilitySearchName,
        eBayCompatibilitySearchValue,
        eBayDescTemplate,
        eBayDescTemplateGroup,
        eBayDetail,
        eBayItemSpecificName,
        eBayListingDuration,
        eBayPaymentProfile,
        eBayReturnPolicy,
        eBayReturnPolicyProfile,
        eBaySellerAccount,
        eBayShippingDiscountProfile,
        eBayShippingPolicyInfoService,
        eBayShippingProfile,
        eBayShippingService,
        eBaySiteProperty,
        FacebookAccount,
        Folder,
        FolderContent,
        FolderCount,
        InboxMessage,
        IpnMessage,
        Listing,
        ListingCompatibility,
        ListingEndedLog,
        MemberMessage,
        Message,
        PaymentReceived,
        PaypalSubscription,
        Preferences,
        PromotedListing,
        Promotion,
        QuantitySoldForListing,
        QueueMessage,
        SalesReport,
        Setting,
        ShopifyProduct,
        ShopifyStore,
        StorageLocation,
        StoreCategory,
        StripeEvents,
        StripeSubscription,
        SystemDescriptionTemplateTag,
        SystemInvoiceTemplate,
        SystemInvoiceTemplateTag,
        SystemView,
        Transaction,
        TwitterAccount,
        User,
        UserDescriptionTemplateTag,
        UserInvoiceTemplate,
        UserInvoiceTemplateTag,
        UserView,
        WLCategory,
        WLFulfillmentPolicy,
        WLRateTable,
        WLReturnPolicy,
        FirstPropertyValue,
        WLPaymentPolicy,
        BackgroundTask,
        MemorySnapshot,
        WLItemConditionPolicy,
    }

    /// <summary>
    /// There are thirteen members, numbered 0 to 12, and the enum has no Flags attribute. Combining
    /// members with | gives another member rather than a set: Folders (3) | CustomFields (4) = 7,
    /// which is Automation.
    /// </summary>
    public enum Feature
    {
        ShowPotentialDuplicates, ListingTemplates, BulkEditing, Folders, CustomFields, WLScheduling, DescriptionTemplates,
        Automation, CSVImport, CSVExport, SalesPromotion, Consignor, TwitterIntegration
    }

    /// <summary>
    /// None is 0 and is the default value, so an unset permission reads as None. The values run 0
    /// to 16 with no Flags attribute, so the members do not combine as bits.
    /// </summary>
    public enum Permission
    {
        None, ManageSales, ManageSalePromotions, ViewSalesReport, ViewConsignorReport, ManagePreferences, ManageAutoListRules, ManageAutoRelistRules,
        ManageDescriptionTemplates, ManageBusinessProfiles, ManageeBayAccounts, ManageeBaySites, CreateListings, SubmitListings, EndListings, DeleteListings,
        ManageInvoiceTemplates
    }

    /// <summary>
    /// The enum holds only names. Members that read like switches (HideSKU) and members that read
    /// like sizes or counts (PictureHeight, MaxCharsForTitle) share one type, and nothing here ties
    /// a member to a value type.
    /// </summary>
    public enum SystemPreferencesEnum
    {
        EnableCharityListings, HideSubTitle, HideAdTemplate, HideDimensions, HideWeight, HideUniqueIDs, HideConsignor, HideAmznProductDetails, HideSecondCategory,
        HideBestOffer, HideVariations, HideCommissionInConsignorReport, SyncEndListingsWithSameSKU, ShowListingEditorInTabs,
        HideSchedulingOptions, HideVATPercent, AllowFolderSeparation, EnforceOneItemOneFolderPolicy, AutoArchiveListingsPolicy, HideSalesOptions,
        EnableListingAutomationRules, EnableFeedbackAutomationRules, DoNotCopyPicturesOnDuplicate, DoNotCopyTitleOnDuplicate,
        DoNotCopyDescriptionOnDuplicate, DoNotCopySKUOnDuplicate, DoNotCopyConditionDescriptionOnDuplicate, AppendRandomStringOnDuplicate,
        PictureHeight, PictureWidth, MaxCharsForSKU, MaxCharsForTitle, MaxCharsForSubTitle, HideSKU, HidePictures, HideConditionDescription,
        HideLotSize, HideAvgUnitCost, HideTheme, HideVisitorCounter, HideNotes, HideStorageLocationBin, HideCustomFields, PictureUploadOption, DeleteItemIfSuccessfullySubmitted,
        DoNotUpdatePriceOneBay, SelectedTheme, SelectedColorScheme, SelectedFontSize, MinimumNbrOfListingsForBatchSubmission
    }

    /// <summary>
    /// Each member sits on its own line, except for one line that holds three. Values are still
    /// positional, so WLGDAT, WLGDRT and WLGDTT take three consecutive numbers.
    /// </summary>
    public enum SettingNameEnum
    {
        AutomaticFeedback,
        AutomaticFeedback_AfterReceivingPositiveFeedback,
        AutomaticFeedbackComments,
        CLOUDINARY_ACCOUNT,
        ListingsViewSortColumns,
        ListingTemplatesViewSortColumns,
        MaxAppVersion,
        SelectedSites,
        WLGDAT, WLGDRT, WLGDTT,
        TransactionsViewSortColumns,
        GOOGLE_DRIVE_ACCOUNT,
        ShopifyProductsViewSortColumns,
        LastBackupOn,
        ListingFolderCountsLastUpdatedOn,
        ListingTemplateFolderCountsLastUpdatedOn,
        SalesFolderCountsLastUpdatedOn,
        ShouldDeleteFolderCounts,
        ListingTemplateLastSearchModel,
        ListingLastSearchModel,
        DeletedAllSystemCreatedQueueMessages,
        SalesLastSearchModel,
        ListingLastSingleSearchModel,
        ListingTemplateLastSingleSearchModel,
        SalesLastSingleSearchModel,
        ExpandedFolders,
        LastInvocationTimeOfBackupMongoDatabase,
        LastVersionCheckCompletedOnUtc,
        OfficeHours
    }

    /// <summary>
    /// InitialImportFromeBay is 0 and is therefore the default value.
    /// </summary>
    public enum ListingCreationMode
    {
        InitialImportFromeBay, ImportedFromeBay, CreatedOrEditedInWL, CreatedUsingCSV
    }

    /// <summary>
    /// Queued (0) is the default value. The three terminal states follow InProgress (1):
    /// CompletedSuccessfully, CompletedWithErrors and Failed.
    /// </summary>
    public enum ProcessingStatusEnum
    {
        Queued, InProgress, CompletedSuccessfully, CompletedWithErrors, Failed
    }

    public enum TimeRangeTypeEnum
    {
        StartTime, EndTime, ModifiedTime
    }

    /// <summary>
    /// There are seventeen members, numbered 0 to 16. They fall into grid views, export kinds,
    /// export name mappers, and finally Rule, Item and SavedSearch.
    /// </summary>
    public enum ViewTypeEnum
    {
        ProductView, ListingTemplateView, ListingView, TransactionView, AmznTransactionView, ShopifyProductsView, 
        ExportProducts, ExportListingTemplates, ExportListings, ExportSales, 
        ExportProductsNameMapper, ExportListingTemplatesNameMapper, ExportListingsNameMapper, ExportSalesNameMapper,
        Rule, Item, SavedSearch
    }

    /// <summary>
    /// Between, IsNull and IsNotNull sit between the ordering and text tests. IN and NOTIN are all
    /// capitals, and ToString keeps that spelling.
    /// </summary>
    public enum OperationEnum
    {
        EqualTo, NotEqualTo, LessThan, LessThanEqualTo, GreaterThan,
        GreaterThanEqualTo, Contains, DoesNotContain, StartingWith, NotStartingWith, EndingWith, NotEndingWith, Between, IsNull,
        IsNotNull, AnyWordAnyOrder, AllWordsAnyOrder, IN, NOTIN
    }

    /// <summary>
    /// ToString yields the underscore form, for example "EBAY_MOTORS_US". EBAY_US (0) is the
    /// default value.
    /// </summary>
    public enum MarketplaceIdEnum
    {
        EBAY_US, EBAY_AT, EBAY_AU, EBAY_BE, EBAY_CA, EBAY_CH, EBAY_DE, EBAY_ES, EBAY_FR, EBAY_GB, EBAY_HK, EBAY_IE, EBAY_IN, EBAY_IT, EBAY_MY,
        EBAY_NL, EBAY_PH, EBAY_PL, EBAY_SG, EBAY_TH, EBAY_TW, EBAY_VN, EBAY_MOTORS_US, EBAY_RU
    }

    /// <summary>
    /// The default value is UseeBayPictureServices (0).
    /// </summary>
    public enum PictureUploadOptionsEnum
    {
        UseeBayPictureServices, UseGoogleDrive, UseCloudinary, UseWLPictureServices
    }

    public enum TextFieldChangeOption
    {
        Append, Prepand, Replace, SearchStartingWith, SearchEndingWith, SearchContaining
    }
        
    /// <summary>
    /// The default value is OnlyWhatMatches (0).
    /// </summary>
    public enum ReplacementModeEnum { OnlyWhatMatches, EntireValue }

    public enum QueryTypeEnum { Children, Details }

    public enum ProductIdTypeEnum { EAN, ISBN, UPC, MPN }

    public enum IntervalEnum { Seconds, Minutes, Hours, Days }

    /// <summary>
    /// The default value is PlusMinusBySpecifiedAmount (0).
    /// </summary>
    public enum PriceChangeModeEnum { PlusMinusBySpecifiedAmount, PlusMinusBySpecifiedPercentage, SetToSpecifiedValue }

    public enum QuantityChangeModeEnum { PlusMinusSpecifiedValue, SetToSpecifiedValue }

    /// <summary>
    /// FixedAmount (0) is the default value. The other four members each add expenses, a
    /// percentage, or both.
    /// </summary>
    public enum PolicyTypeEnum
    {
        FixedAmount, FixedAmountPlusExpenses, FixedPercentage, FixedPercentagePlusExpenses, FixedPercentageOfTotalSaleValePlusExpenses
    }

    /// <summary>
    /// There are eight members, numbered 0 (ImportListings) to 7 (RefreshAccount).
    /// </summary>
    public enum RequestCodeType
    {
        ImportListings, RefreshListings, ImportOrders, RefreshUserPreferences, RefreshStore, RefreshSellerProfiles, ImportBestOffers, RefreshAccount
    }
}
