/*
 * Assembles table rows from a stream of shape values and hands them out in batches. A cluster
 * passes each shape to a source. The source updates its fallout row of remembered values and
 * commits the shape to each of its boxes, and a box writes it into its newest open row, splitting
 * off a new row when that shape is already filled there. Closing a shape replays the remembered
 * child values covariantly into every open row. A row with every shape committed passes the mutex
 * check, the optional row director and the cluster-wide duplicate-key check into the completes.
 * CloseCluster must come last: it fills the open rows, drains all completes and checks that
 * nothing is left.
 */
#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using SOLDERA.Common.API.StreamAdapter.StatementUp;

#endregion

namespace SOLDERA.Common.API.StreamAdapter.AbstractCollider
{
    /// <summary>
    /// The row-assembly box of one table for one source: shapes are committed into the open
    /// (incomplete) rows, a row that has every shape committed is directed and moves to the
    /// completes, from where OutGoing hands rows on in batches.
    /// </summary>
    public class PuzzleBox
    {
        #region Delegate

        /// <summary>
        /// Callback handed to the shape director; it commits a shape through CommitRows with the
        /// current call's covariance and statuses, bypassing the director and the kept-in-row
        /// check.
        /// </summary>
        public delegate void DirectorCommitShape(string shape, string value);

        /// <summary>
        /// Callback handed to the shape director; it runs CompleteRow on the given row with the
        /// current statuses.
        /// </summary>
        public delegate void DirectorCompleteRow(PuzzleBoxRow row);

        /// <summary>
        /// Decides per shape what CommitShape does next; it may also commit shapes or complete rows
        /// itself through the two callbacks.
        /// </summary>
        public delegate ShapeRouting ShapeDirector(PuzzleBox box, IDictionary<string, object> clusterStatus,
            IDictionary<string, object> sourceStatus, PuzzleBoxRow falloutRow, DirectorCommitShape commitShape,
            DirectorCompleteRow completeRow, bool covariant, string shape, string value);

        /// <summary>
        /// Maps one completed row to the rows actually stored; it may return several rows or none,
        /// and each returned row is then checked for duplicate keys.
        /// </summary>
        public delegate PuzzleBoxRow[] RowDirector(PuzzleBoxRow row, PuzzleBox box, IDictionary<string, object> clusterStatus,
            IDictionary<string, object> sourceStatus, PuzzleBoxRow falloutRow);

        public enum ShapeRouting
        {
            /// <summary>
            /// Go on with the normal commit, provided the shape is kept in the row.
            /// </summary>
            CommitShape,
            /// <summary>
            /// Stop; nothing more is done with this shape.
            /// </summary>
            SkipShape,
            /// <summary>
            /// Discard every open row and stop; completed rows are kept.
            /// </summary>
            CollapseRows
        }

        #endregion

        /// <summary>
        /// Prefixes keep the entries of this class apart from other keys in the shared status
        /// dictionaries.
        /// </summary>
        private const string MutexStatusPrefix = "@@@ShapeMutex@";
        private const string ClusterKeyStatusPrefix = "@@@ClusterShapeKey@";

        public readonly string BoxName;
        public readonly string[] RowShapes;
        /// <summary>
        /// Every shape the box takes, mapped to whether it is kept in the row.
        /// </summary>
        public readonly IDictionary<string, bool> shapeOptionsMap;
        /// <summary>
        /// Values every new row starts with: the source's variables (@SrcUriIndex...) and the
        /// "@@@"-shapes, both only where they are columns of the row.
        /// </summary>
        public readonly IDictionary<string, string> shapeEnviVariableMap;
        /// <summary>
        /// Open rows in creation order; non-covariant values go only to the last one. Guarded by
        /// locking the list itself.
        /// </summary>
        public readonly List<PuzzleBoxRow> Incompletes = new List<PuzzleBoxRow>();
        /// <summary>
        /// Rows waiting to be handed on by OutGoing, oldest first; also guarded by locking the
        /// list.
        /// </summary>
        public readonly List<PuzzleBoxRow> Completes = new List<PuzzleBoxRow>();
        /// <summary>
        /// Shape to default value; a default is written into each new row but does not count the
        /// shape as committed.
        /// </summary>
        private readonly IDictionary<string, string> defaultValueMap;
        /// <summary>
        /// Source shape to key name; the values of these shapes form the row's duplicate key.
        /// </summary>
        private readonly IDictionary<string, string> clusterShapeKeyNameMap;
        /// <summary>
        /// Shape to mutex name; a non-empty value of such a shape lets this box claim the mutex for
        /// its source.
        /// </summary>
        private readonly IDictionary<string, string> clusterShapeMutexNameMap;
        /// <summary>
        /// Read per mutex name: a mutex missing here or sized below 2 never blocks any box.
        /// </summary>
        private readonly IDictionary<string, int> distinctShapeSizeMap;
        private readonly ShapeDirector shapeDirector;
        private readonly RowDirector rowDirector;

