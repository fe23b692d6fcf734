/*
 * Feeds shape commits and closes from one input into its own output boxes, keeping a fallout row
 * of the latest value per fallout shape. CommitShape records the value in that row and passes it
 * on as a non-covariant commit. CloseShape re-commits the children's fallout values covariantly
 * and then clears the fallout children. CommitSource replays the whole fallout row at the end, and
 * CloseSource runs after it. Attribute shapes are named "shape@attr".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLDERA.API.TORLENO.AbstractCollider
{
    public class PuzzleBoxShapeSource
    {
        public PuzzleBox[] OutputBoxes;
        /// <summary>
        /// Built once by the factory given to the constructor and shared by every box of this
        /// source.
        /// </summary>
        private PuzzleBoxRow falloutRow;
        /// <summary>
        /// One status map per source, passed along to every box commit next to the cluster-wide
        /// status.
        /// </summary>
        private IDictionary<string, object> sourceStatus;
        public string DEBUG_SOURCEFILE;

        public static readonly string AttriIdentifier = "@";

        public static string GetAttriName(string shapeName, string attrName)
        {
            return shapeName + AttriIdentifier + attrName;
        }
        
        public static string GetAttriBase(string attrName)
        {

            // Takes the text before the first "@", so "item@id" gives "item". A name without "@"
            // makes IndexOf return -1, and Substring throws.
            return attrName.Substring(0, attrName.IndexOf(AttriIdentifier));
        }
       
        public static bool IsAttribute(string name)
        {
            return name.Contains(AttriIdentifier);    
        }

        public PuzzleBoxShapeSource(PuzzleBox[] privateOutputBoxes, Func<PuzzleBoxRow> factorFalloutRow)
        {
            this.OutputBoxes = privateOutputBoxes;
            this.falloutRow = factorFalloutRow();
            this.sourceStatus = new Dictionary<string, object>();
        }

        private void CommitBoxes(string shape, string value, bool covariant, IDictionary<string, object> clusterStatus)
        {
            foreach (var box in OutputBoxes)
            {
                box.CommitShape(shape, value, covariant, clusterStatus, sourceStatus, falloutRow);
            }
        }

        /// <summary>
        /// The indexer adds any child that is missing, so closing can grow the fallout row.
        /// </summary>
        private void CloseInsideFallout(string shape, string[] childs)
        {
            foreach (var child in childs)
            {
                falloutRow.ShapeValueMap[child] = null as string;
            }
        }

        private void OpenInsideFallout(string shape, string value)
        {
            // Only shapes already present in the fallout row are recorded; other values go to the
            // boxes alone.
            if (falloutRow.ShapeValueMap.ContainsKey(shape))
            {
                falloutRow.ShapeValueMap[shape] = value;
            }
        }

        public void CommitShape(string shape, string value, IDictionary<string, object> clusterStatus)
        {
            OpenInsideFallout(shape, value);
            foreach (var kv in new[] { new KeyValuePair<string, string>(shape, value) })
            {
                CommitBoxes(kv.Key, kv.Value, false, clusterStatus);
            }
        }

        public void CloseShape(string shape, string[] childs, string[] falloutChilds, IDictionary<string, object> clusterStatus)
        {
            // Children are committed before CloseInsideFallout runs; the other order would send
            // null to the boxes.
            foreach (var child in childs)
            {
                if (falloutRow.ShapeValueMap.ContainsKey(child))
                {
                    CommitBoxes(child, falloutRow.ShapeValueMap[child], true, clusterStatus);
                }
            }
            CloseInsideFallout(shape, falloutChilds);
        }

        public void CommitSource(IDictionary<string, object> clusterStatus)
        {
            string[] keys;
            // Keys are copied under the lock so the loop does not enumerate a map that
            // CloseInsideFallout may extend.
            lock (falloutRow.ShapeValueMap)
            {
                keys = falloutRow.ShapeValueMap.Keys.ToArray();
            }
            foreach (var shape in keys)
            {

                CommitBoxes(shape, falloutRow.ShapeValueMap[shape], true, clusterStatus);
            }

            // After the replay, any box still reporting incomplete entries stops the close with an
            // exception.
            foreach (var box in OutputBoxes)
            {
                if (0 < box.Incompletes.Count)
                {
                    throw new ArgumentException("box not complete");
                }
            }
        }

        public void CloseSource()
        {
            foreach (var box in OutputBoxes)
            {
                // Throws when any box still holds entries in Completes, so the cluster's final
                // flush must run first.
                if (0 < box.Completes.Count)
                {
                    throw new ArgumentException("box not complete");
                }
            }
        }

    }

}
