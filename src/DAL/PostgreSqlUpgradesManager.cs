/*
 * Brings the PostgreSQL schema in line with the NHibernate mappings and records what ran. Upgrade
 * opens its own Npgsql connection and asks NHibernate for an update script by comparing the mapped
 * configuration with live database metadata. It executes every statement in one transaction and
 * then calls UpgradeFinished, which appends the executed scripts to the single DBVersion row. The
 * executedScripts buffer carries scripts from Upgrade to UpgradeFinished and is cleared
 * afterwards. Table and column checks query information_schema of the current schema with
 * lowercased names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using log4net;
using NHibernate.Dialect;
using NHibernate.Tool.hbm2ddl;
using Npgsql;
using Brarovo.Card.Domain.BO.DB;

namespace Brarovo.Card.Domain.DAL
{
    /// <summary>
    /// Обновление схемы PostgreSQL по отображениям NHibernate
    /// </summary>
    public class PostgreSqlUpgradesManager : UpgradesManager
    {
        private static readonly ILog log = LogManager.GetLogger(typeof (PostgreSqlUpgradesManager));

        private readonly SessionManager sessionManager;
        /// <summary>
        /// Filled by Upgrade only after commit and emptied by UpgradeFinished, so a failed upgrade
        /// records nothing.
        /// </summary>
        private readonly List<string> executedScripts = new List<string>();

        public PostgreSqlUpgradesManager(SessionManager sessionManager)
        {
            this.sessionManager = sessionManager;
            // DbEntitiesManager.Start uses this as the name of a newly created ServerInstance.
            DefaultInstanceName = Environment.MachineName;
        }

        /// <summary>
        /// Выполняет скрипты обновления схемы и записывает их в DBVersion
        /// </summary>
        public virtual IList<string> Upgrade()
        {
            List<string> scripts;
            using (var connection = GetConnection())
            using (var transaction = connection.BeginTransaction())
            {
                // Scripts are generated on the same connection, so they reflect the schema as it
                // is before any of them runs.
                scripts = GenerateSchemaUpgradeScripts(connection);
                foreach (var script in scripts)
                {
                    log.DebugFormat("Executing upgrade script: {0}", script);
                    using (var command = connection.CreateCommand())
                    {
                        command.Transaction = transaction;
                        command.CommandText = script;
                        // A failing statement throws before Commit; disposing the uncommitted
                        // transaction then rolls back the statements already run in this batch.
                        command.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
            // Scripts are buffered after the commit and persisted in UpgradeFinished; an empty
            // script list still creates or saves the DBVersion row.
            executedScripts.AddRange(scripts);
            UpgradeFinished();
            return scripts;
        }

        public override List<string> GenerateSchemaUpgradeScripts(IDbConnection connection)
        {
            var configuration = sessionManager.Configuration;
            var dialect = Dialect.GetDialect(configuration.Properties);
            var metadata = new DatabaseMetadata((DbConnection) connection, dialect);
            return configuration.GenerateSchemaUpdateScript(dialect, metadata).ToList();
        }

        public override IDbConnection GetConnection()
        {
            // Returns a new, opened connection on each call; the caller disposes it, as Upgrade
            // does with using.
            var connection = new NpgsqlConnection(sessionManager.ConnectionString);
            connection.Open();
            return connection;
        }

        public override bool TableExists(string tableName, IDbConnection connection)
        {
            // PostgreSQL keeps unquoted identifiers in lower case, so Count lowercases the name
            // before comparing it with information_schema.
            return Count(connection, "select count(*) from information_schema.tables where table_schema = current_schema() and table_name = @table",
                tableName, null) > 0;
        }

        public override bool ColumnExists(string tableName, string columnName, IDbConnection connection)
        {
            return Count(connection, "select count(*) from information_schema.columns where table_schema = current_schema()" +
                                     " and table_name = @table and column_name = @column", tableName, columnName) > 0;
        }

        private static long Count(IDbConnection connection, string query, string table, string column)
        {
            using (var command = (NpgsqlCommand) connection.CreateCommand())
            {
                command.CommandText = query;
                command.Parameters.AddWithValue("table", table.ToLowerInvariant());
                // The column parameter is added only when given, which matches the table-only
                // query used by TableExists.
                if (column != null)
                {
                    command.Parameters.AddWithValue("column", column.ToLowerInvariant());
                }
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        public override void UpgradeFinished()
        {
            sessionManager.RunTransacted(session =>
            {
                // Appends to the scripts already recorded, so DBVersion keeps the scripts of every
                // upgrade.
                var version = GetOrCreateDbVersion();
                foreach (var script in executedScripts)
                {
                    version.ExecutedScripts.Add(script);
                }
                session.SaveOrUpdate(version);
            });
            // Cleared after saving so a second UpgradeFinished call does not record the same
            // scripts again.
            executedScripts.Clear();
        }

        public override DBVersion GetDbVersion(IDbConnection connection)
        {
            // On a fresh database the table is absent, and null is returned instead of querying a
            // missing table.
            if (!TableExists("db_version", connection))
            {
                return null;
            }
            // The session reuses the caller's connection instead of opening one from the factory.
            using (var session = sessionManager.SessionFactory.WithOptions().Connection((DbConnection) connection).OpenSession())
            {
                // SingleOrDefault expects at most one DBVersion row.
                return session.QueryOver<DBVersion>().SingleOrDefault();
            }
        }

        public override DBVersion GetOrCreateDbVersion()
        {
            return sessionManager.CallTransacted(session =>
            {
                // On first use the row is created and saved, so callers always get a DBVersion
                // back.
                var version = session.QueryOver<DBVersion>().SingleOrDefault();
                if (version == null)
                {
                    version = new DBVersion();
                    session.Save(version);
                }
                return version;
            });
        }

        public override void DropSchema()
        {
            // Drop(false, true): the script is not echoed to standard output, and the drop is
            // executed against the database.
            new SchemaExport(sessionManager.Configuration).Drop(false, true);
        }
    }
}
