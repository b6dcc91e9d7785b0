/*
 * Holds the header texts that spreadsheet or CSV columns may carry, as string constants, so code
 * can name a column without retyping its text. Most fields come in groups that spell one header
 * several ways: with and without spaces, in different case, or with other words. Each spelling
 * therefore needs its own constant, and a lookup that accepts a field must test every member of
 * its group. Because these are const, each value is compiled into every assembly that reads it, so
 * a changed value reaches that assembly only after it is rebuilt.
 */
namespace DordaNix.Library.Types;

public static class CSVFileViewModelColumnNames
{
	/// <summary>
	/// A one-character tilde string, set apart from the column names around it.
	/// </summary>
	public const string TILDE = "~";

	public const string COL_NM_TITLE = "Title";

	/// <summary>
	/// Three spellings of the subtitle header. SubTitle and SubtitleText differ in the case of the
	/// t as well as in the suffix, so a case-sensitive comparison treats them as different text.
	/// </summary>
	public const string COL_NM_SUB_TITLE = "Sub Title";
	public const string COL_NM_SUBTITLE = "SubTitle";
	public const string COL_NM_SUBTITLETEXT = "SubtitleText";

	/// <summary>
	/// The template ID and the template title each have a spaced and a joined form, so both forms
	/// must be checked to find either column.
	/// </summary>
	public const string COL_NM_DESCRIPTION_TEMPLATE_ID = "Description Template ID";
	public const string COL_NM_DESCRIPTIONTEMPLATEID = "DescriptionTemplateID";
	public const string COL_NM_DESCRIPTION_TEMPLATE_TITLE = "Description Template Title";
	public const string COL_NM_DESCRIPTIONTEMPLATETITLE = "DescriptionTemplateTitle";

	public const string COL_NM_DESCRIPTION = "Description";

	public const string COL_NM_DESCRIPTION_FILE_NAME = "Description File Name";
	public const string COL_NM_DESCRIPTIONFILENAME = "DescriptionFileName";

	public const string COL_NM_CONDITION_DESCRIPTION = "Condition Description";
	public const string COL_NM_CONDITIONDESCRIPTION = "ConditionDescription";

	public const string COL_NM_NOTES = "Notes";

	/// <summary>
	/// From here on most fields follow one pattern: a spaced, readable header and a joined
	/// PascalCase header, for example Lot Size and LotSize.
	/// </summary>
	public const string COL_NM_LOT_SIZE = "Lot Size";
	public const string COL_NM_LOTSIZE = "LotSize";

	public const string COL_NM_AVERAGE_UNIT_COST = "Average Unit Cost";
	public const string COL_NM_AVERAGEUNITCOST = "AverageUnitCost";

	public const string COL_NM_MEASUREMENT_SYSTEM = "Measurement System";
	public const string COL_NM_MEASUREMENTSYSTEM = "MeasurementSystem";

	/// <summary>
	/// Here the joined form is declared before the spaced one, the reverse of the neighbouring
	/// pairs; the order of declaration does not affect any value.
	/// </summary>
	public const string COL_NM_MEASUREMENTUNIT = "MeasurementUnit";
	public const string COL_NM_MEASUREMENT_UNIT = "Measurement Unit";

	public const string COL_NM_PACKAGE_LENGTH = "Package Length";
	public const string COL_NM_PACKAGELENGTH = "PackageLength";

	public const string COL_NM_PACKAGE_WIDTH = "Package Width";
	public const string COL_NM_PACKAGEWIDTH = "PackageWidth";

	public const string COL_NM_PACKAGE_HEIGHT = "Package Height";
	public const string COL_NM_PACKAGEHEIGHT = "PackageHeight";

	public const string COL_NM_PACKAGE_DEPTH = "Package Depth";
	public const string COL_NM_PACKAGEDEPTH = "PackageDepth";

	/// <summary>
	/// Weight is split into a major part and a minor part, each a separate column with spaced and
	/// joined spellings.
	/// </summary>
	public const string COL_NM_WEIGHT_MAJOR = "Weight Major";
	public const string COL_NM_WEIGHTMAJOR = "WeightMajor";

	public const string COL_NM_WEIGHT_MINOR = "Weight Minor";
	public const string COL_NM_WEIGHTMINOR = "WeightMinor";

