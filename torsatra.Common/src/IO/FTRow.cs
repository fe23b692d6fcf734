/*
 * Holds one row as an ordered list of string cells backed by an ArrayList. The non-generic IList
 * members cast objects to string and hand off to the typed members. A public GetEnumerator
 * returning StringEnumerator lets foreach yield strings, while the explicit IEnumerable version
 * hands out the ArrayList enumerator that StringEnumerator wraps. IsEmpty and IsNullOrEmpty define
 * the empty row that the reader and writer skip, and ToString renders the row through FTWriter as
 * a comma-separated line.
 */
using System;
using System.Collections;
using System.IO;

namespace torsatra.Common.IO
{
    /// <summary>
    /// A generic representation of a row in a text file separeted by some delimiter
    /// 
    /// FTRow encapsulted some details about how different systems represents the text 
    /// row. 
    /// 
    /// 1, FTRow 内的每个元素都是一个 string(!)
    /// </summary>
	[Serializable]
    public class FTRow: IList
    {
        /// <summary>
        /// 内部数据结构，它就是(维护顺序的数组) ArrayList
        /// </summary>
        private ArrayList m_data = new ArrayList();

        public int Add(string value)
        {
            return m_data.Add(value);
        }

        public void AddRange(string[] values)
        {
            // A null array adds nothing instead of throwing, so FTWriter.WriteRow with a null
            // array builds an empty row.
            if (values != null)
                m_data.AddRange(values);
        }

        public void Clear()
        {
            m_data.Clear();
        }

        public bool Contains(string value)
        {
            return m_data.Contains(value);
        }

        public void CopyTo(string[] array, int index)
        {
            m_data.CopyTo(array, index);
        }

        /// <summary>
        /// foreach picks this over the interface method, so loops such as those in IsEmpty and
        /// FTFormatter.Encode get typed string cells.
        /// </summary>
        public StringEnumerator GetEnumerator()
        {
            return new StringEnumerator(this);
        }

        public int IndexOf(string value)
        {
            return m_data.IndexOf(value);
        }

        public void Insert(int index, string value)
        {
            m_data.Insert(index, value);
        }

        public void Remove(string value)
        {
            m_data.Remove(value);
        }
            
        public void RemoveAt(int index)
        {
            m_data.RemoveAt(index);
        }

        public string this[int index]
        {
            get
            {
                return (string)m_data[index]; 
            }
            set
            {
                m_data[index] = value;
            }
        }

        public bool IsFixedSize
        {
            get 
            {
                return m_data.IsFixedSize; 
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return m_data.IsReadOnly;
            }
        }

        /// <summary>
        /// The object-based IList members cast to string, so a non-null value of any other type
        /// throws InvalidCastException instead of being stored.
        /// </summary>
        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                this[index] = (string)value;
            }
        }

        int IList.Add(object value)
        {
            return this.Add((string)value);
        }

        bool IList.Contains(object value)
        {
            return this.Contains((string)value);
        }

        int IList.IndexOf(object value)
        {
            return this.IndexOf((string)value);
        }

        void IList.Insert(int index, object value)
        {
            this.Insert(index, (string)value);
        }

        void IList.Remove(object value)
        {
            this.Remove((string)value);
        }

        public int Count
        {
            get
            {
                return m_data.Count;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return m_data.IsSynchronized;
            }
        }

        public object SyncRoot
        {
            get
            {
                return m_data.SyncRoot;
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            m_data.CopyTo(array, index);
        }

        /// <summary>
        /// Returns the ArrayList's own enumerator; StringEnumerator calls this method, so it must
        /// not route through the public GetEnumerator.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_data.GetEnumerator();
        }

        /// <summary>
        /// Answers whether its contents are *really* empty
        /// </summary>
        public bool IsEmpty
        {
            // True for zero cells or when every cell is null or empty; for example, the row
            // decoded from ",," with a comma delimiter.
            get
            {
                foreach (string cell in this)
                {
                    if (! string.IsNullOrEmpty(cell))
                        return false;
                }
                return true;
            }
        }

        public static bool IsNullOrEmpty(FTRow ftRow)
        {
            return (ftRow == null) || ftRow.IsEmpty;
        }

		public override string ToString()
		{
			// Always uses a comma and a double quote. The result ends with the line break from
			// WriteLine, and an empty row gives an empty string because FTWriter skips it by
			// default.
			FTFormatter ftFormatter = new FTFormatter();
			ftFormatter.Delimiter=",";
			ftFormatter.TextQualifier=@"""";
			StringWriter strWriter = new StringWriter();
			using(FTWriter writer = new FTWriter(strWriter, ftFormatter))
            {
				writer.WriteRow(this);
				// The text is read before the using block disposes the writer, which also disposes
				// the StringWriter.
				return strWriter.ToString();
			}
		}
    }

    /// <summary>
    /// Typed wrapper over the row's non-generic enumerator; only code in this assembly can create
    /// it, because its constructor is internal.
    /// </summary>
    public class StringEnumerator
    {
        internal StringEnumerator(FTRow ftRow)
        {
            m_enumerator = ((System.Collections.IEnumerable)ftRow).GetEnumerator();
        }

        private IEnumerator m_enumerator;

        public bool MoveNext()
        {
            return m_enumerator.MoveNext();
        }

        public void Reset()
        {
            m_enumerator.Reset();
        }

        public string Current
        {
            get
            {
                return (string) m_enumerator.Current;
            }
        }
    }
}
