/*
 * Transaction type whose every member throws NotImplementedException;
 * AthenaConnection.BeginDbTransaction also throws, so this provider offers no transactional path.
 */
using System;
using System.Data;
using System.Data.Common;

namespace SOLDERA.Common.ADO.AthenaADO {
	public class AthenaTransaction: DbTransaction {

		#region public properties

		public override IsolationLevel IsolationLevel { get { throw new NotImplementedException("IsolationLevel Not Implemented"); } }
		protected override DbConnection DbConnection { get { throw new NotImplementedException("DbConnection Not Implemented"); } }

		#endregion

		#region public methods

		public override void Commit() { throw new NotImplementedException("Commit Not Implemented"); }
		public override void Rollback() { throw new NotImplementedException("Rollback Not Implemented"); }

		#endregion
	}
}
