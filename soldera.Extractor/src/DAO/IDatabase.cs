/*
 * Describes a database endpoint that is set up either from an XML node or through separate setters
 * for host, port, catalog and credentials, then runs stored procedures, readers and non-query
 * commands.
 */
using System.Data;
using System.Xml;

using SOLDERA.DAC.DAO;

namespace soldera.Extractor.DAO
{
    public interface IDatabase
    {
        void ResolveConfig(XmlNode node);
        void SetUserID(string userID);
        void SetPassword(string password);
        void SetIntegratedSecurity(bool IntegratedSecurity);
        void SetHostName(string hostName);
        void SetCatalog(string catalogName);
        void SetPort(int port);
        void ExecuteStoredProcedure(string procedureName);
        IDataReader ExecuteReader(string sql);
        int ExecuteNonQuery(string commandText);
        int ExecuteNonQuery(IDbCommand command);

        /// <summary>
        /// Exposes the underlying SqlSession for code that works with the session directly.
        /// </summary>
        SqlSession GetSqlSession();
    }
}
