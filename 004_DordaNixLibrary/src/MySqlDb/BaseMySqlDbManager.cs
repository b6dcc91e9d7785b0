using System.Data;
using System.Data.Common;
using MySql.Data.MySqlClient;

namespace DordaNix.Library.MySqlDb;

public abstract class BaseMySqlDbManager
{
   #region Private Properties

   private static SemaphoreSlim semaphoreSlim = new(1, 1);

   private readonly object _lockMapOfIdentityColumnNameByDataTable = new();
   private readonly int DEFAULT_COMMAND_TIMEOUT_IN_SECS = 60;
   private readonly Dictionary<DataTable, string> mapOfIdentityColumnNameByDataTable = new();

   // With transaction so all the updates can be done properly (and it may handle concurrency a bit better)
   // kept it at 1 if SaveChanges Retrieve Identity method is used since you will not know at this level
   // of the API which rows are newly created each time (before the images table currently has no new rows being added)
   private const int BATCH_SIZE_FOR_UPDATES_NEEDING_IDENTITY_RETRIEVAL = 1;

   // Increasing the batch size will help speed up large inserts
   // Think 25 is ok for net
   private const int BATCH_SIZE_FOR_UPDATES_NOT_NEEDING_IDENTITY_RETRIEVAL = 25;

   #endregion

   protected string _connectionString = string.Empty;

   public BaseMySqlDbManager()
   {
   }

   #region Public Methods / Functions

   /// <summary>
   /// Gets a database connection.
   /// </summary>
   /// <returns>DB Connection</returns>
   public async Task<DbConnection> GetConnectionAsync()
   {
      // The static semaphore lets only one connection open at a time across all managers. It is
      // released as soon as the open completes, so it does not limit how many connections are in
      // use.
      await semaphoreSlim.WaitAsync().ConfigureAwait(false);

      MySqlConnection conn;

      try
      {
         conn = new MySqlConnection(_connectionString);

         if (conn.State != ConnectionState.Open)
         {
            await conn.OpenAsync().ConfigureAwait(false);
         }
      }
      finally
      {
         // Released in finally, so a failed open does not block every later caller.
         semaphoreSlim?.Release();
      }

      return conn;
   }

   /// <summary>
   /// Gets the Database Command Object.
   /// </summary>
   /// <param name="sql">The SQL.</param>
   /// <param name="conn">The conn.</param>
   /// <returns></returns>
   public static DbCommand GetDbCommand(string sql, DbConnection conn)
   {
      // 300 seconds applies to ad hoc queries. SaveChanges builds its own command that uses the
      // 60-second default.
      return new MySqlCommand(sql, (MySqlConnection)conn) { CommandTimeout = 300 };
   }

   /// <summary>
   /// Gets the Database Adapter object
   /// </summary>
   /// <param name="cmd">The command</param>
   /// <returns></returns>
   public static DbDataAdapter GetDbDataAdapter(DbCommand cmd)
   {
      return new MySqlDataAdapter((MySqlCommand)cmd);
   }

   /// <summary>
   /// Gets the command builder.
   /// </summary>
   /// <param name="adapter">The adapter.</param>
   /// <returns></returns>
   public static DbCommandBuilder GetCommandBuilder(DbDataAdapter adapter)
   {
      return new MySqlCommandBuilder((MySqlDataAdapter)adapter);
   }

   /// <summary>
   /// Adds an event handler for the row updated event.
   /// </summary>
   /// <param name="adapter">The adapter.</param>
   /// <param name="OnRowUpdated">The on row updated.</param>
   public static void SetRowUpdatedEventHandler(DbDataAdapter adapter, Action<object, RowUpdatedEventArgs> OnRowUpdated)
   {
      ((MySqlDataAdapter)adapter).RowUpdated += new MySqlRowUpdatedEventHandler(OnRowUpdated.Invoke);
   }

   /// <summary>
   /// Removes the row updated event.
   /// </summary>
   /// <param name="adapter">The adapter.</param>
   /// <param name="OnRowUpdated">The on row updated.</param>
   public static void RemoveRowUpdatedEventHandler(DbDataAdapter adapter, Action<object, RowUpdatedEventArgs> OnRowUpdated)
   {
      ((MySqlDataAdapter)adapter).RowUpdated -= new MySqlRowUpdatedEventHandler(OnRowUpdated.Invoke);
   }