        public PuzzleBox(string boxName, string[] shapes, string[] rowShapes, IDictionary<string, string> enviVariableMap,
            IDictionary<string, string> defaultValueMap, IDictionary<string, string> clusterShapeKeyNameMap,
            IDictionary<string, string> clusterShapeMutexNameMap, IDictionary<string, int> distinctShapeSizeMap,
            ShapeDirector shapeDirector, RowDirector rowDirector)
        {
            BoxName = boxName;
            RowShapes = rowShapes;
            // Shapes must be distinct, since ToDictionary throws on a repeated key; shapes outside
            // rowShapes are still accepted, but only the shape director sees them.
            shapeOptionsMap = shapes.ToDictionary(shape => shape, shape => rowShapes.Contains(shape));
            shapeEnviVariableMap = enviVariableMap.Where(item => rowShapes.Contains(item.Key))
                .ToDictionary(item => item.Key, item => item.Value);
            this.defaultValueMap = defaultValueMap;
            this.clusterShapeKeyNameMap = clusterShapeKeyNameMap;
            this.clusterShapeMutexNameMap = clusterShapeMutexNameMap;
            this.distinctShapeSizeMap = distinctShapeSizeMap;
            this.shapeDirector = shapeDirector;
            this.rowDirector = rowDirector;
        }

        #region Static helpers

        /// <summary>
        /// Source shape to ClusterShapeKeyName, for the fields of the table that name one.
        /// </summary>
        public static IDictionary<string, string> FactorClusterShapeKeyNameMap(TableMapConfig table)
        {
            lock (table)
            {
                // When several fields share a source, the key name of the first one wins.
                return table.Fields
                    .Where(field => !string.IsNullOrEmpty(field.Source) && !string.IsNullOrEmpty(field.ClusterShapeKeyName))
                    .GroupBy(field => field.Source)
                    .ToDictionary(group => group.Key, group => group.First().ClusterShapeKeyName);
            }
        }

        /// <summary>
        /// The values of the key shapes make the row's key; a key already met within the cluster
        /// (under the same key names) is a duplicate. A table with no key shapes has no duplicates.
        /// </summary>
        public static bool IsDuplicateByKey(IDictionary<string, object> clusterStatus,
            IDictionary<string, string> clusterShapeKeyNameMap, IDictionary<string, string> shapeValueMap)
        {
            if (clusterShapeKeyNameMap.Count == 0) return false;
            // Sorting by key name, then shape, gives the same status key and value order whatever
            // the dictionary's order; e.g. {B->"k", A->"k"} always yields A then B.
            var keyShapes = clusterShapeKeyNameMap.OrderBy(item => item.Value).ThenBy(item => item.Key).ToArray();
            var statusKey = ClusterKeyStatusPrefix + string.Join("@", keyShapes.Select(item => item.Value));
            string key;
            lock (shapeValueMap)
            {
                // A shape absent from the row contributes null, which string.Join writes as empty,
                // so an absent value and an empty value give the same key; e.g. A="1", B="x" gives
                // "1$^&x".
                key = string.Join("$^&", keyShapes.Select(item => shapeValueMap.ContainsKey(item.Key) ? shapeValueMap[item.Key] : null));
            }
            HashSet<string> keys;
            lock (clusterStatus)
            {
                // The set is created on first use and shared by every box whose key shapes carry
                // the same key names, so such tables detect duplicates across the whole cluster.
                if (!clusterStatus.ContainsKey(statusKey))
                    clusterStatus.Add(statusKey, new HashSet<string>());
                keys = (HashSet<string>) clusterStatus[statusKey];
            }
            lock (keys)
            {
                // HashSet.Add returns false for a key already present, which makes the row a
                // duplicate.
                return !keys.Add(key);
            }
        }

        /// <summary>
        /// Fills the shapes of the row not yet committed with the values remembered in the fallout
        /// row; committed values stay.
        /// </summary>
        public static void CombineWithFallout(PuzzleBoxRow row, PuzzleBoxRow falloutRow)
        {
            KeyValuePair<string, string>[] fallouts;
            lock (falloutRow.ShapeValueMap)
            {
                // A snapshot is taken under the lock so the loop does not enumerate the live map.
                fallouts = falloutRow.ShapeValueMap.ToArray();
            }
            foreach (var fallout in fallouts)
            {
                // WriteValue without overwrite keeps values already committed; for a shape with a
                // default, the default stays and the shape only counts as committed.
                if (row.IsShapeInRange(fallout.Key))
                    row.WriteValue(fallout.Key, fallout.Value, false);
            }
        }

        #endregion

