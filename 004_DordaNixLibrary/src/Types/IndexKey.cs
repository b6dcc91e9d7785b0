/*
 * Names one field of an index together with its sort direction, which defaults to ascending.
 */
namespace DordaNix.Library.Types
{
	public class IndexKey
	{
		public string Fieldname { get; init; }
		public bool IsAscending { get; set; } = true;

		public IndexKey(string fieldname, bool isAscending = true)
		{
			Fieldname = fieldname;
			IsAscending = isAscending;
		}
	}
}