   /// <summary>
   /// Get an array of DB Parameter objects
   /// </summary>
   /// <param name="numParameters">number of parameters</param>
   /// <returns>MySql specific Array of DB Parameters items</returns>
   public static DbParameter[] GetDbParameters(int numParameters)
   {
      DbParameter[] dbParameters;

      MySqlParameter[] parameters = new MySqlParameter[numParameters];

      for (int i = 0; i < numParameters; i++)
      {
         parameters[i] = new MySqlParameter
         {
            ParameterName = "@p" + (i + 1).ToString(),
            IsNullable = true,
            Value = DBNull.Value
         };
      }

      dbParameters = parameters;

      return dbParameters;
   }

   /// <summary>
   /// Gets the value of the last identity column that was in the last insert statement.
   /// </summary>
   /// <returns></returns>
   public async Task<long> GetIdentityValueAsync()
   {
      // @@IDENTITY is per connection. Here it runs on a new connection from GetConnectionAsync, so
      // it does not see inserts made on other connections.
      string sql = "SELECT @@IDENTITY";

      // A null result makes Convert.ToInt64 return 0, while DBNull throws.
      long identityValue = Convert.ToInt64((await ExecuteSelectSQLAsync(sql)).Rows[0][0]);

      return identityValue;

   }

   /// <summary>
   /// Executes the SQL statement.
   /// </summary>
   /// <param name="sql">SQL</param>
   /// <param name="parameters">SQL Parameters</param>
   /// <returns></returns>
   public async Task<DataTable> ExecuteSelectSQLAsync(string sql, DbParameter[] parameters = null)
   {
      DataSet ds = new();

      using (DbConnection dbConnection = await GetConnectionAsync().ConfigureAwait(false))
      {
         using (DbCommand dbCommand = GetDbCommand(sql, dbConnection))
         {
            if (parameters != null && parameters.Length > 0)
            {
               dbCommand.Parameters.AddRange(parameters);
            }

            using (DbDataAdapter dataAdapter = GetDbDataAdapter(dbCommand))
            {
               dataAdapter.Fill(ds);
            }
         }
      }

      // Fill creates a table even when the query returns no rows. In that case dt is an empty
      // table, not null.
      DataTable dt = ds.Tables[0];
      ds.Dispose();

      return dt;
   }

   /// <summary>
   /// Executes the SQL statement.
   /// </summary>
   /// <param name="sql">SQL</param>
   /// <param name="parameters">SQL Parameters</param>
   /// <returns></returns>
   public async Task<int> ExecuteSQLAsync(string sql, DbParameter[] parameters = null)
   {
      int rowsAffected = 0;

      using (DbConnection conn = await GetConnectionAsync())
      {
         using (DbCommand cmd = GetDbCommand(sql, conn))
         {
            if (parameters != null && parameters.Length > 0)
            {
               cmd.Parameters.AddRange(parameters);
            }

            rowsAffected = await cmd.ExecuteNonQueryAsync().ConfigureAwait(false);
         }
      }

      return rowsAffected;
   }

   /// <summary>
   /// Saves the changes to the Database.
   /// </summary>
   /// <param name="dataTable">The Datatable.</param>
   /// <param name="tableName">The table name.</param>
   /// <param name="identityColumnName">Name of the identity column.</param>
   /// <returns></returns>
   public async Task<bool> SaveChangesAsync(DataTable dataTable, string tableName, string identityColumnName = "")
   {
      // An empty or blank name skips key retrieval and allows batches of 25.
      if (string.IsNullOrWhiteSpace(identityColumnName))
      {
         return await SaveChangesNoLockAsync(dataTable, tableName, false);
      }

      bool success = false;

      try
      {
         lock (_lockMapOfIdentityColumnNameByDataTable)
         {
            // Add throws if the same DataTable is already being saved with a key column. In that
            // case the finally block still removes its entry, which takes it away from the save
            // that is still running.
            mapOfIdentityColumnNameByDataTable.Add(dataTable, identityColumnName);
         }

         success = await SaveChangesNoLockAsync(dataTable, tableName, true);
      }
      finally
      {
         lock (_lockMapOfIdentityColumnNameByDataTable)
         {
            mapOfIdentityColumnNameByDataTable.Remove(dataTable);
         }
      }

      return success;
   }
   #endregion

   #region Private Methods / Functions

