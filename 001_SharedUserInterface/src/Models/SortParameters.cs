/*
 * Holds a sort column name and direction; SortAscending starts out false.
 */
namespace SharedUserInterface.Models
{
	public class SortParameters
	{
		public string? SortColumn { get; set; }
		public bool SortAscending { get; set; }
		public SortParameters() { }
	}
}
