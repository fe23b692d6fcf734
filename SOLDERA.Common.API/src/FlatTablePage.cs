/*
 * A serializable page of tabular string data: headers, rows, a count, a Next value and split-page
 * context.
 */
using System;

namespace SOLDERA.Common.API
{
    [Serializable]
    public class FlatTablePage
    {
        public long Count { get; set; }
        public string[] Headers { get; set; }
        public string Next { get; set; }
        public string[][] Rows { get; set; }
        public FlatTableSplitPageCtx SplitPageCtxExtension { get; set; }
    }
}