	/// <summary>
	/// Product identifier headers have one spelling each. ISBN_13 uses an underscore, so a header
	/// written ISBN 13 would match none of these.
	/// </summary>
	public const string COL_NM_UPC = "UPC";
	public const string COL_NM_ISBN = "ISBN";
	public const string COL_NM_ISBN_13 = "ISBN_13";
	public const string COL_NM_EAN = "EAN";
	public const string COL_NM_ASIN = "ASIN";

	public const string COL_NM_MFG = "Mfg";

	public const string COL_NM_BRAND = "Brand";
	/// <summary>
	/// C:Brand and C:MPN put C and a colon before the plain Brand and MPN names, so a whole-string
	/// header test needs both the plain and the prefixed constant.
	/// </summary>
	public const string COL_NM_C_COLON_BRAND = "C:Brand";

	public const string COL_NM_MPN = "MPN";
	public const string COL_NM_C_COLON_MPN = "C:MPN";

	/// <summary>
	/// UseeBayCatalog has no spaced counterpart, unlike most fields in this class.
	/// </summary>
	public const string COL_NM_USE_EBAY_CATALOG = "UseeBayCatalog";

	public const string COL_NM_TRACK_INVENTORY = "Track Inventory";
	public const string COL_NM_TRACKINVENTORY = "TrackInventory";

	public const string COL_NM_QTY_IN_STOCK = "Qty In Stock";
	public const string COL_NM_QTYINSTOCK = "QtyInStock";

	public const string COL_NM_STORAGE_LOCATION_BIN = "Storage Location Bin";
	public const string COL_NM_STORAGELOCATIONBIN = "StorageLocationBin";

	/// <summary>
	/// Folder IDs and Folder Paths have only the spaced spelling, while Folder Names and Folder
	/// Name each also have a joined form; the singular and the plural are separate headers.
	/// </summary>
	public const string COL_NM_FOLDER_IDS = "Folder IDs";

	public const string COL_NM_FOLDER_NAMES = "Folder Names";
	public const string COL_NM_FOLDERNAMES = "FolderNames";

	public const string COL_NM_FOLDER_PATHS = "Folder Paths";

	public const string COL_NM_FOLDER_NAME = "Folder Name";
	public const string COL_NM_FOLDERNAME = "FolderName";

	/// <summary>
	/// Picture and Picture with a trailing space differ only by that space. Trimming a header
	/// before comparing would make them equal, so only exact matching keeps them apart.
	/// </summary>
	public const string COL_NM_PICTURE = "Picture";
	public const string COL_NM_PICTURE_BLANK = "Picture ";
	public const string COL_NM_PICTURE_LOC = "Picture Loc";

	/// <summary>
	/// PicURL and Picture URL differ in wording, not just in spacing.
	/// </summary>
	public const string COL_NM_PIC_URL = "PicURL";
	public const string COL_NM_PICTURE_URL = "Picture URL";

	public const string COL_NM_PICTURE_NAME = "Picture Name";
	/// <summary>
	/// The dot is part of the literal text, so this is one header name, not a member path.
	/// </summary>
	public const string COL_NM_ITEM_DOT_EXPORTEDIMAGES = "Item.ExportedImages";

	public const string COL_NM_AVAILABLE_QUANTITY = "Available Quantity";
	public const string COL_NM_AVAILABLEQUANTITY = "AvailableQuantity";

	/// <summary>
	/// Quantity stands alone, apart from the Available Quantity pair above; matching one will not
	/// match the other.
	/// </summary>
	public const string COL_NM_QUANTITY = "Quantity";

	public const string COL_NM_CONSIGNOR_ID = "Consignor ID";
	public const string COL_NM_CONSIGNORID = "ConsignorID";

	public const string COL_NM_CONSIGNOR_NAME = "Consignor Name";
	public const string COL_NM_CONSIGNORNAME = "ConsignorName";

	public const string COL_NM_CONSIGNOR_POLICY_NAME = "Consignor Policy Name";
	public const string COL_NM_CONSIGNORPOLICYNAME = "ConsignorPolicyName";

	public const string COL_NM_LISTING_TYPE = "Listing Type";
	public const string COL_NM_LISTINGTYPE = "ListingType";

	public const string COL_NM_FORMAT = "Format";