        /// <summary>
        /// The shape director (if any) decides first; a shape kept in the row then goes to the
        /// newest open row (or a new one) when not covariant, and to every open row when covariant
        /// (remembered parent values, which never start a row).
        /// </summary>
        public void CommitShape(string shape, string value, bool covariant, IDictionary<string, object> clusterStatus,
            IDictionary<string, object> sourceStatus, PuzzleBoxRow falloutRow)
        {
            // Shapes the box does not take are ignored before any mutex or director work.
            if (!shapeOptionsMap.ContainsKey(shape))
                return;
            // Only non-empty values claim a mutex, so the first mutex shape of the source to carry
            // a value decides which box owns it.
            if (!string.IsNullOrEmpty(value) && clusterShapeMutexNameMap.ContainsKey(shape))
                SwingMutex(clusterShapeMutexNameMap[shape], sourceStatus);
            if (shapeDirector != null)
            {
                var routing = shapeDirector(this, clusterStatus, sourceStatus, falloutRow,
                    (directShape, directValue) => CommitRows(directShape, directValue, covariant, clusterStatus, sourceStatus, falloutRow),
                    row => CompleteRow(row, clusterStatus, sourceStatus, falloutRow),
                    covariant, shape, value);
                if (routing == ShapeRouting.SkipShape)
                    return;
                if (routing == ShapeRouting.CollapseRows)
                {
                    lock (Incompletes)
                        Incompletes.Clear();
                    return;
                }
            }
            // Shapes mapped to false reach only the director and are never written into rows.
            if (shapeOptionsMap[shape])
                CommitRows(shape, value, covariant, clusterStatus, sourceStatus, falloutRow);
        }

        private void CommitRows(string shape, string value, bool covariant, IDictionary<string, object> clusterStatus,
            IDictionary<string, object> sourceStatus, PuzzleBoxRow falloutRow)
        {
            PuzzleBoxRow[] completes;
            lock (Incompletes)
            {
                lock (shapeEnviVariableMap)
                {
                    PuzzleBoxRow newRow;
                    // Covariant values only fill shapes not yet committed in the open rows; they
                    // never start or split a row, so newRow stays null here.
                    if (covariant)
                    {
                        foreach (var row in Incompletes)
                            row.CommitShape(shape, value, shapeEnviVariableMap, true, out newRow);
                    }
                    else
                    {
                        // The first non-covariant value starts a row seeded with the environment
                        // values, which count as committed at once.
                        if (Incompletes.Count == 0)
                        {
                            var row = new PuzzleBoxRow(RowShapes, defaultValueMap);
                            foreach (var vshape in shapeEnviVariableMap.Keys)
                                row.WriteValue(vshape, shapeEnviVariableMap[vshape], false);
                            Incompletes.Add(row);
                        }
                        // If the shape is already committed in the newest row, that row stays as
                        // it is and a new row carrying the value is returned and appended. For
                        // example, with A="1" committed, committing A="2" opens a second row, and
                        // later values go to that row.
                        Incompletes[Incompletes.Count - 1].CommitShape(shape, value, shapeEnviVariableMap, false, out newRow);
                        if (newRow != null)
                            Incompletes.Add(newRow);
                    }
                }
                // Complete rows are found under the lock; CompleteRow runs after the lock is
                // released and removes each row again under its own lock.
                completes = Incompletes.Where(row => row.IsComplete()).ToArray();
            }
            foreach (var row in completes)
                CompleteRow(row, clusterStatus, sourceStatus, falloutRow);
        }

        /// <summary>
        /// Takes the row out of the open rows and, unless a shared mutex swung to another box of the
        /// source, passes it through the row director; rows whose cluster key was met before are
        /// dropped.
        /// </summary>
        private void CompleteRow(PuzzleBoxRow row, IDictionary<string, object> clusterStatus,
            IDictionary<string, object> sourceStatus, PuzzleBoxRow falloutRow)
        {
            lock (Incompletes)
                Incompletes.Remove(row);
            // Distinct mutex names are checked in turn, and Any stops at the first one held by
            // another box. SwingMutex also claims any free mutex for this box. A row refused here
            // has already left the open rows and is dropped.
            if (clusterShapeMutexNameMap.Values.Distinct().Any(mutex => !SwingMutex(mutex, sourceStatus)))
                return;
            // With no row director, the row itself is the only result.
            var rows = rowDirector == null ? new[] {row} : rowDirector(row, this, clusterStatus, sourceStatus, falloutRow);
            foreach (var directed in rows)
            {
                if (IsDuplicateByKey(clusterStatus, clusterShapeKeyNameMap, directed.ShapeValueMap))
                    continue;
                lock (Completes)
                    Completes.Add(directed);
            }
        }

        /// <summary>
        /// Tables sharing a ClusterShapeMutexName stand for one another within a source: the first
        /// box to meet the mutex takes it, and only that box gives rows. Returns whether this box
        /// holds the mutex.
        /// </summary>
        private bool SwingMutex(string mutex, IDictionary<string, object> sourceStatus)
        {
            // Only a mutex with at least two distinct shapes can make boxes exclude one another.
            if (!distinctShapeSizeMap.ContainsKey(mutex) || distinctShapeSizeMap[mutex] < 2)
                return true;
            ShapeMutexCounter counter;
            // The counter lives in the source's status, so each source settles its mutexes
            // independently of the other sources.
            lock (sourceStatus)
            {
                if (!sourceStatus.ContainsKey(MutexStatusPrefix + mutex))
                    sourceStatus.Add(MutexStatusPrefix + mutex, new ShapeMutexCounter());
                counter = (ShapeMutexCounter) sourceStatus[MutexStatusPrefix + mutex];
            }
            lock (counter)
            {
                // The first caller wins, and later calls from other boxes get false.
                if (counter.MutexSwingTo == null)
                    counter.MutexSwingTo = BoxName;
                return counter.MutexSwingTo == BoxName;
            }
        }

