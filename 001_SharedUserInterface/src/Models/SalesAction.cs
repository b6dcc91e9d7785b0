/*
 * Holds the action names used on sales pages as compile-time string constants, so callers compare
 * against these rather than repeating literals.
 */
namespace SharedUserInterface.Models
{
	public class SalesAction
	{
		public const string ORDER_DETAILS = "Order Details";
		public const string MARK_PAID = "Mark Paid";
		public const string MARK_SHIPPED = "Mark Shipped";
		public const string ENTER_TRACKING_INFO = "Enter Tracking Info";
		public const string LEAVE_FEEDBACK = "Leave Feedback";
		/// <summary>
		/// The constant name and its text differ: GENERATE_INVOICES holds "Print Invoices".
		/// </summary>
		public const string GENERATE_INVOICES = "Print Invoices";
		public const string PICK_TICKET = "Pick Ticket";
		public const string REFRESH = "Refresh";

		public const string SEARCH = "Search";
		/// <summary>
		/// Unlike its neighbours this value is an identifier with no spaces, not a readable label.
		/// </summary>
		public const string SearchBySingleField = "SearchBySingleField"; //so packing page can have different logic for this option.
		public const string EXPORT_TO_EXCEL = "Export to Excel";
		public const string ADD_TO_FOLDER = "Add to Folder";
		public const string REMOVE_FROM_FOLDER = "Remove from Folder";

		public const string ARCHIVE = "Archive";
		public const string UNARCHIVE = "Unarchive";
	}
}