	public const string COL_NM_DURATION = "Duration";

	/// <summary>
	/// The primary category has an ID pair plus three more headers, Category, Category 1 and
	/// PrimaryCategoryName, each a separate constant.
	/// </summary>
	public const string COL_NM_PRIMARY_CATEGORY_ID = "Primary Category ID";
	public const string COL_NM_PRIMARYCATEGORYID = "PrimaryCategoryID";

	public const string COL_NM_CATEGORY = "Category";

	public const string COL_NM_CATEGORY_1 = "Category 1";

	public const string COL_NM_PRIMARYCATEGORYNAME = "PrimaryCategoryName";

	public const string COL_NM_SECONDARY_CATEGORY_ID = "Secondary Category ID";
	public const string COL_NM_SECONDARYCATEGORYID = "SecondaryCategoryID";

	/// <summary>
	/// Category2 has no space, while Category 1 above has one, so the first and second category
	/// headers are not spelled in parallel and each value must be matched exactly as declared.
	/// </summary>
	public const string COL_NM_CATEGORY2 = "Category2";

	public const string COL_NM_CATEGORY_2 = "Category 2";

	public const string COL_NM_SECONDARYCATEGORYNAME = "SecondaryCategoryName";

	/// <summary>
	/// The store category constants repeat this pattern for a first and a second store category.
	/// The second set adds a 2 in several places: ID2, StoreCategory2, Store Category 2 and
	/// StoreCategory2Name.
	/// </summary>
	public const string COL_NM_STORE_CATEGORY_ID = "Store Category ID";
	public const string COL_NM_STORECATEGORYID = "StoreCategoryID";

	public const string COL_NM_STORECATEGORY = "StoreCategory";

	public const string COL_NM_STORE_CATEGORY = "Store Category";

	public const string COL_NM_STORECATEGORY1NAME = "StoreCategory1Name";

	public const string COL_NM_STORE_CATEGORY_ID2 = "Store Category ID2";
	public const string COL_NM_STORECATEGORYID2 = "StoreCategoryID2";

	public const string COL_NM_STORECATEGORY2 = "StoreCategory2";

	public const string COL_NM_STORE_CATEGORY_2 = "Store Category 2";

	public const string COL_NM_STORECATEGORY2NAME = "StoreCategory2Name";

	public const string COL_NM_CURRENCY = "Currency";

	public const string COL_NM_PRICE = "Price";

	/// <summary>
	/// StartPrice and Starting Price differ in wording, not only in spacing.
	/// </summary>
	public const string COL_NM_STARTPRICE = "StartPrice";
	public const string COL_NM_STARTING_PRICE = "Starting Price";


	public const string COL_NM_HISTORIC_MAX_PRICE = "Historic Maximum Price";

	/// <summary>
	/// BIN Price, Buy It Now Price and BuyItNowPrice are three separate constants, and BIN is
	/// written in capitals.
	/// </summary>
	public const string COL_NM_BINPRICE = "BIN Price";

	public const string COL_NM_BUY_IT_NOW_PRICE = "Buy It Now Price";
	public const string COL_NM_BUYITNOWPRICE = "BuyItNowPrice";

	public const string COL_NM_RESERVEPRICE = "ReservePrice";
	public const string COL_NM_RESERVE_PRICE = "Reserve Price";

	public const string COL_NM_STORAGE_LOCATION_ID = "Storage Location ID";
	public const string COL_NM_STORAGELOCATIONID = "StorageLocationID";

	public const string COL_NM_ITEM_SPECIFICS = "Item Specifics";
	public const string COL_NM_ITEMSPECIFICS = "ItemSpecifics";

	public const string COL_NM_SELLERTAGS = "SellerTags";

	public const string COL_NM_COMPATIBILITIES = "Compatibilities";
	public const string COL_NM_FITMENTS = "Fitments";
	public const string COL_NM_KTYPES = "KTypes";

	/// <summary>
	/// These three end in a colon and are not full column names on their own, like the C: form used
	/// in C:Brand and C:MPN.
	/// </summary>
	public const string COL_NM_IS_COLON = "IS:";
	public const string COL_NM_CF_COLON = "CF:";
	public const string COL_NM_CP_COLON = "CP:";

