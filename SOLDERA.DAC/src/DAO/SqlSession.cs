using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Xml;
using Microsoft.Win32.SafeHandles;
using MySqlConnector;
using Npgsql;
using torsatra.Common.Configuration;
using torsatra.Common.Model;

namespace SOLDERA.DAC.DAO
{
    /// <summary>
    /// One database connection described by a torsatra Connection: the connection string is the
    /// template of the connection type filled with the settings (see SOLDERAConnectionStringBuilder),
    /// the ADO.NET provider follows the type. Connection is null until Open and after Close.
    /// </summary>
    public class SqlSession : IDisposable
    {
        private readonly torsatra.Common.Model.Connection connectionInfo;
        private readonly Func<DbConnection> connectionFactory;

        public DbConnection Connection { get; private set; }

        /// <summary>
        /// Session on the normalize database of NormConfig.xml: the type from NDBDBA_DBConnection's
        /// ConnectionType, the settings from its Property elements (Name, Value).
        /// </summary>
        public SqlSession()
            : this(LoadNormalizeConnection())
        {
        }

        public SqlSession(torsatra.Common.Model.Connection connection)
        {
            this.connectionInfo = connection;
            this.connectionFactory = () => CreateConnection(connection);
        }

        /// <summary>
        /// Session over the connection the factory makes, for providers the connection types
        /// above do not cover.
        /// </summary>
        public SqlSession(Func<DbConnection> connectionFactory)
        {
            this.connectionFactory = connectionFactory;
        }

        public void Open()
        {
            DbConnection connection = connectionFactory();
            // Windows authentication as another account: the account's credentials are used for
            // the network logon to the server.
            if (connectionInfo != null && connectionInfo.Impersonate && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                string[] account = connectionInfo.ConnectAsUser.Split('\\');
                SafeAccessTokenHandle token;
                if (!LogonUser(account[account.Length - 1], account.Length > 1 ? account[0] : ".", connectionInfo.ConnectAsPassword, 9, 3, out token))
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }
                using (token)
                {
                    WindowsIdentity.RunImpersonated(token, connection.Open);
                }
            }
            else
            {
                connection.Open();
            }
            this.Connection = connection;
        }

        public void Close()
        {
            if (this.Connection != null)
            {
                this.Connection.Dispose();
                this.Connection = null;
            }
        }

        public void Dispose()
        {
            Close();
        }

        static torsatra.Common.Model.Connection LoadNormalizeConnection()
        {
            var connection = new torsatra.Common.Model.Connection();
            if (File.Exists(NormConfig.ConfigFile))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(NormConfig.ConfigFile);
                XmlElement element = (XmlElement)doc.SelectSingleNode("/NormConfig/Normalize/NDBDBA_DBConnection");
                if (element != null)
                {
                    connection = torsatra.Common.Model.Connection.CreateNew(element);
                }
            }
            connection.Type = NormConfig.Load().Instance.Normalize.NDBDBA_DBConnection.ConnectionType;
            return connection;
        }

        public const string OracleProviderInvariantName = "Oracle.ManagedDataAccess.Client";

        static DbConnection CreateConnection(torsatra.Common.Model.Connection connection)
        {
            switch (connection.Type)
            {
                case ConnectionType.MSSQL:
                case ConnectionType.Mssql:
                case ConnectionType.Sql_Server:
                    return new SqlConnection(Build(new SOLDERAConnectionStringBuilder(), "Data Source=${HOST};Initial Catalog=${CATALOG}", connection.Settings));
                case ConnectionType.Oracle:
                    // Oracle's managed provider, registered by its client install; where it is not
                    // installed, GetFactory throws.
                    var oracle = DbProviderFactories.GetFactory(OracleProviderInvariantName).CreateConnection();
                    oracle.ConnectionString = Build(new OracleDirectConnectionStringBuilder(), "Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=${HOST})(PORT=${PORT}))(CONNECT_DATA=(${SID_SERVICENAME}=${SID_SERVICENAME_VALUE})));User Id=${USER};Password=${PASSWORD}", connection.Settings);
                    return oracle;
                case ConnectionType.Mysql:
                    return new MySqlConnection(Build(new SOLDERAConnectionStringBuilder(), "Database=${CATALOG}", connection.Settings));
                case ConnectionType.POSTGRES:
                    return new NpgsqlConnection(Build(new SOLDERAConnectionStringBuilder(), "Database=${CATALOG};Username=${USER}", connection.Settings));
                default:
                    throw new NotSupportedException(connection.Type.ToString());
            }
        }

        static string Build(SOLDERAConnectionStringBuilder builder, string template, Dictionary<string, string> settings)
        {
            builder.SetProperties(template, settings);
            return builder.ConnectionString;
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool LogonUser(string user, string domain, string password, int logonType, int logonProvider, out SafeAccessTokenHandle token);
    }
}
