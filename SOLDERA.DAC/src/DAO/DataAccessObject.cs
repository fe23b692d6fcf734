/*
 * Runs SQL text on the connection a SqlSession holds, so the session must be opened first. The
 * non-query, scalar and query helpers each make their own command from the text and dispose it
 * after use. The query overloads load the whole result into a new DataSet. ExecuteReader instead
 * takes a command the caller built and hands back an open reader, which the caller must dispose.
 */
using System.Data;

namespace SOLDERA.DAC.DAO
{
    /// <summary>
    /// Runs SQL on the open connection of a SqlSession.
    /// </summary>
    public static class DataAccessObject
    {
        public static int ExecuteNonQuery(SqlSession session, string sql)
        {
            using (IDbCommand command = CreateCommand(session, sql))
            {
                return command.ExecuteNonQuery();
            }
        }

        public static object ExecuteScalar(SqlSession session, string sql)
        {
            using (IDbCommand command = CreateCommand(session, sql))
            {
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// The result table is named "Table".
        /// </summary>
        public static DataSet ExecuteQuery(SqlSession session, string sql)
        {
            return ExecuteQuery(session, sql, "Table");
        }

        /// <summary>
        /// The result set is loaded into a DataSet as a table with the given name.
        /// </summary>
        public static DataSet ExecuteQuery(SqlSession session, string sql, string tableName)
        {
            DataSet dataSet = new DataSet();
            using (IDbCommand command = CreateCommand(session, sql))
            using (IDataReader reader = command.ExecuteReader())
            {
                // The reader is read to the end and closed before the DataSet is returned, so
                // nothing stays bound to the connection.
                dataSet.Load(reader, LoadOption.OverwriteChanges, tableName);
            }
            return dataSet;
        }

        /// <summary>
        /// The command is pointed at the session's connection here; the caller owns both the
        /// command and the returned reader.
        /// </summary>
        public static IDataReader ExecuteReader(SqlSession session, IDbCommand command)
        {
            command.Connection = session.Connection;
            return command.ExecuteReader();
        }

        /// <summary>
        /// The text is run exactly as given; no parameters are added.
        /// </summary>
        static IDbCommand CreateCommand(SqlSession session, string sql)
        {
            IDbCommand command = session.Connection.CreateCommand();
            command.CommandText = sql;
            return command;
        }
    }
}