        /// <summary>
        /// Hands on size completed rows (all of them when size is 0) and tells how many stay;
        /// false, with no rows, when fewer than size (or none) are there.
        /// </summary>
        public bool OutGoing(int size, out PuzzleBoxRow[] rows, out int leftOff)
        {
            lock (Completes)
            {
                var count = Completes.Count;
                // A partial batch is held back; for example, with 7 rows and size 3, calls return
                // 3 (4 left), then 3 (1 left), then false with leftOff 1.
                if (count == 0 || count < size)
                {
                    rows = new PuzzleBoxRow[0];
                    leftOff = count;
                    return false;
                }
                // A size of 0 or below takes everything at once.
                var take = size <= 0 ? count : size;
                rows = Completes.GetRange(0, take).ToArray();
                Completes.RemoveRange(0, take);
                leftOff = Completes.Count;
                return true;
            }
        }
    }

    /// <summary>
    /// One row being assembled: values per shape, which shapes are committed, and counts of both.
    /// The row is complete when the commit count reaches the number of shapes.
    /// </summary>
    public class PuzzleBoxRow
    {
        /// <summary>
        /// Null marks a shape with no value yet.
        /// </summary>
        public const string Transparent = default(string);
        /// <summary>
        /// Guarded by locking the map itself where the code takes locks; it may also hold keys from
        /// the default map.
        /// </summary>
        public IDictionary<string, string> ShapeValueMap;
        private readonly string[] shapes;
        private readonly IDictionary<string, string> defaultValueMap;

        private IDictionary<string, bool> valueCommitedMap = new Dictionary<string, bool>();
        /// <summary>
        /// Fixed at construction from the shape list, before any default is written.
        /// </summary>
        private int ShapeCount;
        /// <summary>
        /// Grows when a shape is first committed; CommitShape throws if it passes ShapeCount.
        /// </summary>
        private int CommitCount;

        public PuzzleBoxRow(string[] shapes, IDictionary<string, string> defaultValueMap)
        {
            this.shapes = shapes;
            this.defaultValueMap = defaultValueMap;
            // Repeated shapes make ToDictionary throw.
            ShapeValueMap = shapes.ToDictionary(shape => shape, shape => Transparent);
            ShapeCount = ShapeValueMap.Count;
            // Defaults fill values but mark nothing as committed, so a shape with a default still
            // has to be committed to count.
            foreach (var shape in defaultValueMap.Keys) WriteDefault(shape);
        }

        private bool IsShapeInDefault(string shape)
        {
            return defaultValueMap.ContainsKey(shape);
        }

        private void WriteDefault(string shape)
        {
            ShapeValueMap[shape] = defaultValueMap[shape];
        }

        private bool IsShapeCommited(string shape)
        {
            return valueCommitedMap.ContainsKey(shape) && valueCommitedMap[shape];
        }

        public void WriteValue(string shape, string value, bool isOverwrite)
        {
            // Shapes with a default take a separate path that keeps the default unless asked to
            // overwrite.
            if (IsShapeInDefault(shape))
            {
                // An overwrite replaces the default with the given value and counts the shape as
                // committed.
                if (isOverwrite)
                {
                    ShapeValueMap[shape] = value;
                    CommitCount++;
                    valueCommitedMap[shape] = true;
                }
                else
                {
                    // Without overwrite, the default value is kept and the shape only counts as
                    // committed. For example, with default "N/A", WriteValue(s, "x", false) leaves
                    // "N/A" and adds one to CommitCount.
                    if (valueCommitedMap.ContainsKey(shape) && valueCommitedMap[shape]) return;
                    CommitCount++;
                    valueCommitedMap[shape] = true;
                }
                return;
            }
            lock (valueCommitedMap)
            {
                lock (ShapeValueMap)
                {
                    // For other shapes the first write wins; later writes change the value only
                    // with overwrite and never count twice.
                    if (valueCommitedMap.ContainsKey(shape) && valueCommitedMap[shape])
                    {
                        if (isOverwrite)
                            ShapeValueMap[shape] = value;
                        return;
                    }
                    ShapeValueMap[shape] = value;
                    CommitCount++;
                    valueCommitedMap[shape] = true;
                }
            }
        }

        public bool IsShapeInRange(string shape)
        {
            return ShapeValueMap.ContainsKey(shape);
        }

