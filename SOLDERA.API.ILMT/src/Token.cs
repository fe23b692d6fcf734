/*
 * Pairs a name with a dictionary from string keys to lists of MappedValue, which the constructor
 * creates empty so callers can add entries at once.
 */
using System.Collections.Generic;

namespace SOLDERA.API.ILMT
{
    public class Token
    {
        #region Fields and Properties
        public Dictionary<string,List<MappedValue>> SourceMapValueDict;
        public string Name { get; set; }
        #endregion
		public Token()
		{
			SourceMapValueDict = new Dictionary<string,List<MappedValue>>();
		}
    } 
}