   /// <summary>
   /// Saves the changes (do not use this method directly, see SaveChanges).
   /// </summary>
   /// <param name="dataTable">The Datatable.</param>
   /// <param name="tableName">The table name.</param>
   /// <param name="retrieveIdentityValue">if set to <c>true</c> [retrieve identity value].</param>
   /// <returns></returns>
   private async Task<bool> SaveChangesNoLockAsync(DataTable dataTable, string tableName, bool retrieveIdentityValue)
   {
      bool result = false;

      DbDataAdapter? adapter = null;
      DbConnection? connection = null;
      DbTransaction? transaction = null;

      try
      {
         connection = await GetConnectionAsync();

         // This performs a SELECT to retrieve the table and all the previous properties this will allow 
         // us to perform updates to the Database from our temporary table.
         string sql = string.Format("SELECT * FROM {0}", tableName);

         using (DbCommand cmd = connection.CreateCommand())
         {
            cmd.CommandTimeout = DEFAULT_COMMAND_TIMEOUT_IN_SECS;
            cmd.CommandText = sql;
            cmd.CommandType = CommandType.Text;
            cmd.Transaction = transaction;

            adapter = GetDbDataAdapter(cmd);

            if (retrieveIdentityValue)
            {
               SetRowUpdatedEventHandler(adapter, OnRowUpdated);
            }

            // Because of this, a failed row does not throw. It is only reported through the row
            // errors checked below.
            adapter.ContinueUpdateOnError = true; // This is so that when a row is not updated correctly the rest of the rows will still be updated
            if (retrieveIdentityValue)
            {
               // With a batch size of 1 the RowUpdated event fires once for each inserted row, so
               // @@IDENTITY still holds that row's key when the handler reads it. With larger
               // batches, rows in the same batch could be given the same key.
               adapter.UpdateBatchSize = BATCH_SIZE_FOR_UPDATES_NEEDING_IDENTITY_RETRIEVAL;
            }
            else
            {
               adapter.UpdateBatchSize = BATCH_SIZE_FOR_UPDATES_NOT_NEEDING_IDENTITY_RETRIEVAL;
            }

            // The builder fills in the adapter's insert, update and delete commands from the
            // SELECT below. Without it, Update throws for any added, changed or deleted row.
            DbCommandBuilder builder = GetCommandBuilder(adapter); // This must be done to fill in the insert / update part of the adapter (Do not remove it!)

            // Calls update if you change something in the datatable it will override whatever you are trying to retrive from the table
            dataTable.TableName = tableName;
            adapter.Update(dataTable);

            // Rows saved are already accepted by the update; rows that failed keep their pending
            // changes (and their errors), so a later save can send them again.
            DataRow[] errors = dataTable.GetErrors();
            if (errors == null || errors.Length == 0)
            {
               dataTable.AcceptChanges();
            }

            if (errors != null && errors.Length > 0)
            {
               result = false;
            }
            else
            {
               result = true;
            }
         }
      }
      finally
      {
         if (retrieveIdentityValue && adapter != null)
         {
            RemoveRowUpdatedEventHandler(adapter, OnRowUpdated);
         }

         if (connection != null)
         {
            connection.Dispose();
            connection.Close();
         }
      }

      return result;
   }

   /// <summary>
   /// Runs during adapter.Update. It writes the generated key into the new row so later child rows
   /// or lookups can use it before the table is reloaded.
   /// </summary>
   private void OnRowUpdated(object? sender, RowUpdatedEventArgs e)
   {
      lock (_lockMapOfIdentityColumnNameByDataTable)
      {
         // Only inserts that ran with no error get a key, and only for tables placed in the map by
         // SaveChangesAsync. The lock lets two saves on different tables share this handler
         // without reading a half-changed map.
         if (e.StatementType == StatementType.Insert && e.Status == UpdateStatus.Continue && mapOfIdentityColumnNameByDataTable.ContainsKey(e.Row.Table) && !string.IsNullOrWhiteSpace(mapOfIdentityColumnNameByDataTable[e.Row.Table]))
         {
            // Retieve the identity value
            string sql = "SELECT @@IDENTITY";

            // The key is read on the same connection the insert used, because @@IDENTITY belongs
            // to the session. A new connection would not see the value of the insert that just
            // ran.
            using (IDbCommand identityCommand = e.Command.Connection.CreateCommand())
            {
               identityCommand.CommandText = sql;
               identityCommand.CommandType = CommandType.Text;
               identityCommand.Transaction = e.Command.Transaction;

               // Retrieve the identity value and store it in the ID column of the new row
               string IdentityValue = Convert.ToString(identityCommand.ExecuteScalar());

               if (!string.IsNullOrWhiteSpace(IdentityValue))
               {
                  long Identity = Convert.ToInt64(IdentityValue);

                  e.Row[mapOfIdentityColumnNameByDataTable[e.Row.Table]] = Identity;
               }
            }
         }
      }
   }

   #endregion
}