        public bool CommitShape(string shape, string value, IDictionary<string, string> shapeEnviVariableMap, bool covariant, out PuzzleBoxRow newRow)
        {
            newRow = null;
            // Returns false only for a shape outside the row; every other path returns true.
            if (!IsShapeInRange(shape))
            {
                return false;
            }
            var commited = IsShapeCommited(shape);
            if (!commited)
            {
                // Covariant commits fill only shapes not yet committed and never overwrite a
                // default, since the overwrite flag is false here.
                if (covariant)
                    WriteValue(shape, value, IsShapeInDefault(shape) && !covariant);
            }
            // A repeated non-covariant value starts the next row instead of replacing the
            // committed value.
            if (commited && !covariant)
            {
                //factor new row
                Changeable changableNewRow = new Changeable();
                // The new row is seeded with the environment values, the same way CommitRows seeds
                // a first row.
                PuzzleBoxRow newRow0 = new PuzzleBoxRow(shapes, defaultValueMap);
                changableNewRow.Value = newRow0;
                foreach (var vshape in shapeEnviVariableMap.Keys)
                    newRow0.WriteValue(vshape, shapeEnviVariableMap[vshape], false);
                //commit again from this new row (avoid stack-over-flow)
                PuzzleBoxRow ignoreRow;
                // The value is fresh in the new row and is simply written. If the shape is itself
                // an environment shape already seeded there, the nested call would split again,
                // and that case throws.
                newRow0.CommitShape(shape, value, shapeEnviVariableMap, covariant, out ignoreRow);
                if (ignoreRow != null)
                    throw new ArgumentException("generations should not factory at the same time");
                newRow = (PuzzleBoxRow) changableNewRow.Value;
                return true;

            }
            // A first non-covariant commit overwrites a default with the incoming value; shapes
            // without a default are written as their first value.
            if (!commited && !covariant)
                WriteValue(shape, value, IsShapeInDefault(shape) && !covariant);
            // Guards the invariant that commits never outnumber shapes, which IsComplete relies
            // on.
            if (ShapeCount < CommitCount)
                throw new ArgumentException("commit count should not greater than shape count");
            return true;

        }

        public bool IsComplete()
        {
            return ShapeCount == CommitCount;
        }

        /// <summary>
        /// The copy shares the default map and carries over values, counts and the committed
        /// flags, so a shape already committed in the original is not counted again in the copy.
        /// </summary>
        public PuzzleBoxRow Clone()
        {
            // The constructor writes the defaults, and the copy below then replaces every value
            // with the original's.
            var puzzleBoxRow = new PuzzleBoxRow(ShapeValueMap.Keys.ToArray(), defaultValueMap);
            foreach (var shape in ShapeValueMap.Keys)
                puzzleBoxRow.ShapeValueMap[shape] = ShapeValueMap[shape];
            puzzleBoxRow.ShapeCount = ShapeCount;
            puzzleBoxRow.CommitCount = CommitCount;
            puzzleBoxRow.valueCommitedMap = new Dictionary<string, bool>(valueCommitedMap);
            return puzzleBoxRow;
        }




    }

    /// <summary>
    /// Feeds one input source's shapes into its boxes. It keeps a fallout row of remembered values
    /// to replay covariantly, and a status dictionary shared by its boxes for mutex owners.
    /// </summary>
    public class PuzzleBoxShapeSource
    {
        public static readonly string AttriIdentifier = "@";
        public PuzzleBox[] OutputBoxes;
        /// <summary>
        /// Holds remembered values; only the shapes the factory placed in it are updated by new
        /// commits.
        /// </summary>
        private readonly PuzzleBoxRow falloutRow;
        /// <summary>
        /// Per-source status; the boxes of this source use it to record which box took each mutex.
        /// </summary>
        private IDictionary<string, object> sourceStatus;
        public string DEBUG_SOURCEFILE;


        public static string GetAttriName(string shapeName, string attrName)
        {
            return shapeName + AttriIdentifier + attrName;
        }

        public static string GetAttriBase(string name)
        {
            // The name must contain the identifier; otherwise IndexOf gives -1 and Substring
            // throws.
            return name.Substring(0, name.IndexOf(AttriIdentifier));
        }

        public static bool IsAttribute(string name)
        {
            return name.Contains(AttriIdentifier);
        }

        public PuzzleBoxShapeSource(PuzzleBox[] privateOutputBoxes, Func<PuzzleBoxRow> factorFalloutRow)
        {
            OutputBoxes = privateOutputBoxes;
            falloutRow = factorFalloutRow();
            sourceStatus = new Dictionary<string, object>();
        }

        private void CommitBoxes(string shape, string value, bool covariant, IDictionary<string, object> clusterStatus)
        {
            foreach (var puzzleBox in OutputBoxes)
            {
                // Every box of the source sees the same fallout row and source status.
                puzzleBox.CommitShape(shape, value, covariant, clusterStatus, sourceStatus, falloutRow);
            }
        }

        private void CloseInsideFallout(string shape, string[] childs)
        {
            foreach (var child in childs)
                falloutRow.ShapeValueMap[child] = null;
        }

        private void OpenInsideFallout(string shape, string value)
        {
            // Shapes not already tracked in the fallout row are not remembered.
            if (falloutRow.ShapeValueMap.ContainsKey(shape))
            {
                falloutRow.ShapeValueMap[shape] = value;
            }

        }

