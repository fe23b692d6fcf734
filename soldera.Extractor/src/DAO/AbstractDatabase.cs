using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;

using SOLDERA.DAC.DAO;
using torsatra.Common.Model;

namespace soldera.Extractor.DAO
{
    /// <summary>
    /// What every IDatabase shares: the connection settings (read from the Connection node of the
    /// config, then overwritten by the setters), the session GetSqlSession opens, and the commands
    /// run on that session's connection.
    /// </summary>
    public abstract class AbstractDatabase : IDatabase
    {
        /// <summary>
        /// Setting names compare ignoring case; the setters use HOST, CATALOG, USER, PASSWORD and
        /// PORT, the names the SOLDERA.DAC connection templates fill.
        /// </summary>
        protected Dictionary<string, string> Settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        protected bool IntegratedSecurity;
        private SqlSession session;

        /// <summary>
        /// The Connection node of the config; its Windows account carries over to the session.
        /// </summary>
        protected Connection Connection = new Connection();

        public virtual void ResolveConfig(XmlNode node)
        {
            Connection = Connection.CreateNew((XmlElement)node);
            Settings = new Dictionary<string, string>(Connection.Settings, StringComparer.OrdinalIgnoreCase);
        }

        public void SetUserID(string userID) { Settings["USER"] = userID; }
        public void SetPassword(string password) { Settings["PASSWORD"] = password; }
        public void SetIntegratedSecurity(bool IntegratedSecurity) { this.IntegratedSecurity = IntegratedSecurity; }
        public void SetHostName(string hostName) { Settings["HOST"] = hostName; }
        public void SetCatalog(string catalogName) { Settings["CATALOG"] = catalogName; }
        public void SetPort(int port) { Settings["PORT"] = port.ToString(); }

        /// <summary>
        /// Session through SOLDERA.DAC's connection of the given type, with these settings.
        /// </summary>
        protected SqlSession CreateSqlSession(ConnectionType type, Dictionary<string, string> settings)
        {
            var connection = (Connection)Connection.Clone();
            connection.Type = type;
            connection.Settings = settings;
            return new SqlSession(connection);
        }

        protected string GetSetting(string name)
        {
            string value;
            return Settings.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// A new, not yet opened session for the current settings.
        /// </summary>
        protected abstract SqlSession CreateSqlSession();

        /// <summary>
        /// The commands below run on the session returned last, which the caller opens.
        /// </summary>
        public SqlSession GetSqlSession()
        {
            session = CreateSqlSession();
            return session;
        }

        public virtual void ExecuteStoredProcedure(string procedureName)
        {
            using (var command = CreateCommand(procedureName))
            {
                command.CommandType = CommandType.StoredProcedure;
                command.ExecuteNonQuery();
            }
        }

        public virtual IDataReader ExecuteReader(string sql)
        {
            return CreateCommand(sql).ExecuteReader();
        }

        public virtual int ExecuteNonQuery(string commandText)
        {
            using (var command = CreateCommand(commandText))
            {
                return command.ExecuteNonQuery();
            }
        }

        public int ExecuteNonQuery(IDbCommand command)
        {
            command.Connection = session.Connection;
            return command.ExecuteNonQuery();
        }

        IDbCommand CreateCommand(string commandText)
        {
            var command = session.Connection.CreateCommand();
            command.CommandText = commandText;
            return command;
        }
    }
}
