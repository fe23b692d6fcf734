/*
 * Holds parsed connection-string settings for the dictionary provider and hands out
 * DictionaryCommand instances bound to itself. Setting ConnectionString parses it with
 * DbConnectionStringBuilder and rebuilds the Settings dictionary. Commands read options such as
 * ValueInLowerCase from those settings, and Database reads from them too. Open and Close only
 * change the State value and open no external resource. Transactions, ChangeDatabase, DataSource
 * and ServerVersion throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace SOLDERA.Common.ADO.DictionaryADO
{
    public class DictionaryConnection : DbConnection
    {
        private string connectionString;
        /// <summary>
        /// Null until ConnectionString is first set, then replaced wholesale on each assignment, so
        /// a key missing from the new string is gone.
        /// </summary>
        private Dictionary<string, string> settings;
        private ConnectionState state;

        public override string ConnectionString
        {
            get { return this.connectionString; }
            set
            {
                this.connectionString = value;
                var connectionStringBuilder = new DbConnectionStringBuilder();
                try
                {
                    connectionStringBuilder.ConnectionString = this.connectionString;
                }
                catch(Exception ex)
                {
                    // Keeps the builder's parse error as the inner exception and adds the rejected
                    // string to the message.
                    throw new Exception("connectionString parse error. " + this.connectionString, ex);
                }
                // Builds one entry per builder key, with each value cast to string.
                settings = connectionStringBuilder.Keys.Cast<string>()
                            .ToDictionary(i => i, i => ((string)(connectionStringBuilder[i])));
            }
        }

        public Dictionary<string, string> Settings
        {
            get
            {
                return this.settings;
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException when the connection string had no Database entry.
        /// </summary>
        public override string Database
        {
            get
            {
                // DbConnectionStringBuilder lower-cases its keys, so a "Database" entry from the
                // connection string is stored as "database".
                return this.settings["Database".ToLower()];
            }
        }

        public override ConnectionState State
        {
            get { return this.state; }
        }

        public override string DataSource
        {
            get
            {
                throw new NotImplementedException("DataSource Not Implemented");
            }
        }

        public override string ServerVersion
        {
            get
            {
                throw new NotImplementedException("ServerVersion Not Implemented");
            }
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotImplementedException("ChangeDatabase Not Implemented");
        }
        public override void Close()
        {
            this.state = ConnectionState.Closed;
        }
        public override void Open()
        {
            // Connecting is overwritten at once, so State only ever reads Closed (the enum's zero
            // value, seen before the first Open) or Open.
            this.state = ConnectionState.Connecting;
            this.state = ConnectionState.Open;
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new NotImplementedException("BeginDbTransaction Not Implemented");
        }

        protected override DbCommand CreateDbCommand()
        {
            // The assignment passes through DictionaryCommand's casting setter, which a
            // DictionaryConnection always satisfies.
            return new DictionaryCommand()
            {
                Connection = this
            };
        }
    }
}
