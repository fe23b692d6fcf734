/*
 * Turns query text shaped like "top N columns from ..." into a reader that makes up its rows, with
 * no data store involved. ExecuteDbDataReader pulls N and the comma-separated column list out of
 * CommandText. It reads the ValueInLowerCase flag from the owning DictionaryConnection's settings
 * and passes both to DictionaryDataReader through a DictionaryReaderConfig. The connection must be
 * a DictionaryConnection whose ConnectionString was set before execution, because the settings
 * come from it. Parameters, scalar and non-query execution, and Cancel all throw
 * NotImplementedException.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace SOLDERA.Common.ADO.DictionaryADO
{
    public class DictionaryCommand : DbCommand
    {
        private DbConnection connection;

        private DbTransaction transaction;

        private string commandText;

        private int commandTimeout;

        private CommandType commandType;

        protected override DbConnection DbConnection
        {
            get
            {
                return this.connection;
            }
            set
            {
                // The cast makes assigning any other DbConnection type throw InvalidCastException,
                // and ExecuteDbDataReader later relies on the connection being a
                // DictionaryConnection.
                this.connection = (DictionaryConnection)value;
            }
        }

        protected override DbTransaction DbTransaction
        {
            get
            {
                return this.transaction;
            }
            set
            {
                // Same cast rule as the connection, but this command never reads the stored
                // transaction afterwards.
                this.transaction = (DictionaryTransaction)value;
            }
        }

        public override string CommandText
        {
            get
            {
                return this.commandText;
            }
            set
            {
                this.commandText = value;
            }
        }

        public override int CommandTimeout
        {
            get
            {
                return this.commandTimeout;
            }
            set
            {
                this.commandTimeout = value;
            }
        }

        public override CommandType CommandType
        {
            get
            {
                return this.commandType;
            }
            set
            {
                this.commandType = value;
            }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get
            {
                throw new NotImplementedException("DbParameterCollection Not Implemented");
            }
        }

        public override bool DesignTimeVisible
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public override UpdateRowSource UpdatedRowSource
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public override void Cancel()
        {
            throw new NotImplementedException("Cancel Not Implemented");
        }

        public override int ExecuteNonQuery()
        {
            throw new NotImplementedException("ExecuteNonQuery Not Implemented");
        }

        public override object ExecuteScalar()
        {
            throw new NotImplementedException("ExecuteScalar Not Implemented");
        }

        /// <summary>
        /// Does nothing, unlike the other unsupported members, which throw.
        /// </summary>
        public override void Prepare()
        {

        }

        protected override DbParameter CreateDbParameter()
        {
            throw new NotImplementedException("CreateDbParameter Not Implemented");
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            // Worked example: "SELECT TOP 3 Name, Code FROM x" gives rowGeneratingSize 3 and
            // columns ["Name", "Code"], and the keywords match regardless of case.
            var sql = this.commandText;

            // Parse sql to dictionary mapping & generating size
            sql = sql.Trim();
            // Cuts at the first occurrence of "top" anywhere in the text, so an earlier word
            // containing those letters moves the cut.
            sql = sql.Substring(sql.IndexOf("top", StringComparison.OrdinalIgnoreCase) + "top".Length);
            sql = sql.Trim();
            // The count must be followed by a space, and int.Parse throws FormatException when the
            // text before that space is not a number.
            var rowGeneratingString = sql.Substring(0, sql.IndexOf(" "));
            var rowGeneratingSize = int.Parse(rowGeneratingString);
            sql = sql.Substring(rowGeneratingString.Length);
            sql = sql.Trim();
            // Needs a "from" after the column list. Without one, Substring throws on the -1 index.
            sql = sql.Substring(0, sql.IndexOf("from", StringComparison.OrdinalIgnoreCase));
            sql = sql.Trim();
            // Each comma-separated item is trimmed and kept as raw text, so "a AS b" becomes a
            // single column name.
            var columns = sql.Split(',');
            var result = columns.Select(i =>
            {
                return i.Trim();
            }).ToArray();
            // Settings stays null until the connection's ConnectionString is assigned, and in that
            // case the ContainsKey call below fails.
            var settings = ((DictionaryConnection)this.connection).Settings;
            var valueInLowerCase = false;
            // The key is looked up in lower case to match the builder's stored keys, and only the
            // exact value "1" turns lower-casing on; values such as "true" leave it off.
            if (settings.ContainsKey("ValueInLowerCase".ToLower()))
            {
                valueInLowerCase = settings["ValueInLowerCase".ToLower()] == "1";
            }
            return new DictionaryDataReader(result, new DictionaryReaderConfig()
            {
                RowGeneratingSize = rowGeneratingSize,
                ValueInLowerCase = valueInLowerCase
            });
        }
    }
}
