/*
 * Holds login credentials for a test account and whether it targets production.
 */
namespace SharedUserInterface.Models
{
	public class TestUser
	{
		public string? EmailAddress { get; set; }
		public string? Password { get; set; }
		public bool IsProduction { get; set; }
	}
}
