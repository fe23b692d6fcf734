/*
 * Exposes an AthenaDataReader as a non-generic enumerator: Current, MoveNext and Reset each pass
 * through to the enumerator that the reader's CurrentDataReader returns when the call is made.
 */
using System.Collections.Generic;

namespace SOLDERA.Common.ADO.AthenaADO
{
    public class AthenaDataReaderEnumerator : System.Collections.IEnumerator
    {
        private AthenaDataReader reader;

        public AthenaDataReaderEnumerator(AthenaDataReader reader)
        {
            this.reader = reader;
        }

        /// <summary>
        /// Calls GetEnumerator on every access, so which enumerator each member reaches depends on
        /// the reader's CurrentDataReader at that moment.
        /// </summary>
        private System.Collections.IEnumerator CurrentEnumerator
        {
            get
            {
                return this.reader.CurrentDataReader.GetEnumerator();
            }
        }
        #region IEnumerator Members

        public object Current
        {
            get
            {
                return this.CurrentEnumerator.Current;
            }
        }

        public bool MoveNext()
        {
            return this.CurrentEnumerator.MoveNext();
        }

        public void Reset()
        {
            this.CurrentEnumerator.Reset();
        }

        #endregion
    }
}
