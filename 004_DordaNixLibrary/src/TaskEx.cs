/*
 * Thin overloads over UtilsType.TaskWhenAll for plain and result-bearing task lists: those without
 * a timeout pass 0, the others pass the caller's milliseconds.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DordaNix.Library
{
    public static class TaskEx
    {
        #region Task

        public static Task<List<Task>> WhenAll(List<Task> tasks)
        {
            return UtilsType.TaskWhenAll(tasks, 0);
        }

        public static Task<List<Task>> WhenAll(List<Task> tasks, int timeOutInMills)
        {
            return UtilsType.TaskWhenAll(tasks, timeOutInMills);
        }
        #endregion Task

        #region Task with Result

        /// <summary>
        /// The generic overloads keep each Task&lt;T&gt; in the returned list, so callers can read
        /// each task's Result.
        /// </summary>
        public static Task<List<Task<T>>> WhenAll<T>(List<Task<T>> tasks)
        {
            return UtilsType.TaskWhenAll(tasks, 0);
        }

        public static Task<List<Task<T>>> WhenAll<T>(List<Task<T>> tasks, int timeOutInMills)
        {
            return UtilsType.TaskWhenAll(tasks, timeOutInMills);
        }
        #endregion Task with Result
    }
}