	public const string COL_NM_EBAY_USER_ID = "eBay User ID";
	public const string COL_NM_EBAYUSERID = "eBayUserID";

	public const string COL_NM_SITE_ID = "Site ID";
	public const string COL_NM_SITEID = "SiteID";

	public const string COL_NM_SITE = "Site";

	public const string COL_NM_PAYMENT_PROFILE_NAME = "Payment Profile Name";
	public const string COL_NM_PAYMENTPROFILENAME = "PaymentProfileName";
	/// <summary>
	/// Each policy has a profile-name pair and an upper-case ITEM_..._POLICYID header, here for
	/// payment and below for shipping and return; the return policy also has a
	/// ReturnPolicy-prefixed pair.
	/// </summary>
	public const string COL_NM_ITEM_PAYMENT_POLICYID = "ITEM_PAYMENT_POLICYID";

	public const string COL_NM_SHIPPING_PROFILE_NAME = "Shipping Profile Name";
	public const string COL_NM_SHIPPINGPROFILENAME = "ShippingProfileName";
	public const string COL_NM_ITEM_SHIPPING_POLICYID = "ITEM_SHIPPING_POLICYID";

	public const string COL_NM_RETURN_PROFILE_NAME = "Return Profile Name";
	public const string COL_NM_RETURNPROFILENAME = "ReturnProfileName";

	public const string COL_NM_RETURNPOLICY_PROFILE_NAME = "ReturnPolicy Profile Name";
	public const string COL_NM_RETURNPOLICYPROFILENAME = "ReturnPolicyProfileName";
	public const string COL_NM_ITEM_RETURN_POLICYID = "ITEM_RETURN_POLICYID";

	/// <summary>
	/// Best offer enabled is spelled four ways: two word orders, each with and without spaces.
	/// </summary>
	public const string COL_NM_ENABLE_BEST_OFFER = "Enable Best Offer";
	public const string COL_NM_ENABLEBESTOFFER = "EnableBestOffer";
	public const string COL_NM_BESTOFFERENABLED = "BestOfferEnabled";
	public const string COL_NM_BEST_OFFER_ENABLED = "Best Offer Enabled";

	/// <summary>
	/// Auto-accept has Amount and Price variants plus a ListingDetails/ form, and the slash is part
	/// of the literal text.
	/// </summary>
	public const string COL_NM_BEST_OFFER_AUTO_ACCEPT_AMOUNT = "Best Offer Auto Accept Amount";
	public const string COL_NM_BESTOFFERAUTOACCEPTAMOUNT = "BestOfferAutoAcceptAmount";
	public const string COL_NM_BEST_OFFER_AUTO_ACCEPT_PRICE = "Best Offer Auto Accept Price";
	public const string COL_NM_BESTOFFERAUTOACCEPTPRICE = "BestOfferAutoAcceptPrice";
	public const string COL_NM_LISTINGDETAILS_SLASH_BESTOFFERAUTOACCEPTPRICE = "ListingDetails/BestOfferAutoAcceptPrice";

	public const string COL_NM_BEST_OFFER_AUTO_DECLINE_AMOUNT = "Best Offer Auto Decline Amount";
	public const string COL_NM_BESTOFFERAUTODECLINEAMOUNT = "BestOfferAutoDeclineAmount";

	/// <summary>
	/// The minimum best offer price follows the same scheme: a joined form, a spaced form and a
	/// ListingDetails/ path form.
	/// </summary>
	public const string COL_NM_MINIMUMBESTOFFERPRICE = "MinimumBestOfferPrice";
	public const string COL_NM_MINIMUM_BEST_OFFER_PRICE = "Minimum Best Offer Price";
	public const string COL_NM_LISTINGDETAILS_SLASH_MINIMUMBESTOFFERPRICE = "ListingDetails/MinimumBestOfferPrice";

	public const string COL_NM_CONDITION = "Condition";
	public const string COL_NM_CONDITION_DISPLAY_NAME = "Condition Display Name";
	public const string COL_NM_CONDITIONDISPLAYNAME = "ConditionDisplayName";

	public const string COL_NM_SAVE_ONLY = "Save Only";

	public const string COL_NM_SCHEDULE_TIME = "ScheduleTime";