        public void CommitShape(string shape, string value, IDictionary<string, object> clusterStatus)
        {
            //user value overrite fallout
            OpenInsideFallout(shape, value);
            // Exactly one non-covariant commit is made to each box.
            foreach (var shapeValue in new[] {new KeyValuePair<string, string>(shape, value)})
                CommitBoxes(shapeValue.Key, shapeValue.Value, false, clusterStatus);
        }

        public void CloseShape(string shape, string[] childs, string[] falloutChilds, IDictionary<string, object> clusterStatus)
        {
            //fallout open
            foreach (var child in childs)
            {
                // Remembered child values are replayed covariantly, filling shapes still missing
                // in every open row of each box.
                if (falloutRow.ShapeValueMap.ContainsKey(child))
                    CommitBoxes(child, falloutRow.ShapeValueMap[child], true, clusterStatus);
            }
            //fallout close
            CloseInsideFallout(shape, falloutChilds);
        }

        public void CommitSource(IDictionary<string, object> clusterStatus)
        {
            string[] falloutKeys;
            lock(falloutRow.ShapeValueMap)
                falloutKeys = falloutRow.ShapeValueMap.Keys.ToArray();
            // Every remembered value is replayed covariantly, so open rows that now have every
            // shape complete.
            foreach (var shape in falloutKeys)
                CommitBoxes(shape, falloutRow.ShapeValueMap[shape], true, clusterStatus);


            foreach (var box in OutputBoxes)
            {
                // Any row still open after the replay means missing shapes, and the source refuses
                // to close.
                if (0 < box.Incompletes.Count)
                    throw new ArgumentException("box not complete");
            }
        }

        public void CloseSource()
        {
            foreach (var box in OutputBoxes)
            {
                // Rows must already have been drained by OutGoing before CloseSource is called.
                if (0 < box.Completes.Count)
                    throw new ArgumentException("box not complete");
            }
        }


    }

    /// <summary>
    /// Runs several sources against one set of box names. It counts commits and closes toward the
    /// out-going trigger and, per box name, gathers completed rows from every source's box into
    /// batches for the handler.
    /// </summary>
    public class PuzzleBoxShapeSourceCluster
    {
        private readonly PuzzleBoxShapeSource[] sources;
        /// <summary>
        /// Shape to the box names that take it; shapes missing here are ignored by CommitShape.
        /// </summary>
        private readonly IDictionary<string, IList<string>> shapeBoxMap;
        private readonly PuzzleConfig puzzleConfig;
        /// <summary>
        /// Distinct box names drawn from shapeBoxMap; OutGoing drains only these.
        /// </summary>
        private string[] boxes;
        /// <summary>
        /// Box name to the PuzzleBox of that name in each source.
        /// </summary>
        private readonly IDictionary<string, PuzzleBox[]> boxPuzzleMap;
        /// <summary>
        /// Shared across sources; it holds the duplicate-key sets.
        /// </summary>
        private IDictionary<string, object> clusterStatus;
        /// <summary>
        /// Caches of children per shape, filled on first use and reused afterward.
        /// </summary>
        private IDictionary<string, string[]> shapeChildMap;
        private IDictionary<string, string[]> falloutShapeChildMap;
        /// <summary>
        /// Number of commits and closes between automatic drains.
        /// </summary>
        private int outGoingRowTiggerByShapeSize;
        /// <summary>
        /// Commits and closes counted since the last drain.
        /// </summary>
        private int outGoingRowTiggerByShapeCount;

        public PuzzleBoxShapeSource[] Sources
        {
            get { return sources; }
        }

        public PuzzleBoxShapeSourceCluster(PuzzleBoxShapeSource[] sources, IDictionary<string, IList<string>> shapeBoxMap,
         PuzzleConfig puzzleConfig, IDictionary<string, object> clusterStatus, int outGoingRowTiggerByShapeSize)
        {
            this.sources = sources;
            this.shapeBoxMap = shapeBoxMap;
            this.puzzleConfig = puzzleConfig;
            this.outGoingRowTiggerByShapeSize = outGoingRowTiggerByShapeSize;
             
            lock (this.shapeBoxMap)
            {
                boxes = this.shapeBoxMap.SelectMany(map => map.Value).Distinct().ToArray();
            }
            
            shapeChildMap = new Dictionary<string, string[]>();
            this.clusterStatus = clusterStatus ?? new Dictionary<string, object>();
            falloutShapeChildMap = new Dictionary<string, string[]>();

            lock (sources)
            {
                var outputBoxes = sources.SelectMany(source => source.OutputBoxes).ToArray();
                var distinct = outputBoxes.Distinct().ToArray();
                // The same PuzzleBox instance in two sources would mix their open rows, so
                // construction refuses it.
                if (outputBoxes.Length != distinct.Length)
                    throw new ArgumentException("boxes should not be shared with-in sources");
                lock (boxes)
                {
                    boxPuzzleMap = boxes.ToDictionary(box => box,
                        box => outputBoxes.Where(puzzleBox => puzzleBox.BoxName == box).ToArray());

                }
            }
        }

        
        private string[] GenShapeChilds(string shape)
        {
            string[] result;
            lock (puzzleConfig.OverWriteShapeChildMap)
            {
                lock (puzzleConfig.XmlSampleTreeMap)
                {
                    lock (shapeBoxMap)
                    {
                        // Without an override, children are the tree links whose value is this
                        // shape, keeping only shapes that some box takes. For example, tree {b->a,
                        // c->a} with only b taken gives [b] for a.
                        result = (!puzzleConfig.OverWriteShapeChildMap.Keys.Contains(shape)
                            ? puzzleConfig.XmlSampleTreeMap.Where(link => link.Value == shape).Select(link => link.Key).Where(
                                child => shapeBoxMap.Keys.Contains(child))
                                .ToArray()
                            : new string[0]);
                    }
                    
                }
                
            }
            // Override and addition children are always joined in, and the shape itself is
            // removed. In the example, Addition[a]=[d] makes the result [b, d].
            result = result.Union(puzzleConfig.OverWriteShapeChildMap.ContainsKey(shape)
                ? puzzleConfig.OverWriteShapeChildMap[shape]
                : new string[0])
                .Union(puzzleConfig.AdditionShapeChildMap.ContainsKey(shape)
                    ? puzzleConfig.AdditionShapeChildMap[shape]
                    : new string[0])
                .Except(new[] { shape })
                .Distinct()
                .ToArray();
            return result;
        }

