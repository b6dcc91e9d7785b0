/*
 * Provides SQL Server data access built on ADO.NET DataTables. Reads build SQL text with
 * @p-numbered parameters and run it through ExecuteSelectSQLAsync or ExecuteSQLAsync, which take a
 * connection from GetConnectionAsync. Between StartTransactionAsync and CommitTransaction or
 * RollbackTransaction, every call reuses the transaction's connection and leaves closing it to the
 * commit or rollback; outside a transaction, each call opens and closes its own connection. Writes
 * go through SaveChangesAsync, which uses a data adapter and command builder to send the
 * DataTable's pending row changes. When an identity column is named, OnRowUpdated reads each
 * generated identity value back into the inserted row, using a map keyed by DataTable that
 * SaveChangesAsync fills and empties around the save.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using DordaNix.Library.Types;

namespace DordaNix.Library.DataAccess.SqlServerDb
{
    /// <summary>
    /// Abstract, so a concrete manager passes the connection string to the constructor. Every
    /// instance member below shares one Transaction field and one identity-column map, so one
    /// instance holds at most one transaction at a time.
    /// </summary>
    public abstract class BaseSQLServerDbManager
    {
        /// <summary>
        /// One row per batch makes the adapter raise RowUpdated once per insert, so OnRowUpdated
        /// can read that insert's identity value before the next row is sent.
        /// </summary>
        private const int BATCH_SIZE_FOR_UPDATES_NEEDING_IDENTITY_RETRIEVAL = 1;
        /// <summary>
        /// Number of rows sent per round trip when no identity value has to be read back.
        /// </summary>
        private const int BATCH_SIZE_FOR_UPDATES_NOT_NEEDING_IDENTITY_RETRIEVAL = 25;

        private readonly string _connectionString;
        /// <summary>
        /// Used as is for the adapter's SELECT command in SaveChangesNoLockAsync, and multiplied by
        /// five (60 * 5 = 300 seconds) as the default timeout in ExecuteSQLAsync.
        /// </summary>
        private readonly int DEFAULT_COMMAND_TIMEOUT_IN_SECS = 60;
        // Lock used specifically for accessing mapOfIdentityColumnNameByDataTable
        private readonly object _lockMapOfIdentityColumnNameByDataTable = new object();
        /// <summary>
        /// Maps a DataTable that is being saved to the name of its identity column. OnRowUpdated
        /// looks up the updated row's table here to decide whether to store a generated value, and
        /// in which column.
        /// </summary>
        private readonly Dictionary<DataTable, string> mapOfIdentityColumnNameByDataTable = new Dictionary<DataTable, string>();
        private readonly object _syncLock = new object();
        /// <summary>
        /// Non-null only between StartTransactionAsync and CommitTransaction or
        /// RollbackTransaction. Its Connection is the one connection that every query and save
        /// reuses during that span.
        /// </summary>
        private DbTransaction _transaction;
        /// <summary>
        /// Each get and each set takes _syncLock on its own. A method that reads the property
        /// several times, such as CommitTransaction, gets separate snapshots rather than one held
        /// lock.
        /// </summary>
        private DbTransaction Transaction
        {
            get
            {
                lock (_syncLock)
                {
                    return _transaction;
                }
            }
            set
            {
                lock (_syncLock)
                {
                    _transaction = value;
                }
            }
        }
        public BaseSQLServerDbManager(string connectionString)
        {
            // Set the connection string used for all requests to the DB
            _connectionString = connectionString;
        }
        /// <summary>
        /// Throws if a transaction is already open. Because no transaction exists yet,
        /// GetConnectionAsync returns a newly opened connection. BeginTransaction binds that
        /// connection to the transaction, and it stays open until CommitTransaction or
        /// RollbackTransaction closes it.
        /// </summary>
        public async Task StartTransactionAsync()
        {
            if (Transaction != null)
            {
                // A previous transaction is in progress...can't start a new one
                // until it completes
                throw new ApplicationException("A previous transaction is already in progress.");
            }
            // Get a connection
            DbConnection conn = await GetConnectionAsync().ConfigureAwait(false);
            Transaction = conn.BeginTransaction();
        }
        /// <summary>
        /// Throws when no transaction is open. Otherwise it commits, disposes the transaction,
        /// closes its connection and clears the field, so the next call runs without a transaction.
        /// </summary>
        public void CommitTransaction()
        {
            if (Transaction == null)
            {
                throw new ApplicationException("No transaction is in progress.");
            }
            // The connection is read before Commit and Dispose, because a finished SqlTransaction
            // no longer reports its connection.
            DbConnection conn = Transaction.Connection;
            Transaction.Commit();
            Transaction.Dispose();
            conn?.Close();
            // Clearing the field last lets later calls open and close their own connections again.
            Transaction = null;
        }
        /// <summary>
        /// Mirrors CommitTransaction, but discards the transaction's work: it throws if none is
        /// open, then rolls back, disposes, closes the connection and clears the field.
        /// </summary>
        public void RollbackTransaction()
        {
            if (Transaction == null)
            {
                throw new ApplicationException("No transaction is in progress.");
            }
            DbConnection conn = Transaction.Connection;
            Transaction.Rollback();
            Transaction.Dispose();
            conn?.Close();
            Transaction = null;
        }
        /// <summary>
        /// Inside a transaction it returns the transaction's connection, so commands join that
        /// transaction. Otherwise it returns a new open SqlConnection that the caller owns; the
        /// callers close it in their finally blocks only when Transaction is null.
        /// </summary>
        public async Task<DbConnection> GetConnectionAsync()
        {
            if (Transaction != null)
            {
                return Transaction.Connection;
            }
            // NOTE that we don't have to manage connection-pooling here as .NET manages that already
            // As in, multiple calls to an instance of SqlConnection will NOT create additional
            // TCP connections to the DB, .NET will pool the connections
            SqlConnection conn = new SqlConnection(_connectionString);
            // A newly created SqlConnection starts Closed, so this branch opens it.
            if (conn.State != ConnectionState.Open)
            {
                await conn.OpenAsync().ConfigureAwait(false);
            }
            return conn;
        }
        /// <summary>
        /// The connection must be a SqlConnection or the cast throws. The five-minute timeout
        /// applies to reads; ExecuteSQLAsync replaces it with its own value.
        /// </summary>
        public DbCommand GetDbCommand(string sql, DbConnection conn)
        {
            SqlCommand cmd = new SqlCommand(sql, (SqlConnection)conn);
            cmd.CommandTimeout = 5 * 60; // 5 mins.
            // SqlClient rejects a command on a connection with a pending local transaction unless
            // the command's Transaction is set, so every command built here joins the open
            // transaction.
            if (Transaction != null)
            {
                cmd.Transaction = (SqlTransaction)Transaction;
            }
            return cmd;
        }
        /// <summary>
        /// Casts to SqlCommand and SqlDataAdapter tie these helpers to SqlClient objects made by
        /// GetDbCommand and GetDbDataAdapter.
        /// </summary>
        public static DbDataAdapter GetDbDataAdapter(DbCommand cmd)
        {
            return new SqlDataAdapter((SqlCommand)cmd);
        }
        public static DbCommandBuilder GetCommandBuilder(DbDataAdapter adapter)
        {
            return new SqlCommandBuilder((SqlDataAdapter)adapter);
        }
        /// <summary>
        /// Wraps the Action in a SqlRowUpdatedEventHandler, so the adapter calls it after each row
        /// or batch it sends.
        /// </summary>
        public static void SetRowUpdatedEventHandler(DbDataAdapter adapter, Action<object, RowUpdatedEventArgs> OnRowUpdated)
        {
            ((SqlDataAdapter)adapter).RowUpdated += new SqlRowUpdatedEventHandler(OnRowUpdated);
        }
        public static void RemoveRowUpdatedEventHandler(DbDataAdapter adapter, Action<object, RowUpdatedEventArgs> OnRowUpdated)
        {
            ((SqlDataAdapter)adapter).RowUpdated -= new SqlRowUpdatedEventHandler(OnRowUpdated);
        }
        public static DbParameter[] GetDbParameters(int numParameters)
        {
            if (numParameters < 0)
            {
                return new SqlParameter[0];
            }
            SqlParameter[] parameters = new SqlParameter[numParameters];
            for (int i = 0; i < numParameters; i++)
            {
                parameters[i] = new SqlParameter()
                {
                    ParameterName = "@p" + (i + 1).ToString(),
                    IsNullable = true,
                    Value = DBNull.Value
                };
            }
            return parameters;
        }
        public async Task<long> GetIdentityValueAsync()
        {
            string sql = "SELECT @@IDENTITY";
            DataTable dt = await ExecuteSelectSQLAsync(sql, null).ConfigureAwait(false);
            return Convert.ToInt64(dt.Rows[0][0]);
        }
        /// <summary>
        /// Runs the query through a data adapter into a DataSet and returns the DataSet's first
        /// table. Parameters are attached only when the array is non-null and non-empty.
        /// </summary>
        public async Task<DataTable> ExecuteSelectSQLAsync(string sql, DbParameter[] parameters = null)
        {
            DataSet ds = new DataSet();
            DbConnection conn = null;

            try
            {
                conn = await GetConnectionAsync().ConfigureAwait(false);
                using (DbCommand cmd = GetDbCommand(sql, conn))
                {
                    if (parameters != null && parameters.Length > 0)
                    {
                        cmd.Parameters.AddRange(parameters);
                    }
                    using (DbDataAdapter adapter = GetDbDataAdapter(cmd))
                    {
                        adapter.Fill(ds);
                    }
                }
            }
            finally
            {
                // Closes only a connection this call owns. A transaction's connection stays open
                // for the commands that follow.
                if (Transaction == null && conn != null)
                {
                    // Only close the connection if there is no transaction in progress
                    // in which case this connection object is being used by the transaction
                    // and will be closed when the transaction is comitted or rolled back
                    conn.Close();
                }
            }
            // Only the first result set is returned. A query that matches no rows still yields a
            // table with the result's columns.
            DataTable dt = ds.Tables[0];
            ds.Dispose();
            return dt;
        }
        /// <summary>
        /// Runs a statement that returns no rows and returns the affected-row count from
        /// ExecuteNonQuery. It uses the same connection-ownership rule as ExecuteSelectSQLAsync.
        /// </summary>
        public async Task<int> ExecuteSQLAsync(string sql, DbParameter[] parameters = null, int commandTimeout = -1)
        {
            int numRowsAffected = 0;
            DbConnection conn = null;
            try
            {
                conn = await GetConnectionAsync().ConfigureAwait(false);
                using (DbCommand cmd = GetDbCommand(sql, conn))
                {
                    // -1 selects the default of 60 * 5 = 300 seconds; any other value is used as
                    // given.
                    if (commandTimeout == -1)
                    {
                        cmd.CommandTimeout = DEFAULT_COMMAND_TIMEOUT_IN_SECS * 5;
                    }
                    else
                    {
                        cmd.CommandTimeout = commandTimeout;
                    }
                    if (parameters != null && parameters.Length > 0)
                    {
                        cmd.Parameters.AddRange(parameters);
                    }
                    // Runs synchronously on the connection opened above.
                    numRowsAffected = cmd.ExecuteNonQuery();
                }
            }
            finally
            {
                if (Transaction == null && conn != null)
                {
                    // Only close the connection if there is no transaction in progress
                    // in which case this connection object is being used by the transaction
                    // and will be closed when the transaction is comitted or rolled back
                    conn.Dispose();
                    conn.Close();
                }
            }
            return numRowsAffected;
        }

        /// <summary>
        /// Sends the table's pending inserts, updates and deletes to tableName, and returns true
        /// only when no row reported an error. With an identity column name, each inserted row gets
        /// its database-generated value written into that column.
        /// </summary>
        public async Task<bool> SaveChangesAsync(DataTable dataTable, string tableName, string identityColumnName = null)
        {
            // With no identity column, the save skips the map and the RowUpdated handler and sends
            // rows in batches of 25.
            if (string.IsNullOrWhiteSpace(identityColumnName))
            {
                return await SaveChangesNoLockAsync(dataTable, tableName, false).ConfigureAwait(false);
            }
            bool retVal = false;
            try
            {
                // Lock.  We need to ensure that the dictionary accessed in the SaveChangesNoLock
                // does not get polluted by us erasing the contents of the dictionary in the 
                // lock underneath the SaveChangesNoLock
                lock (_lockMapOfIdentityColumnNameByDataTable)
                {
                    // Dictionary.Add throws ArgumentException if the same DataTable is already in
                    // the map. The entry must exist before the save so that OnRowUpdated can find
                    // it.
                    mapOfIdentityColumnNameByDataTable.Add(dataTable, identityColumnName);
                }
                retVal = await SaveChangesNoLockAsync(dataTable, tableName, true).ConfigureAwait(false);
            }
            finally
            {
                // Removal runs in finally, so the entry is dropped even when the save throws.
                lock (_lockMapOfIdentityColumnNameByDataTable)
                {
                    mapOfIdentityColumnNameByDataTable.Remove(dataTable);
                }
            }
            return retVal;
        }
        /// <summary>
        /// Turns the optional __IsDeleted__ flags into row deletions, then lets a command builder
        /// generate SQL from SELECT * FROM tableName. The adapter sends each row according to its
        /// RowState, and the method reports failure when any row carries an error afterwards.
        /// </summary>
        private async Task<bool> SaveChangesNoLockAsync(DataTable dataTable, string tableName, bool retrieveIdentityValue)
        {
            // Rows whose __IsDeleted__ value is true are marked for deletion; a DBNull or false
            // value leaves the row as it is.
            if (dataTable.Columns.Contains("__IsDeleted__"))
            {
                foreach (DataRow dr in dataTable.Rows)
                {
                    if (dr["__IsDeleted__"] != DBNull.Value && Convert.ToBoolean(dr["__IsDeleted__"]))
                    {
                        dr.Delete();
                    }
                }
                // The helper column is removed after the flags are read, so it is not part of the
                // table handed to the adapter.
                dataTable.Columns.Remove("__IsDeleted__");
            }
            bool retVal = false;
            DbDataAdapter adapter = null;
            DbConnection conn = null;
            try
            {
                conn = await GetConnectionAsync().ConfigureAwait(false);
                // The SELECT supplies the table's schema and key information that the command
                // builder uses to write INSERT, UPDATE and DELETE statements.
                String selectCommandSql = String.Format("SELECT * FROM {0}", tableName);
                using (DbCommand selectCommand = conn.CreateCommand())
                {
                    selectCommand.CommandTimeout = DEFAULT_COMMAND_TIMEOUT_IN_SECS;
                    selectCommand.CommandText = selectCommandSql;
                    selectCommand.CommandType = CommandType.Text;
                    // Outside a transaction, this assigns null, and the command runs on its own
                    // connection.
                    selectCommand.Transaction = Transaction;
                    adapter = GetDbDataAdapter(selectCommand);
                    if (retrieveIdentityValue)
                    {
                        SetRowUpdatedEventHandler(adapter, OnRowUpdated);
                    }
                    // Continue past failing rows so that their errors can be
                    // collected via GetErrors after the update.
                    adapter.ContinueUpdateOnError = true;

                    if (retrieveIdentityValue)
                    {
                        // Need to set this to 1 in order to retrieve
                        // the identity value from sql server for each
                        // newly inserted row.
                        adapter.UpdateBatchSize = BATCH_SIZE_FOR_UPDATES_NEEDING_IDENTITY_RETRIEVAL;
                    }
                    else
                    {
                        // Block update 25 rows of data at a time
                        adapter.UpdateBatchSize = BATCH_SIZE_FOR_UPDATES_NOT_NEEDING_IDENTITY_RETRIEVAL;
                    }
                    // Creating the builder attaches it to the adapter, and the return value is not
                    // needed. SqlCommandBuilder can generate UPDATE and DELETE statements only
                    // when the SELECT returns key column information, such as a primary key.
                    GetCommandBuilder(adapter);

                    dataTable.TableName = tableName;
                    // Update sends Added rows as inserts, Modified rows as updates and Deleted
                    // rows as deletes, in batches of UpdateBatchSize.
                    adapter.Update(dataTable);

                    // Rows saved are already accepted by the update; rows that failed keep their
                    // pending changes (and their errors), so a later save can send them again.
                    DataRow[] drWithErrors = dataTable.GetErrors();
                    // AcceptChanges runs only when every row succeeded. This keeps failed rows'
                    // pending state and errors visible to the caller.
                    if (drWithErrors == null || drWithErrors.Length == 0)
                    {
                        dataTable.AcceptChanges();
                    }
                    if (drWithErrors != null && drWithErrors.Length > 0)
                    {
                        retVal = false;
                    }
                    else
                    {
                        retVal = true;
                    }
                }
            }
            finally
            {
                // The handler is detached in finally, so a later save on this adapter does not run
                // the identity lookup.
                if (retrieveIdentityValue && adapter != null)
                {
                    RemoveRowUpdatedEventHandler(adapter, OnRowUpdated);
                }
                // Same ownership rule as the query methods: only a connection opened for this call
                // is released here.
                if (Transaction == null && conn != null)
                {
                    // Only dispose and close the connection if there is no transaction in progress
                    // in which case this connection object is being used by the transaction
                    // and will be closed when the transaction is comitted or rolled back
                    conn.Dispose();
                    conn.Close();
                }
            }
            return retVal;
        }
        /// <summary>
        /// Runs for each row the adapter sends. It acts only on a successful insert whose table is
        /// registered in the map with a non-blank identity column name.
        /// </summary>
        private void OnRowUpdated(object sender, RowUpdatedEventArgs e)
        {
            // Holding the map lock for the whole handler keeps the table's entry from being
            // removed while it is read twice below.
            lock (_lockMapOfIdentityColumnNameByDataTable)
            {
                // This event only gets fired when saving newly added rows
                // in a DataTable.   NOTE that the newly inserted row
                // does NOT contain the sql server auto-generated
                // primary key value until this event is fired at which time
                // we will set the retrieved primary key value back into the
                // newly added row.
                if (e.StatementType == StatementType.Insert &&
                    e.Status == UpdateStatus.Continue &&
                    mapOfIdentityColumnNameByDataTable.ContainsKey(e.Row.Table) &&
                    !string.IsNullOrWhiteSpace(mapOfIdentityColumnNameByDataTable[e.Row.Table]))
                {
                    // New item row inserted, get the new ID
                    // Alternatively we can use 'OUTPUT INSERTED.ID' in the SQL stored proc
                    // to recover the autogen ID
                    string sql = "SELECT @@IDENTITY";
                    // The query uses the insert command's own connection and transaction, so
                    // @@IDENTITY refers to the session that just ran the insert.
                    using (IDbCommand cmd = e.Command.Connection.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        cmd.CommandType = CommandType.Text;
                        cmd.Transaction = e.Command.Transaction;

                        // Convert.ToString turns a NULL result into an empty string, and the blank
                        // check below then leaves the row unchanged.
                        string strInsertedId = Convert.ToString(cmd.ExecuteScalar());
                        if (!string.IsNullOrWhiteSpace(strInsertedId))
                        {
                            long insertedId = Convert.ToInt64(strInsertedId);
                            // Setting the newly generated ID back into this row so that
                            // it will saved into DB at end of this update transaction
                            e.Row[mapOfIdentityColumnNameByDataTable[e.Row.Table]] = insertedId;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Stores DBNull for a null value, including a null Nullable&lt;T&gt;; otherwise it stores
        /// the value itself.
        /// </summary>
        public static void SetValue<T>(DataRow dr, string columnName, T value)
        {
            if (value == null)
            {
                dr[columnName] = DBNull.Value;
            }
            else
            {
                dr[columnName] = value;
            }
        }
        public static void SetNull(DataRow dr, string columnName)
        {
            dr[columnName] = DBNull.Value;
        }

        public async Task<DataTable> GetEmptyDataTableAsync(TableNamesEnum tableName)
        {
            return await GetEmptyDataTableAsync(tableName.ToString()).ConfigureAwait(false);
        }
        /// <summary>
        /// WHERE 1=0 matches no rows but still returns the table's columns. CreateAsync uses this
        /// to build a row to insert.
        /// </summary>
        public async Task<DataTable> GetEmptyDataTableAsync(string tableName)
        {
            string sql = "SELECT * FROM " + tableName + " WHERE 1=0";
            return await ExecuteSelectSQLAsync(sql).ConfigureAwait(false);
        }
        /// <summary>
        /// Creates T from its full type name in T's assembly. It copies row values into public
        /// properties, then into public fields, whose names exactly match column names. Missing
        /// columns and DBNull values leave the member at its default. Any exception while setting
        /// one member is swallowed, and mapping continues with the next member.
        /// </summary>
        public virtual T CreateDO<T>(DataRow dataRow)
        {
            Type objType = typeof(T);
            // Assembly.CreateInstance uses the type's parameterless constructor.
            T dataObject = (T)Assembly.GetAssembly(objType).CreateInstance(objType.FullName);
            foreach (PropertyInfo propertyInfo in dataObject.GetType().GetProperties())
            {
                try
                {
                    if (!dataRow.Table.Columns.Contains(propertyInfo.Name))
                    {
                        continue;
                    }
                    object value = dataRow[propertyInfo.Name];
                    if (value == DBNull.Value)
                    {
                        continue;
                    }
                    if (propertyInfo.CanWrite)
                    {
                        // A type mismatch is handled only for enums, which are parsed from the
                        // column's string value. Other mismatched values go to SetValue as they
                        // are and are kept only if reflection accepts them.
                        if (propertyInfo.PropertyType != value.GetType())
                        {
                            Type enumType = propertyInfo.PropertyType;
                            if(enumType.IsEnum)
                            {
                                // convert from string to enum
                                propertyInfo.SetValue(dataObject, Enum.Parse(enumType, (string) value), null);
                            }
                            else
                            {
                                propertyInfo.SetValue(dataObject, value, null);
                            }
                        }
                        else
                        {
                            propertyInfo.SetValue(dataObject, value, null);

                        }
                    }
                }
                catch (Exception)
                {
                    // Ignore exception
                }
            }
            // Public fields get the same name matching and enum parsing as properties, without a
            // writability check.
            foreach (FieldInfo fieldInfo in dataObject.GetType().GetFields())
            {
                try
                {
                    if (!dataRow.Table.Columns.Contains(fieldInfo.Name))
                    {
                        continue;
                    }
                    object value = dataRow[fieldInfo.Name];
                    if (value == DBNull.Value)
                    {
                        continue;
                    }
                    if (fieldInfo.FieldType != value.GetType())
                    {
                        Type enumType = fieldInfo.FieldType;
                        if (enumType.IsEnum)
                        {
                            fieldInfo.SetValue(dataObject, Enum.Parse(enumType, (string)value));
                        }
                        else
                        {
                            fieldInfo.SetValue(dataObject, value);
                        }
                    }
                    else
                    {
                        fieldInfo.SetValue(dataObject, value);
                    }

                }
                catch (Exception)
                {
                    // Ignore exception
                }
            }
            return dataObject;
        }
        /// <summary>
        /// Adds a bool __IsDeleted__ column and sets it to true on every existing row. A caller
        /// keeps a row by clearing its flag; SaveChangesNoLockAsync deletes the rows still flagged.
        /// </summary>
        public static DataColumn AddDeletedColumnToTable(DataTable dt)
        {
            DataColumn deletedColumn = new DataColumn("__IsDeleted__");
            deletedColumn.DataType = typeof(bool);
            dt.Columns.Add(deletedColumn);
            foreach (DataRow dr in dt.Rows)
            {
                dr[deletedColumn] = true;
            }
            return deletedColumn;
        }
        /// <summary>
        /// Joins the ids with commas and no spaces; for example [1, 2, 3] gives "1,2,3". An empty
        /// list gives an empty string.
        /// </summary>
        public static string AsCSV(List<long> ids)
        {
            StringBuilder idCSV = new StringBuilder();
            bool first = true;
            foreach (long id in ids)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    idCSV.Append(",");
                }
                idCSV.Append(id);
            }
            return idCSV.ToString();
        }
        /// <summary>
        /// Wraps each item in quoteChar and joins with commas; for example ["a", "b"] gives
        /// "'a','b'". An empty quoteChar gives a plain list, and a null list gives an empty string.
        /// </summary>
        public static string AsCSV(List<string> ids, string quoteChar = "'")
        {
            if (ids == null)
            {
                // return empty string
                return string.Empty;
            }
            StringBuilder idCSV = new StringBuilder();
            bool first = true;
            foreach (string id in ids)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    idCSV.Append(",");
                }
                idCSV.Append($"{quoteChar}{id}{quoteChar}");
            }
            return idCSV.ToString();
        }

        /// <summary>
        /// The enum member's name is used as the table name.
        /// </summary>
        public async Task<DataTable> GetAllAsync(TableNamesEnum tableName)
        {
            return await GetAllAsync(tableName.ToString()).ConfigureAwait(false);
        }
        /// <summary>
        /// Loads every row of tableName. The optional ORDER BY text is appended verbatim, and the
        /// table is named after tableName.
        /// </summary>
        public async Task<DataTable> GetAllAsync(string tableName, string orderByColumnsAsCSV = null)
        {
            string sql = "SELECT * FROM " + tableName;
            if (!string.IsNullOrWhiteSpace(orderByColumnsAsCSV))
            {
                // e.g. "Column1 desc, Column2 asc"
                sql += " ORDER BY " + orderByColumnsAsCSV;
            }
            DataTable dt = await ExecuteSelectSQLAsync(sql).ConfigureAwait(false);
            dt.TableName = tableName;
            return dt;
        }

        public async Task<DataTable> GetAsync(string tableName, string whereColumnName, object whereColumnValue, string orderByColumnNames = null)
        {
            string sql;
            DbParameter[] parameters = null;

            // A null value becomes IS NULL, because "= NULL" never matches in SQL.
            if (whereColumnValue != null)
            {
                sql = $"SELECT * FROM {tableName} WHERE {whereColumnName} = @p1";
                parameters = GetDbParameters(1);
                parameters[0].Value = whereColumnValue;
            }
            else
            {
                sql = $"SELECT * FROM {tableName} WHERE {whereColumnName} IS NULL";
            }

            if (!string.IsNullOrWhiteSpace(orderByColumnNames))
            {
                // e.g. "Column1 desc, Column2 asc"
                sql += " ORDER BY " + orderByColumnNames;
            }

            DataTable dt = await ExecuteSelectSQLAsync(sql, parameters).ConfigureAwait(false);
            dt.TableName = tableName;
            return dt;
        }

        public async Task<DataTable> GetAsync(string tableName, string whereColumnName, List<string> whereColumnValues, string orderByColumnNames = null)
        {
            int valueCount = whereColumnValues == null ? 0 : whereColumnValues.Count;
            DbParameter[] parameters = GetDbParameters(valueCount);
            List<string> parameterNames = new List<string>();
            for (int i = 0; i < valueCount; i++)
            {
                parameters[i].Value = whereColumnValues[i] ?? string.Empty;
                parameterNames.Add(parameters[i].ParameterName);
            }
            // An empty quote character joins the parameter names without quotes, giving "@p1,@p2".
            string commaSeparatedValueString = AsCSV(parameterNames, "");
            // A null or empty list selects WHERE 1=0, which returns an empty table with the
            // table's columns instead of an empty IN list.
            string sql = valueCount == 0
                ? $"SELECT * FROM {tableName} WHERE 1=0"
                : $"SELECT * FROM {tableName} WHERE {whereColumnName} IN ({commaSeparatedValueString})";
            if (!string.IsNullOrWhiteSpace(orderByColumnNames))
            {
                // e.g. "Column1 desc, Column2 asc"
                sql += " ORDER BY " + orderByColumnNames;
            }
            DataTable dt = await ExecuteSelectSQLAsync(sql, parameters).ConfigureAwait(false);
            dt.TableName = tableName;
            return dt;
        }

        /// <summary>
        /// Returns the first column of the first matching row, or null when nothing matches. A
        /// matching row whose column is NULL returns DBNull, not null.
        /// </summary>
        public async Task<object> GetSingleValueAsync(string tableName, string columnName, string whereColumnName, object whereColumnValue)
        {
            string sql = $"SELECT {columnName} FROM {tableName} WHERE {whereColumnName} = @p1";
            DbParameter[] parameters = GetDbParameters(1);
            parameters[0].Value = whereColumnValue;

            DataTable dt = await ExecuteSelectSQLAsync(sql, parameters).ConfigureAwait(false);

            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0];
            }
            return null;
        }

        /// <summary>
        /// Same as the single-column overload, but the WHERE clause comes from BuildWhereClause, so
        /// conditions are joined with AND and null values become IS NULL.
        /// </summary>
        public async Task<object> GetSingleValueAsync(string tableName, string columnName, Dictionary<string, object> whereColumnNamesAndValues)
        {
            string sql;

            DbParameter[] parameters;

            sql = $"SELECT {columnName} FROM {tableName} WHERE " + BuildWhereClause(whereColumnNamesAndValues, out parameters);

            DataTable dt = await ExecuteSelectSQLAsync(sql, parameters).ConfigureAwait(false);

            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0][0];
            }
            return null;
        }

        /// <summary>
        /// Selects columnsToFetch, or * when none are given, from rows that match every pair in the
        /// dictionary. Ordering is optional, and paging applies only when an ordering is also
        /// given.
        /// </summary>
        public async Task<DataTable> GetAsync(
            string tableName,
            Dictionary<string, object> whereColumnNamesAndValues,
            string orderByColumnNames = null,
            List<string> columnsToFetch = null,
            int? pageNumber = null,
            int? pageSize = null)
        {
            string columns;
            if (columnsToFetch == null || columnsToFetch.Count == 0)
            {
                columns = "*";
            }
            else
            {
                // Column names are joined without quotes, for example "Id,Name".
                columns = AsCSV(columnsToFetch, "");
            }

            string sql;

            DbParameter[] parameters;

            sql = $"SELECT {columns} FROM {tableName} WHERE " + BuildWhereClause(whereColumnNamesAndValues, out parameters);

            if (!string.IsNullOrWhiteSpace(orderByColumnNames))
            {
                // e.g. "Column1 desc, Column2 asc"
                sql += " ORDER BY " + orderByColumnNames;

                // If pageNumber is defined, then include paging information in the SQL
                // order by as well. Sorting must be defined otherwise the paging
                // calculation may be off.
                if (pageNumber != null && pageSize != null)
                {
                    // SQL Server's OFFSET needs ORDER BY, which is why paging sits inside this
                    // branch. Page numbers start at 1; for example, page 3 with size 20 skips (3 -
                    // 1) * 20 = 40 rows and fetches the next 20.
                    var offset = (pageNumber.Value - 1) * pageSize.Value;
                    sql += $" OFFSET {offset} ROWS FETCH NEXT {pageSize} ROWS ONLY";
                }
            }

            DataTable dt = await ExecuteSelectSQLAsync(sql, parameters).ConfigureAwait(false);
            dt.TableName = tableName;
            return dt;
        }
        /// <summary>
        /// Like the dictionary-based GetAsync, but it joins conditions with OR, so a row matching
        /// any one pair is returned.
        /// </summary>
        public async Task<DataTable> GetAnyAsync(
            string tableName,
            Dictionary<string, string> whereColumnNamesAndValues,
            string orderByColumnNames = null)
        {
            string sql;

            sql = $"SELECT * FROM {tableName} WHERE ";

            int paramNumber = 1;
            bool first = true;
            // The first pass writes the SQL. Only non-null values get a numbered placeholder, so a
            // null value between two others does not use up a parameter number.
            foreach (string andColumnName in whereColumnNamesAndValues.Keys)
            {
                if (!first)
                {
                    sql += " OR ";
                }
                else
                {
                    first = false;
                }
                if (whereColumnNamesAndValues[andColumnName] != null)
                {
                    sql += $"{andColumnName} = @p{paramNumber}";
                    paramNumber++;
                }
                else
                {
                    sql += $"{andColumnName} IS NULL";
                }
            }

            if (!string.IsNullOrWhiteSpace(orderByColumnNames))
            {
                // e.g. "Column1 desc, Column2 asc"
                sql += " ORDER BY " + orderByColumnNames;
            }

            // paramNumber ends one past the last placeholder used, so the array size equals the
            // number of non-null values.
            DbParameter[] parameters = GetDbParameters(paramNumber - 1);
            paramNumber = 0;
            // The second pass walks the same keys in the same order, so the nth non-null value
            // fills @pn.
            foreach (string andColumnName in whereColumnNamesAndValues.Keys)
            {
                if (whereColumnNamesAndValues[andColumnName] != null)
                {
                    parameters[paramNumber].Value = whereColumnNamesAndValues[andColumnName];
                    paramNumber++;
                }
            }
            DataTable dt = await ExecuteSelectSQLAsync(sql, parameters).ConfigureAwait(false);
            dt.TableName = tableName;
            return dt;
        }

        /// <summary>
        /// Counts the rows where one column equals a value, or where it IS NULL when the value is
        /// null. COUNT(*) always returns one row, so Rows[0] exists.
        /// </summary>
        public async Task<int> GetCountAsync(string tableName, string whereColumnName, object whereColumnValue)
        {
            string sql;
            DbParameter[] parameters = null;
            if (whereColumnValue != null)
            {
                sql = $"SELECT COUNT(*) FROM {tableName} WHERE {whereColumnName} = @p1";
                parameters = GetDbParameters(1);
                parameters[0].Value = whereColumnValue;
            }
            else
            {
                sql = $"SELECT COUNT(*) FROM {tableName} WHERE {whereColumnName} IS NULL";
            }
            DataTable dt = await ExecuteSelectSQLAsync(sql, parameters).ConfigureAwait(false);
            dt.TableName = tableName;
            return Convert.ToInt32(dt.Rows[0][0]);
        }
        /// <summary>
        /// Counts the rows that match every pair in the dictionary, joined with AND. Placeholders
        /// are numbered and filled in two passes, as in BuildWhereClause.
        /// </summary>
        public async Task<int> GetCountAsync(
            string tableName,
            Dictionary<string, object> whereColumnNamesAndValues)
        {
            string sql;

            sql = $"SELECT COUNT(*) FROM {tableName} WHERE ";

            int paramNumber = 1;
            bool first = true;
            foreach (string andColumnName in whereColumnNamesAndValues.Keys)
            {
                if (!first)
                {
                    sql += " AND ";
                }
                else
                {
                    first = false;
                }
                if (whereColumnNamesAndValues[andColumnName] != null)
                {
                    sql += $"{andColumnName} = @p{paramNumber}";
                    paramNumber++;
                }
                else
                {
                    sql += $"{andColumnName} IS NULL";
                }
            }

            DbParameter[] parameters = GetDbParameters(paramNumber - 1);
            paramNumber = 0;
            foreach (string andColumnName in whereColumnNamesAndValues.Keys)
            {
                if (whereColumnNamesAndValues[andColumnName] != null)
                {
                    parameters[paramNumber].Value = whereColumnNamesAndValues[andColumnName];
                    paramNumber++;
                }
            }

            DataTable dt = await ExecuteSelectSQLAsync(sql, parameters).ConfigureAwait(false);
            dt.TableName = tableName;
            return Convert.ToInt32(dt.Rows[0][0]);

        }
        /// <summary>
        /// Builds a one-row table from the column values, with nulls stored as DBNull, and inserts
        /// it. It returns the table, with any identity value filled in, or null when the save
        /// reports a row error.
        /// </summary>
        public async Task<DataTable> CreateAsync(string tableName, Dictionary<string, object> columnNamesAndValues, string identityColumnName = null)
        {
            DataTable dt = await GetEmptyDataTableAsync(tableName).ConfigureAwait(false);
            DataRow dr = dt.NewRow();
            // Each key must name a column in the table's schema, or the row assignment throws.
            foreach (string columnName in columnNamesAndValues.Keys)
            {
                if (columnNamesAndValues[columnName] != null)
                {
                    dr[columnName] = columnNamesAndValues[columnName];
                }
                else
                {
                    dr[columnName] = DBNull.Value;
                }
            }
            dt.Rows.Add(dr);
            if (await SaveChangesAsync(dt, tableName, identityColumnName).ConfigureAwait(false))
            {
                return dt;
            }
            return null;
        }
        /// <summary>
        /// Wraps the single string condition in a dictionary and delegates to the dictionary
        /// overload.
        /// </summary>
        public async Task<DataTable> UpdateAsync(
            string tableName,
            Dictionary<string, object> columnNamesAndValuesToUpdate,
            string whereColumnName,
            string whereColumnValue)
        {
            Dictionary<string, object> whereColumnNamesAndValues = new Dictionary<string, object>() { { whereColumnName, whereColumnValue } };
            return await UpdateAsync(tableName, columnNamesAndValuesToUpdate, whereColumnNamesAndValues).ConfigureAwait(false);
        }
        /// <summary>
        /// Loads the matching rows but changes only the first one, then saves it. Returns null when
        /// nothing matches or the save reports an error; otherwise returns the table.
        /// </summary>
        public async Task<DataTable> UpdateAsync(
            string tableName,
            Dictionary<string, object> columnNamesAndValuesToUpdate,
            Dictionary<string, object> whereColumnNamesAndValues)
        {
            DataTable dt = await GetAsync(tableName, whereColumnNamesAndValues).ConfigureAwait(false);
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            // If several rows match, only Rows[0] is modified, so only that row is sent as an
            // update.
            DataRow dr = dt.Rows[0];
            foreach (string columnName in columnNamesAndValuesToUpdate.Keys)
            {
                if (columnNamesAndValuesToUpdate[columnName] != null)
                {
                    dr[columnName] = columnNamesAndValuesToUpdate[columnName];
                }
                else
                {
                    dr[columnName] = DBNull.Value;
                }
            }
            if (await SaveChangesAsync(dt, tableName).ConfigureAwait(false))
            {
                return dt;
            }
            return null;
        }
        public async Task<bool> DeleteAsync(string tableName, string whereColumnName, object whereColumnValue)
        {
            Dictionary<string, object> whereColumnNamesAndValues = new Dictionary<string, object>() { { whereColumnName, whereColumnValue } };
            return await DeleteAsync(tableName, whereColumnNamesAndValues).ConfigureAwait(false);
        }
        /// <summary>
        /// Marks every matching row deleted and saves. Returns false when nothing matches;
        /// otherwise returns the save's result.
        /// </summary>
        public async Task<bool> DeleteAsync(string tableName, Dictionary<string, object> whereColumnNamesAndValues)
        {
            DataTable dt = await GetAsync(tableName, whereColumnNamesAndValues).ConfigureAwait(false);
            if (dt.Rows.Count == 0)
            {
                return false;
            }
            foreach (DataRow dr in dt.Rows)
            {
                dr.Delete();
            }
            return await SaveChangesAsync(dt, tableName).ConfigureAwait(false);
        }

        private string BuildWhereClause(Dictionary<string, object> whereColumnNamesAndValues, out DbParameter[] parameters)
        {
            string whereClause = string.Empty;

            int paramNumber = 1;
            bool first = true;
            foreach (string andColumnName in whereColumnNamesAndValues.Keys)
            {
                if (!first)
                {
                    whereClause += " AND ";
                }
                else
                {
                    first = false;
                }
                if (whereColumnNamesAndValues[andColumnName] != null)
                {
                    whereClause += $"{andColumnName} = @p{paramNumber}";
                    paramNumber++;
                }
                else
                {
                    whereClause += $"{andColumnName} IS NULL";
                }
            }

            // The array size equals the number of non-null values. The second loop walks the same
            // keys in the same order, so each value lands in the placeholder written for it.
            parameters = GetDbParameters(paramNumber - 1);
            paramNumber = 0;
            foreach (string andColumnName in whereColumnNamesAndValues.Keys)
            {
                if (whereColumnNamesAndValues[andColumnName] != null)
                {
                    parameters[paramNumber].Value = whereColumnNamesAndValues[andColumnName];
                    paramNumber++;
                }
            }

            return whereClause;
        }
    }
}
