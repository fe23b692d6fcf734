/// <summary>
/// Chain relative information
/// </summary>

using System.Collections.Generic;

namespace soldera.Normalize.Encryption.Common
{
    /// <summary>
    /// FilterChain is the model class in the filter bussiness easier and more structured. By
    /// chaining the processing flow would rely on the FilterChain and hence add,remove, replace
    /// etc. manipulation will be easier to handle.
    /// </summary>
    public class FilterChain
    {
        /// <summary>
        /// List of filters. The filter chain consists of multiple Filters. Each Filter
        /// implements the data processing based on certain algorithms. The list stores all the
        /// Filters.
        /// </summary>
        private List<Filter> list;

        /// <summary>
        /// Add the Filter to the FilterChain's list. Each added Filter will be invoked based on
        /// the ascending order of the list. The first Filter has highest privilege. The result of
        /// prior Filter will be the input of the latter Filter. Like the MVC architecture, the
        /// data will be passed around in the chain.
        /// </summary>
        /// <param name="filter">
        /// The Filter to be added.
        /// </param>
        /// <returns>
        /// This FilterChain.
        /// </returns>
        public FilterChain AddFilter(Filter filter)
        {
            // The list is created lazily, so a chain with no filters added still works.
            if (list == null)
            {
                list = new List<Filter>();
            }
            // Duplicates are kept; adding the same filter twice runs it twice.
            list.Add(filter);
            // Returning this lets calls be chained, as in chain.AddFilter(a).AddFilter(b).
            return this;
        }

        /// <summary>
        /// Process is the main method of a FilterChain. The whole system relies on it.
        /// </summary>
        /// <param name="source">
        /// The string data that needs to be processed.
        /// </param>
        /// <returns>
        /// The processed data.
        /// </returns>
        public string Process(string source)
        {
            if (list == null)
            {
                list = new List<Filter>();
            }
            // Filters run in insertion order, each taking the previous output, so reordering
            // changes the result. With no filters the source, even null, comes back unchanged.
            for (int i = 0; i < list.Count; i++)
            {
                source = list[i].Filt(source);
            }
            return source;
        }

        /// <summary>
        /// Local method: To refresh the filter list.
        /// </summary>
        public void RefreshList()
        {
            this.list = null;
            // After this, Process returns its input unchanged until filters are added again.
            this.list = new List<Filter>();
        }
    }
}
