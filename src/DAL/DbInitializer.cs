/*
 * Blocks until the SQL Server behind the master connection string answers, then makes sure the
 * working database exists. WaitConnectionAndInitDb opens a connection and checks sysdatabases for
 * the name. It then either switches to that database or creates it, recording which happened in
 * FreshDbCreated. Any failure is logged, and the whole attempt is retried after a fixed
 * five-second pause.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using log4net;

namespace Brarovo.Card.Domain.DAL
{
    public sealed class DbInitializer
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DbInitializer));

        private readonly string dbName;
        private readonly TimeSpan checkConnectionPeriod = TimeSpan.FromSeconds(5);
        private readonly string masterConnectionString;

        public DbInitializer(string masterConnectionString, string dbName)
        {
            this.masterConnectionString = masterConnectionString;
            this.dbName = dbName;
        }

        public bool FreshDbCreated { get; private set; }

        public void WaitConnectionAndInitDb()
        {
            Log.Debug("Waiting for connection begin...");
            // The loop has no limit and ends only after a successful check or creation, so with an
            // unreachable server this call never returns.
            while (true)
            {
                try
                {
                    Log.Debug("Checking connection to DB");
                    using (var connection = new SqlConnection(masterConnectionString))
                    {
                        Log.DebugFormat("Trying to open connection to master DB: {0}", connection.DataSource);
                        connection.Open();

                        if (WorkingDbExists(connection))
                        {
                            Log.DebugFormat("Trying to switch DB to: {0}", dbName);
                            connection.ChangeDatabase(dbName);
                            Log.DebugFormat("DB switched to: {0}.", dbName);

                            FreshDbCreated = false;
                        }
                        else
                        {
                            CreateWorkingDb(connection);
                            // This is set only on the success path, and true means this call
                            // created the database.
                            FreshDbCreated = true;
                        }
                        break;
                    }
                }
                catch (Exception e)
                {
                    // Every exception, whether from opening, checking, switching or creating, is
                    // logged and leads to a fresh attempt with a new connection.
                    Log.DebugFormat("Cannot connect to DB: {0}", e.Message);
                }
                Log.Debug("DB is not available. Continue waiting for connection...");
                Thread.Sleep(checkConnectionPeriod);
            }
            Log.Debug("Waiting for connection finished.");
        }

        private bool WorkingDbExists(SqlConnection connection)
        {
            using (var command = new SqlCommand("select count(*) from sysdatabases where name = @DATABASE_NAME", connection))
            {
                command.Parameters.Add("DATABASE_NAME", SqlDbType.NVarChar).Value = dbName;

                // count(*) comes back as an int, hence the direct cast; any match means the
                // database exists.
                var count = (int)command.ExecuteScalar();
                return count > 0;
            }
        }

        private void CreateWorkingDb(SqlConnection connection)
        {
            // The name is written as a double-quoted identifier with embedded quotes doubled, so
            // a"b becomes "a""b".
            var commandText = "create database \"" + (dbName ?? "").Replace("\"", "\"\"") + "\"";

            using (var command = new SqlCommand(commandText, connection))
            {
                Log.DebugFormat("Creating database: {0} ({1})", dbName, commandText);
                command.ExecuteNonQuery();
                Log.DebugFormat("DB {0} created", dbName);
            }
        }
    }
}