	/// <summary>
	/// eBay ID, eBayID and eBayItemID are three separate spellings. The lower-case e is part of the
	/// text, so a case-sensitive match against EBayID would fail.
	/// </summary>
	public const string COL_NM_EBAY_ID = "eBay ID";
	public const string COL_NM_EBAYID = "eBayID";
	public const string COL_NM_EBAYITEMID = "eBayItemID";

	public const string COL_NM_BASE_PRICE = "Base Price";
	public const string COL_NM_BASEPRICE = "BasePrice";

	public const string COL_NM_EXCHANGE_RATE = "Exchange Rate";
	public const string COL_NM_EXCHANGERATE = "ExchangeRate";

	public const string COL_NM_USE_TAX_TABLE = "Use Tax Table";
	public const string COL_NM_USETAXTABLE = "UseTaxTable";

	public const string COL_NM_DO_NOT_USE_TAX_TABLE = "Do Not Use Tax Table";
	public const string COL_NM_DONOTUSETAXTABLE = "DoNotUseTaxTable";

	/// <summary>
	/// Private listing and private auction are two wordings with two spacings each, giving four
	/// constants.
	/// </summary>
	public const string COL_NM_PRIVATE_LISTING = "Private Listing";
	public const string COL_NM_PRIVATELISTING = "PrivateListing";
	public const string COL_NM_PRIVATEAUCTION = "PrivateAuction";
	public const string COL_NM_PRIVATE_AUCTION = "Private Auction";

	public const string COL_NM_VISITOR_COUNTER = "Visitor Counter";
	public const string COL_NM_VISITORCOUNTER = "VisitorCounter";
	/// <summary>
	/// Counter is a third, shorter header beside the Visitor Counter pair.
	/// </summary>
	public const string COL_NM_COUNTER = "Counter";

	/// <summary>
	/// Height, Length and Width have no Package prefix, so they are distinct from the package
	/// dimension pairs declared earlier.
	/// </summary>
	public const string COL_NM_HEIGHT = "Height";
	public const string COL_NM_LENGTH = "Length";
	public const string COL_NM_WIDTH = "Width";

	/// <summary>
	/// These headers end in a two-letter region suffix and have only the joined spelling.
	/// </summary>
	public const string COL_NM_INTL_SITE_VISIBILITY_NA = "InternationalSiteVisibilityNA";
	public const string COL_NM_INTL_SITE_VISIBILITY_UK = "InternationalSiteVisibilityUK";
	public const string COL_NM_INTL_SITE_VISIBILITY_AU = "InternationalSiteVisibilityAU";

	public const string COL_NM_SHIPPINGPACKAGE = "ShippingPackage";
	public const string COL_NM_SHIPPING_PACKAGE = "Shipping Package";

	/// <summary>
	/// This header contains a question mark and lower-case words, so an exact comparison must
	/// include the punctuation; ShippingIrregular is a separate constant.
	/// </summary>
	public const string COL_NM_IS_IRREGULAR_PACKAGE = "Is irregular package?";
	public const string COL_NM_SHIPPING_IRREGULAR = "ShippingIrregular";

	public const string COL_NM_CITY_NAME = "City name";

	public const string COL_NM_COUNTRY = "Country";
	/// <summary>
	/// Location - Country and Location - City/State contain a spaced dash and a slash, both part of
	/// the literal.
	/// </summary>
	public const string COL_NM_LOCATION_DASH_COUNTRY = "Location - Country";
	public const string COL_NM_LOCATION = "Location";
	public const string COL_NM_LOCATION_CITY_SLASH_STATE = "Location - City/State";

	public const string COL_NM_COUNTY = "County";

	public const string COL_NM_BUYERS_NAME = "Buyer's name";

	public const string COL_NM_PHONE = "Phone";

	public const string COL_NM_POSTAL_CODE = "Postal Code";
	public const string COL_NM_POSTALCODE = "PostalCode";

	public const string COL_NM_SHIPFROMZIPCODE = "ShipFromZipCode";

	public const string COL_NM_STATE_OR_PROVINCE = "State or Province";

	/// <summary>
	/// The street has a plain Street header plus numbered Street 1 and Street 2.
	/// </summary>
	public const string COL_NM_STREET = "Street";
	public const string COL_NM_STREET1 = "Street 1";
	public const string COL_NM_STREET2 = "Street 2";

