/*
 * String constants naming listing actions, kept in one static class so every caller uses identical
 * text.
 */
namespace SharedUserInterface.Models
{
    public static class ListingAction
    {
        /// <summary>
        /// Const strings are copied into calling code at compile time, so changing a value needs
        /// those callers rebuilt.
        /// </summary>
        public const string NEW = "New";
        public const string DUPLICATE = "Duplicate";
        public const string CREATE_TEMPLATE = "Create Template";
        public const string CREATE_LISTING = "Create Listing";
        public const string EDIT = "Edit";
        public const string BULKEDIT = "Bulk Edit";
        public const string UNDO = "Undo Changes";
        public const string DELETE = "Delete";
        public const string VERIFY = "Verify";
        public const string SUBMIT = "Submit";
        public const string REFRESH = "Refresh";
        public const string END = "End";
        /// <summary>
        /// The value is one unspaced word, unlike the spaced phrases most neighbours hold.
        /// </summary>
        public const string VIEW_ON_EBAY = "ViewOneBay";
        public const string CREATE_FROM_CSV = "Create From CSV";
        public const string UPDATE_FROM_CSV = "Update From CSV";
        public const string EXPORT_TO_CSV = "Export to CSV";
        public const string SHOW_BEST_OFFERS = "Show Best Offers";
        public const string GENERATE_BARCODES = "Generate BarCodes";
        public const string SEARCH = "Search";
        /// <summary>
        /// Name and value are the same text here, whereas most entries pair an upper-case name with
        /// spaced words.
        /// </summary>
        public const string SearchBySingleField = "SearchBySingleField";
        public const string ADD_TO_FOLDER = "Add to Folder";
        public const string REMOVE_FROM_FOLDER = "Remove from Folder";
        public const string PREVIEW = "Preview";
        public const string TWEET = "Tweet";
        public const string MANAGE_PICTURES = "Pictures";
        public const string SELECT_SORT = "Select Sort";
        public const string SELECT_LAYOUT = "Select Layout";
        public const string SEND_TO_SHOPIFY = "Send to Shopify";
        public const string RESPOND = "Respond to Questions";
        public const string SELECT_ACCOUNT_AND_SITE = "Select account/site";
        public const string SHOW_KEYBOARD_SHORTCUTS = "Show keyboard shortcuts";
        /// <summary>
        /// These two differ from the general folder pair above, so they never compare equal to
        /// ADD_TO_FOLDER or REMOVE_FROM_FOLDER.
        /// </summary>
        public const string ADD_TO_WTL_FOLDER = "Add to Waiting to Upload folder";
        public const string REMOVE_FROM_WTL_FOLDER = "Remove from Waiting to Upload folder";
        /// <summary>
        /// The name is Pascal case, yet its value still uses spaced words.
        /// </summary>
        public const string RecoverItemSpecifics = "Recover Item Specifics";
    }
}
