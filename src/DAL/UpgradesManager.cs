/*
 * Abstract base for database upgrades: subclasses supply connections, table and column checks,
 * upgrade scripts, version records and schema drop. The shared code makes sure a SQL Server
 * database has READ_COMMITTED_SNAPSHOT turned on. CheckReadCommittedSnapshot reads the flag
 * through ExecuteQueryScalar over one connection to master, and if it is off, issues the ALTER
 * DATABASE statements through DoQuery on that same connection.
 */
using System.Collections.Generic;
using System.Data;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.DAL
{
    public abstract class UpgradesManager
    {
        public abstract List<string> GenerateSchemaUpgradeScripts(IDbConnection connection);
        public abstract IDbConnection GetConnection();
        public abstract bool TableExists(string tableName, IDbConnection connection);
        public abstract bool ColumnExists(string tableName, string columnName, IDbConnection connection);
        public abstract void UpgradeFinished();
        public abstract DBVersion GetDbVersion(IDbConnection connection);
        public abstract DBVersion GetOrCreateDbVersion();
        public abstract void DropSchema();

        public virtual DbInitializer DbInitializer { get; set; }

        public virtual string DefaultInstanceName { get; protected set; }

        /// <summary>
        /// Метод, проверяющий опцию READ_COMMITTED_SNAPSHOT для базы. Если эта опция для
        /// базы не включена - принудительно её включает.
        /// </summary>
        /// <param name="databaseName">Имя базы данных</param>
        /// <param name="masterConnectionString">Строка соединения с базой master</param>
        public virtual void CheckReadCommittedSnapshot(string databaseName, string masterConnectionString)
        {
            using (var connection = new System.Data.SqlClient.SqlConnection(masterConnectionString))
            {
                connection.Open();
                // The name is escaped twice. Single quotes are doubled for the string literal in
                // the WHERE clause, and double quotes are doubled for the quoted identifier in
                // ALTER DATABASE, so a name a'b becomes a''b in the query. A null name becomes
                // empty.
                var literalName = (databaseName ?? string.Empty).Replace("'", "''");
                var quotedName = (databaseName ?? string.Empty).Replace("\"", "\"\"");
                var readSnapshotCheckQuery =
                    string.Format("SELECT IS_READ_COMMITTED_SNAPSHOT_ON FROM sys.databases WHERE name='{0}'", literalName);
                var isSnapshotSet = ExecuteQueryScalar<bool>(connection, readSnapshotCheckQuery);

                if (!isSnapshotSet)
                {
                    // SQL Server cannot change READ_COMMITTED_SNAPSHOT while other sessions use
                    // the database, so SINGLE_USER WITH ROLLBACK IMMEDIATE first ends them and
                    // rolls back their open transactions; MULTI_USER reopens it afterwards.
                    DoQuery(connection, string.Format("ALTER DATABASE \"{0}\" SET SINGLE_USER WITH ROLLBACK IMMEDIATE", quotedName));
                    DoQuery(connection, string.Format("ALTER DATABASE \"{0}\" SET READ_COMMITTED_SNAPSHOT ON", quotedName));
                    DoQuery(connection, string.Format("ALTER DATABASE \"{0}\" SET MULTI_USER", quotedName));
                }
                connection.Close();
            }
        }

        protected virtual void DoQuery(System.Data.SqlClient.SqlConnection connection, string query)
        {
            using (var command = new System.Data.SqlClient.SqlCommand(query, connection))
            {
                command.ExecuteNonQuery();
            }
        }

        protected virtual T ExecuteQueryScalar<T>(System.Data.SqlClient.SqlConnection connection, string query)
        {
            using (var command = new System.Data.SqlClient.SqlCommand(query, connection))
            {
                var result = command.ExecuteScalar();
                // The scalar is cast straight to T, so a null result (no database with that name)
                // or a value of another type makes the cast throw instead of returning a default.
                return (T)result;
            }
        }
    }
}
