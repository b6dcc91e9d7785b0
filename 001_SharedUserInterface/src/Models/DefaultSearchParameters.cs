/*
 * Holds the preselected search field and operator; both stay null until assigned.
 */
namespace SharedUserInterface.Models
{
	public class DefaultSearchParameters
	{
		public string? SelectedSearchField { get; set; }
		public string? SelectedOperator { get; set; }
		public DefaultSearchParameters()
		{
		}
	}
}