        private string[] GenFalloutShapeChilds(string shape)
        {
            string[] result;
            var asCloseChildMap = puzzleConfig.CloseAsChildMap;
            bool parseAsCloseChild;
            // IsAsCloseChild flips the default: when set, every shape clears its children on close
            // unless the map marks it false; otherwise only shapes the map marks true do.
            if (puzzleConfig.IsAsCloseChild)
                parseAsCloseChild = !asCloseChildMap.ContainsKey(shape) || !asCloseChildMap[shape];
            else
                parseAsCloseChild = asCloseChildMap.ContainsKey(shape) && asCloseChildMap[shape];
            if (parseAsCloseChild)
            {
                result = GetShapeChilds(shape);
            }
            else
                result = new string[0];
            return result;
        }

        private string[] GetShapeChilds(string shape)
        {
            string[] result;
            lock (shapeChildMap)
            {
                if (shapeChildMap.ContainsKey(shape))
                    result = shapeChildMap[shape];
                else
                {
                    result = GenShapeChilds(shape);
                    shapeChildMap[shape] = result;
                }
            }
            return result;
        }

        private string[] GetFalloutShapeChilds(string shape)
        {
            string[] result;
            lock (falloutShapeChildMap)
            {
                if (falloutShapeChildMap.ContainsKey(shape))
                    result = falloutShapeChildMap[shape];
                else
                {
                    // This lock is held while GetShapeChilds takes the shapeChildMap lock, and the
                    // reverse order never happens, so the two caches cannot deadlock.
                    result = GenFalloutShapeChilds(shape);
                    falloutShapeChildMap[shape] = result;
                }
            }
            return result;
        }

        private void TiggerOutGoing(Action<string, PuzzleBoxRow[]> handler, int outGoingRowCountInBatch, ParallelOptions outputParallelOptions)
        {
            var outGoing = Interlocked.Increment(ref outGoingRowTiggerByShapeCount);
            // Once the count reaches the trigger size, completes are drained in batches; for
            // example, with size 10000, every 10000th commit or close triggers a drain.
            if (outGoingRowTiggerByShapeSize <= outGoing)
            {
                // Subtracts the value read, so counting starts again from zero.
                outGoingRowTiggerByShapeCount = Interlocked.Add(ref outGoingRowTiggerByShapeCount, -outGoingRowTiggerByShapeCount);
                OutGoing(handler, outGoingRowCountInBatch, outputParallelOptions);
            }
        }

        public void CommitShape(PuzzleBoxShapeSource source, Action<string, PuzzleBoxRow[]> handler, int outGoingRowCountInBatch, ParallelOptions outputParallelOptions, string shape, string value)
        {
            // Shapes no box takes are neither committed nor counted toward the trigger.
            if (!shapeBoxMap.ContainsKey(shape))
            {
                return;
            }
            source.CommitShape(shape, value, clusterStatus);
            TiggerOutGoing(handler, outGoingRowCountInBatch, outputParallelOptions);
        }

       

        public void CloseShape(PuzzleBoxShapeSource source, Action<string, PuzzleBoxRow[]> handler, int outGoingRowCountInBatch, ParallelOptions outputParallelOptions, string shape)
        {
            // Both child lists come from the caches, so the configuration lookups run once per
            // shape.
            source.CloseShape(shape, GetShapeChilds(shape), GetFalloutShapeChilds(shape), clusterStatus);
            TiggerOutGoing(handler, outGoingRowCountInBatch, outputParallelOptions);
        }

