using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLDERA.Common.API
{
    /// <summary>
    /// Flat table split page context
    /// </summary>
    public class FlatTableSplitPageCtx
    {
        public Dictionary<string, string> QueryKeys { get; set; }

        /// <summary>
        /// The key is the Column_key of flat table
        /// </summary>
        public Dictionary<string, FlatTablePage> SplitPages { get; set; }



        /// <summary>
        /// Row referring indexer
        /// Know relative row indexer of all related models.
        /// ie: the table is containing 4 tables: INTF, IP. PORT, MAC. One IP belongs to multiple Ports, one port belongs to multi-interface.
        /// This dictinary will looks like:
        /// [row# for IP] --> {INTF#, PORT#, MAC#}
        /// ....
        /// [row# for INTF] --> {IP#, PORT#, MAC#}
        /// </summary>
        public Dictionary<string, Dictionary<string, int[]>> RowRefIndexer { get; set; }

        /// <summary>
        /// Split keys are inverted dictionary of query keys
        /// </summary>
        public Dictionary<string, string> SplitKeys
        {
            get
            {
                // Built again from QueryKeys on every read, so edits to the result are lost. Both
                // sides are upper-cased, so two query values that differ only in case collide and
                // ToDictionary throws ArgumentException; a null value or key throws too.
                return QueryKeys.ToDictionary(i => i.Value.ToUpper(), i => i.Key.ToUpper());
            }
        }

        /// <summary>
        /// All three collections start empty rather than null, so SplitKeys and lookups work before
        /// anything is added.
        /// </summary>
        public FlatTableSplitPageCtx()
        {
            QueryKeys = new Dictionary<string, string>();
            SplitPages = new Dictionary<string, FlatTablePage>();
            RowRefIndexer = new Dictionary<string, Dictionary<string, int[]>>();
        }
    }
}
