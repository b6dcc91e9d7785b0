/*
 * Concrete SQL Server data manager that passes its connection string to the base class.
 */
using System.Data.Common;
using System.Data.SqlClient;

namespace DordaNix.Library.DataAccess.SqlServerDb
{
    public class SQLServerDbManager : BaseSQLServerDbManager
    {
        public SQLServerDbManager(string connectionString) : base(connectionString)
        {
        }
    }
}
