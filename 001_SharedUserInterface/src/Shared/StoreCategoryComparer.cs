/*
 * Orders store categories by Name with culture-sensitive string comparison, placing null entries
 * before any category. The store category selector sorts its leaf list with it.
 */
using DordaNix.Library.Api.Responses;
using DordaNix.Library.DataAccess.Models;

namespace SharedUserInterface.Shared
{
    public class StoreCategoryComparer : IComparer<StoreCategory>
    {
        public int Compare(StoreCategory? x, StoreCategory? y)
        {
            if (x == null && y == null)
            {
                return 0;
            }
            if (x == null)
            {
                return -1;
            }
            if (y == null)
            {
                return 1;
            }

            return x.Name.CompareTo(y.Name);
        }
    }
}
