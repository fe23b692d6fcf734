using System;
using System.Collections.Generic;
using System.Linq;
using torsatra.Common.Util;

namespace torsatra.Common.Model
{
    /// <summary>
    /// Ordered list of key/value entries; keys are unique and compared without regard to case,
    /// and setting an existing key replaces its value in place.
    /// </summary>
    public class DataItem
    {
        private List<DataItemEntry> entries = new List<DataItemEntry>();

        public int Count
        {
            get { return entries.Count; }
        }

        public DataItemEntry this[int index]
        {
            get { return entries[index]; }
        }

        private DataItemEntry Find(string key)
        {
            return entries.FirstOrDefault(i => string.Equals(i.Key, key, StringComparison.OrdinalIgnoreCase));
        }

        public void SetData(string key, object value)
        {
            var entry = Find(key);
            if (entry == null)
            {
                entries.Add(new DataItemEntry(key, value));
            }
            else
            {
                entry.Value = value;
            }
        }

        public bool ContainsKey(string key)
        {
            return Find(key) != null;
        }

        /// <summary>
        /// The value under key converted to T (CommonUtil.GetObjTranNull); a missing key gives
        /// what a null value gives.
        /// </summary>
        public T GetValByKey<T>(string key)
        {
            var entry = Find(key);
            return CommonUtil.GetObjTranNull<T>(entry == null ? null : entry.Value);
        }

        public string[] DataKeyToArray()
        {
            return entries.Select(i => i.Key).ToArray();
        }
    }

    public class DataItemEntry
    {
        public string Key { get; private set; }
        public object Value { get; set; }

        public DataItemEntry(string key, object value)
        {
            Key = key;
            Value = value;
        }

        public T GetValue<T>()
        {
            return CommonUtil.GetObjTranNull<T>(Value);
        }
    }
}
