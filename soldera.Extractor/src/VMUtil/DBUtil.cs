/*
 * Builds SqlSession objects for Oracle and SQL Server from string settings, passing each stored
 * password through EncryptUtil.SafeRSADecode. The session builders do not open the session.
 * GetDataRows opens it only when it has no connection, and CloseSession ends it. The column
 * helpers read one cell of a returned row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SOLDERA.DAC;
using SOLDERA.DAC.DAO;
using torsatra.Common.Model;
using torsatra.Common.Util;
using System.Data.Common;
using soldera.Extractor.Util;

namespace soldera.Extractor.VMUtil
{
    public class DBUtil
    {
        /// <summary>
        /// The sidOrService argument becomes the settings key itself, so the caller chooses which
        /// key carries sidOrServiceName.
        /// </summary>
        public SqlSession GetOraConnection(string host, string sidOrService, string sidOrServiceName, string port, string userId, string userPwd)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();
            settings.Add("USER", userId);
            settings.Add("PASSWORD", EncryptUtil.SafeRSADecode(userPwd));
            settings.Add("HOST", host);
            settings.Add("PORT", port);
            // Dictionary.Add throws ArgumentException if sidOrService matches a key already added,
            // such as HOST or PORT.
            settings.Add(sidOrService, sidOrServiceName);

            Connection connection = new Connection()
            {
                Type = ConnectionType.Oracle,
                Settings = settings
            };

            SqlSession sqlsession = new SqlSession(connection);

            return sqlsession;
        }

        public SqlSession GetSqlSvrConnection(string dataSource, string port, string initialCatalog, string isWinAuth, string userId, string userPwd)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();
            // A LocalDB name such as (localdb)\MSSQLLocalDB is passed unchanged; this test runs
            // before the backslash test because such names also contain a backslash.
            if (dataSource.Trim().ToLower().StartsWith("(localdb)"))
            {
                settings["HOST"] = dataSource;
            }
            else if (dataSource.IndexOf('\\') >= 0)
            {
                // A named instance such as server\SQLEXPRESS gets the tcp: prefix but no port.
                settings["HOST"] = "tcp:" + dataSource;
            }
            else
            {
                // Otherwise the port is appended, e.g. host db01 and port 1433 give tcp:db01,1433.
                settings["HOST"] = ("tcp:" + dataSource + "," + port.ToString());
            }
            settings["CATALOG"] = initialCatalog;
            // isWinAuth arrives as a string; when it parses as true, no user name or password is
            // put into the settings.
            bool bIsWinAuth = DatabaseUtil.GetBool(isWinAuth);
            if (bIsWinAuth)
            {
                settings["Integrated Security"] = "True";
            }
            else
            {
                settings["USER"] = userId;
                settings["PASSWORD"] = EncryptUtil.SafeRSADecode(userPwd);
            }

            SqlSession sqlsession = null;
            if (bIsWinAuth)
            {
                // With Windows authentication, a non-empty userId turns on Impersonate and passes
                // that user and the decoded password as the account to connect as; an empty userId
                // leaves Impersonate false.
                Connection connection = new Connection()
                {
                    Type = ConnectionType.Mssql,
                    Settings = settings,
                    Impersonate = string.IsNullOrEmpty(userId) ? false : true,
                    ConnectAsUser = userId,
                    ConnectAsPassword = EncryptUtil.SafeRSADecode(userPwd)
                };

                sqlsession = new SqlSession(connection);
            }
            else
            {
                Connection connection = new Connection()
                {
                    Type = ConnectionType.Mssql,
                    Settings = settings
                };

                sqlsession = new SqlSession(connection);
            }

            return sqlsession;
        }

        /// <summary>
        /// 执行查询并返回数据行
        /// </summary>
        /// <param name="sqlSession"></param>
        /// <param name="sql"></param>
        public List<DataRow> GetDataRows(SqlSession sqlSession, string sql)
        {
            List<DataRow> result = new List<DataRow>();
            // A session without a connection is opened here; an existing connection is reused and
            // is not closed by this method.
            if (sqlSession.Connection == null)
            {
                sqlSession.Open();
            }
            // The result table is named Table so it can be fetched from the DataSet by that name.
            DataSet dset = DataAccessObject.ExecuteQuery(sqlSession, sql, "Table");
            DataTable dtable = dset.Tables["Table"];
            result = new List<DataRow>(dtable.Rows.OfType<DataRow>());
          
            return result;
        }

        public object GetColumnStrVal(DataRow dr, string colName) {
            // Indexing the row by name throws if the column does not exist in its table.
            return CommonUtil.GetObjTranNull<string>(dr[colName]);
        }

        public object GetColumnIntVal(DataRow dr, string colName)
        {
            return CommonUtil.GetObjTranNull<int>(dr[colName]);
        }

        public void CloseSession(SqlSession sqlSession) {
            // A null session is ignored, so this can be called even when no session was created.
            if (sqlSession != null) { sqlSession.Close(); }
        }
    }
}