        public void CloseCluster(Action<string, PuzzleBoxRow[]> handler, ParallelOptions outputParallelOptions)
        {
            foreach (var source in sources)
            {
                // Every source first completes its open rows, throwing if one cannot; the drain
                // and the final checks follow.
                source.CommitSource(clusterStatus);
            }
            // Size 0 hands on every completed row regardless of batch size.
            OutGoing(handler, 0, outputParallelOptions);
            foreach (var source in sources)
            {
                source.CloseSource();
            }
        }

        public void OutGoing(Action<string, PuzzleBoxRow[]> handler, int size, ParallelOptions outputParallelOptions)
        {
            // Without options, one worker runs per box name, with at least one worker.
            outputParallelOptions = outputParallelOptions ?? new ParallelOptions { MaxDegreeOfParallelism = (boxes.Length == 0) ? 1 : boxes.Length };
            
            var crossRowsMonitor = new object();
            // Box names are handled in parallel, so the handler may be called concurrently for
            // different box names.
            Parallel.ForEach(boxes, outputParallelOptions, box =>
            {

                // Leftover rows of this box name that were too few for a full batch, with the
                // boxes holding them.
                var accCount = 0;
                var earlyBoxes = new List<PuzzleBox>();
                foreach (var puzzleBox in boxPuzzleMap[box])
                {
                    PuzzleBoxRow[] rows;
                    int leftOff;
                    // Full batches of size go to the handler straight away; the failing call
                    // leaves rows empty and leftOff holding the remainder.
                    while (puzzleBox.OutGoing(size, out rows, out leftOff))
                    {
                        handler(box, rows);
                    }
                    if (0 < leftOff)
                    {
                        lock (earlyBoxes)
                        {
                            accCount += leftOff;
                            earlyBoxes.Add(puzzleBox);
                        }
                    }

                    // Leftovers from several sources are pooled into one batch of size. For
                    // example, with size 100 and leftovers of 60 and 50, the first box gives all
                    // 60, the last gives 40, and its remaining 10 stay pending.
                    if (size <= accCount)
                    {
                        IEnumerable<PuzzleBoxRow> crossRows;
                        lock (crossRowsMonitor)
                        {
                            // After the failed OutGoing above, rows is the empty array, so the
                            // pooled batch starts empty.
                            crossRows = (rows ?? new PuzzleBoxRow[0]).AsEnumerable();
                        }

                        var accLength = 0;
                        int bankSize;
                        PuzzleBox[] banks;
                        lock (earlyBoxes)
                        {
                            bankSize = earlyBoxes.Count;
                            banks = earlyBoxes.ToArray();
                        }
                        lock (banks)
                        {
                            foreach (var bank in banks)
                            {
                                bankSize--;
                                if (bankSize == 0)
                                {
                                    // Only the last pending box gives just the amount still
                                    // missing; if it has fewer, it gives everything.
                                    if (!bank.OutGoing(size - accLength, out rows, out leftOff))
                                        bank.OutGoing(0, out rows, out leftOff);

                                    // The last box's remainder becomes the new pending count.
                                    accCount = leftOff;

                                }
                                else
                                {
                                    bank.OutGoing(0, out rows, out leftOff);
                                }
                                lock (crossRowsMonitor)
                                {
                                    accLength += rows.Length;
                                    crossRows = crossRows.Concat(rows);
                                }

                                lock (earlyBoxes)
                                {
                                    if (bankSize == 0)
                                    {
                                        // The last box stays pending while it still holds rows;
                                        // every other box has been emptied and is removed.
                                        if (accCount == 0)
                                        {
                                            earlyBoxes.Remove(bank);
                                        }
                                    }
                                    else
                                    {
                                        earlyBoxes.Remove(bank);
                                    }
                                }

                            }
                        }
                        PuzzleBoxRow[] crossResultRows;
                        lock (crossRowsMonitor)
                        {
                            crossResultRows = crossRows.ToArray();
                        }
                        handler(box, crossResultRows);
                    }


                }
                // Whatever is still pending, fewer than size rows, is flushed as one final batch
                // for this box name.
                if (0 < accCount)
                {
                    var eRes = new PuzzleBoxRow[0].AsEnumerable();
                    lock (earlyBoxes)
                    {
                        foreach (var earlyBox in earlyBoxes)
                        {
                            PuzzleBoxRow[] rows;
                            int leftOff;
                            earlyBox.OutGoing(0, out rows, out leftOff);
                            // A full drain must leave nothing behind.
                            if (leftOff != 0) throw new ArgumentException("remain row out going not complete");
                            lock (crossRowsMonitor)
                            {
                                eRes = eRes.Concat(rows);
                            }
                        }
                        accCount = 0;
                        earlyBoxes.Clear();
                    }
                    PuzzleBoxRow[] boxRows;
                    lock (eRes)
                    {
                        boxRows = eRes.ToArray();
                    }
                    handler(box, boxRows);
                }
            });
        }
    }

    /// <summary>
    /// Stored in a source's status under MutexStatusPrefix plus the mutex name; MutexSwingTo names
    /// the box that took the mutex.
    /// </summary>
    public class ShapeMutexCounter
    {
        public string MutexSwingTo;
        public int PendulumCount;
        public int InterfaceEncounter;
    }

    


}
