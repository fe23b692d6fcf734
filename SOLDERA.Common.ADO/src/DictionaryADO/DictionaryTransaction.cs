/*
 * A transaction type that DictionaryCommand accepts, but every member throws
 * NotImplementedException, so commit, rollback, isolation level and connection lookup are all
 * unavailable. DictionaryConnection never creates one, because its BeginDbTransaction throws.
 */
using System;
using System.Data;
using System.Data.Common;

namespace SOLDERA.Common.ADO.DictionaryADO
{
    public class DictionaryTransaction : DbTransaction
    {
        public override IsolationLevel IsolationLevel
        {
            get
            {
                throw new NotImplementedException("IsolationLevel Not Implemented");
            }
        }

        protected override DbConnection DbConnection
        {
            get
            {
                throw new NotImplementedException("DbConnection Not Implemented");
            }
        }

        public override void Commit()
        {
            throw new NotImplementedException("Commit Not Implemented");
        }

        public override void Rollback()
        {
            throw new NotImplementedException("Rollback Not Implemented");
        }
    }
}
