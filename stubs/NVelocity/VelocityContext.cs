// Stands in for NVelocity.VelocityContext of the NVelocity template library (not served by any
// package registry): the named values a template reads with $name and writes with #set.
using System.Collections.Generic;

namespace NVelocity
{
    public class VelocityContext
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object Put(string key, object value)
        {
            object old = Get(key);
            values[key] = value;
            return old;
        }

        internal object Get(string key)
        {
            object value;
            return values.TryGetValue(key, out value) ? value : null;
        }
    }
}