	public const string COL_NM_AUTOLIST = "AutoList";
	public const string COL_NM_AUTO_LIST = "Auto List";

	public const string COL_NM_RELIST_RULE_NAME = "Relist Rule Name";
	public const string COL_NM_RELISTRULENAME = "RelistRuleName";

	public const string COL_NM_GALLERY_TYPE = "Gallery Type";
	public const string COL_NM_GALLERYTYPE = "GalleryType";

	/// <summary>
	/// The Amazon fields number their five bullets, platinum lines and keywords with no space
	/// before the digit.
	/// </summary>
	public const string COL_NM_AMZN_TITLE = "Amazon Title";

	public const string COL_NM_AMZN_BULLET1 = "Amazon Bullet1";
	public const string COL_NM_AMZN_BULLET2 = "Amazon Bullet2";
	public const string COL_NM_AMZN_BULLET3 = "Amazon Bullet3";
	public const string COL_NM_AMZN_BULLET4 = "Amazon Bullet4";
	public const string COL_NM_AMZN_BULLET5 = "Amazon Bullet5";

	public const string COL_NM_AMZN_PLATINUM1 = "Amazon Platinum1";
	public const string COL_NM_AMZN_PLATINUM2 = "Amazon Platinum2";
	public const string COL_NM_AMZN_PLATINUM3 = "Amazon Platinum3";
	public const string COL_NM_AMZN_PLATINUM4 = "Amazon Platinum4";
	public const string COL_NM_AMZN_PLATINUM5 = "Amazon Platinum5";

	public const string COL_NM_AMZN_KEYWORD1 = "Amazon Keyword1";
	public const string COL_NM_AMZN_KEYWORD2 = "Amazon Keyword2";
	public const string COL_NM_AMZN_KEYWORD3 = "Amazon Keyword3";
	public const string COL_NM_AMZN_KEYWORD4 = "Amazon Keyword4";
	public const string COL_NM_AMZN_KEYWORD5 = "Amazon Keyword5";

	public const string COL_NM_AMZN_GENERIC_KEYWORDS = "Amazon Generic Keywords";

	public const string COL_NM_TAGS = "Tags";

	public const string COL_NM_VENDOR = "Vendor";

	public const string COL_NM_AMZN_DESCRIPTION = "Amazon Description";

	public const string COL_NM_THEME_NAME = "ThemeName";

	public const string COL_NM_DESIGN_NAME = "DesignName";

	/// <summary>
	/// VAT percentage appears four ways: the word Percent or a percent sign, each with and without
	/// a space.
	/// </summary>
	public const string COL_NM_VATPERCENT = "VATPercent";
	public const string COL_NM_VAT_PERCENT = "VAT Percent";

	public const string COL_NM_VATPERCENTSYMBOL = "VAT%";
	public const string COL_NM_VAT_PERCENT_SYMBOL = "VAT %";

	public const string COL_NM_EBAY_PLUS = "eBayPlus";

	/// <summary>
	/// The sales tax headers contain a percent sign and mixed case, exactly as written.
	/// </summary>
	public const string COL_NM_SALES_TAX_PERCENT = "Sales Tax %";
	public const string COL_NM_SALES_TAX_STATE = "Sales Tax State";
	public const string COL_NM_IS_SHIPPING_INCLUDED_IN_TAX = "Is shipping included in Tax";

	/// <summary>
	/// The first of these headers includes the text (CC=Cp1252) in parentheses, and a header must
	/// contain it character for character to match.
	/// </summary>
	public const string COL_NM_TL_ACTION = "Action(CC=Cp1252)";
	public const string COL_NM_TL_ITEMID = "ItemID";
	public const string COL_NM_TL_ITEM_ID = "Item ID";
	public const string COL_NM_TL_LISTINGDESIGNER_COLON_LAYOUTID = "ListingDesigner:LayoutID";
	public const string COL_NM_TL_LISTINGDESIGNER_COLON_THEMEID = "ListingDesigner:ThemeID";

	/// <summary>
	/// One long spaced and capitalised header, with no joined form.
	/// </summary>
	public const string COL_NM_FORCE_END_LISTING_BEFORE_AUTO_RENEWAL = "Force End Listing Before Auto Renewal";
}
