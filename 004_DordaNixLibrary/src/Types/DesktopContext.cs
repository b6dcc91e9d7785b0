/*
 * Keeps a single shared context of customer id, desktop flag and setup state, built on the first
 * CreateFor call.
 */
namespace DordaNix.Library.Types
{
	public class DesktopContext
	{
		public readonly string CustomerId = string.Empty;
		public readonly bool IsDesktop = true;
		public bool IsInInitialSetup { get; set; }

		private static DesktopContext _instance;
		public static DesktopContext CreateFor(string customerId, bool isDesktop = true)
		{
			// Later calls return the first instance unchanged, even with a different customerId.
			if (_instance == null)
			{
				_instance = new DesktopContext(customerId, isDesktop);
			}
			return _instance;
		}

		private DesktopContext(string customerId, bool isDesktop = true)
		{
			CustomerId = customerId;
			IsDesktop = isDesktop;
			_instance = this;
		}
	}
}
