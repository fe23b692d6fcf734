/*
 * Coordinates several shape sources that feed named output boxes, and batches the rows those boxes
 * produce to a handler. Commits and closes from the sources pass through here. Each one bumps a
 * shared counter, and when the counter reaches the configured size, a flush runs over every box
 * name in parallel. Child lists for closing a shape come from the puzzle configuration and are
 * computed once per shape and cached. CloseCluster must come last. It replays each source's
 * fallout row, flushes everything with size 0, and then lets each source check its boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SOLDERA.API.TORLENO.AbstractCollider
{
    public class PuzzleBoxShapeSourceCluster
    {
        private PuzzleBoxShapeSource[] sources;
        /// <summary>
        /// Maps each shape name to the box names it feeds; only shapes present as keys are
        /// processed or treated as tree children.
        /// </summary>
        private IDictionary<string, IList<string>> shapeBoxMap;
        private PuzzleConfig puzzleConfig;

        /// <summary>
        /// Distinct box names taken from every list in shapeBoxMap; they set the parallel loop and
        /// the default degree of parallelism.
        /// </summary>
        private string[] boxes;

        private IDictionary<string, string[]> shapeChildMap;
        private IDictionary<string, string[]> falloutShapeChildMap;
        /// <summary>
        /// For each box name, every PuzzleBox across all sources that carries that BoxName, so one
        /// flush drains them together.
        /// </summary>
        private IDictionary<string, PuzzleBox[]> boxPuzzleMap;

        public PuzzleBoxShapeSource[] Sources { get { return sources; } }

        private IDictionary<string, object> clusterStatus;
        private int outGoingRowTiggerByShapeSize;
        /// <summary>
        /// Calls counted since the last size-triggered flush.
        /// </summary>
        private int outGoingRowTiggerByShapeCount;

        public PuzzleBoxShapeSourceCluster(PuzzleBoxShapeSource[] sources, IDictionary<string, IList<string>> shapeBoxMap, PuzzleConfig puzzleConfig, IDictionary<string, object> clusterStatus, int outGoingRowTiggerByShapeSize)
        {
            this.sources = sources;
            this.shapeBoxMap = shapeBoxMap;
            this.puzzleConfig = puzzleConfig;
            this.outGoingRowTiggerByShapeSize = outGoingRowTiggerByShapeSize;
            lock (shapeBoxMap)
            {
                boxes = shapeBoxMap.SelectMany(map => map.Value).Distinct().ToArray();
            }
            shapeChildMap = new Dictionary<string, string[]>();
            this.clusterStatus = clusterStatus ?? new Dictionary<string, object>();
            falloutShapeChildMap = new Dictionary<string, string[]>();
            lock (this.sources)
            {
                lock (boxes)
                {
                    var outputBoxes = this.sources.SelectMany(source => source.OutputBoxes).ToArray();
                    var uniqueOutputBoxes = outputBoxes.Distinct().ToArray();
                    // The same PuzzleBox object listed twice across sources is rejected, so each
                    // box is drained by one entry only.
                    if (outputBoxes.Length != uniqueOutputBoxes.Length)
                    {
                        throw new ArgumentException("boxes should not be shared with-in sources");
                    }
                    this.boxPuzzleMap = boxes.ToDictionary(box => box, box => outputBoxes.Where(puzzleBox => puzzleBox.BoxName == box).ToArray());
                }
            }
        }

        /// <summary>
        /// Without an override entry, children are the XmlSampleTreeMap keys whose value is this
        /// shape and that appear in shapeBoxMap. An override entry replaces that tree lookup.
        /// Override and addition lists are then merged in, and the shape itself is removed.
        /// Example: tree {b:a, c:a, d:a}, with only b and c in shapeBoxMap, and an addition list
        /// a→[e, a]; the result is [b, c, e].
        /// </summary>
        private string[] GenShapeChilds(string shape)
        {
            string[] childs;
            lock (puzzleConfig.OverWriteShapeChildMap)
            {
                lock (puzzleConfig.XmlSampleTreeMap)
                {
                    lock (shapeBoxMap)
                    {
                        childs = !puzzleConfig.OverWriteShapeChildMap.Keys.Contains(shape)
                            ? puzzleConfig.XmlSampleTreeMap
                                .Where(link => link.Value == shape)
                                .Select(link => link.Key)
                                .Where(child => shapeBoxMap.Keys.Contains(child))
                                .ToArray()
                            : new string[0]
                            ;
                    }
                }
            }
            childs = childs.Union(
                                    puzzleConfig.OverWriteShapeChildMap.ContainsKey(shape)
                                    ? puzzleConfig.OverWriteShapeChildMap[shape]
                                    : new string[0])
                                .Union(
                                    puzzleConfig.AdditionShapeChildMap.ContainsKey(shape)
                                    ? puzzleConfig.AdditionShapeChildMap[shape]
                                    : new string[0]
                                )
                                .Except(new[] { shape })
                                .Distinct()
                                .ToArray();
            return childs;
        }

        private string[] GenFalloutShapeChilds(string shape)
        {
            string[] childs;
            var closeAsChildMap = puzzleConfig.CloseAsChildMap;
            var toClose = false;
            // IsAsCloseChild flips the default. When it is set, every shape clears its fallout
            // children unless CloseAsChildMap marks it true. Otherwise only shapes marked true do.
            if (puzzleConfig.IsAsCloseChild)
            {
                toClose = !closeAsChildMap.ContainsKey(shape) || !closeAsChildMap[shape];
            }
            else
            {
                toClose = closeAsChildMap.ContainsKey(shape) && closeAsChildMap[shape];
            }
            if (toClose)
            {
                childs = GetShapeChilds(shape);
            }
            else
            {
                childs = new string[0];
            }
            return childs;
        }

        private string[] GetShapeChilds(string shape)
        {
            string[] childs;
            // Computed on first request and cached; holding the lock around the computation means
            // each shape is generated once.
            lock (shapeChildMap)
            {
                if (shapeChildMap.ContainsKey(shape))
                {
                    childs = shapeChildMap[shape];
                }
                else
                {
                    childs = GenShapeChilds(shape);
                    shapeChildMap[shape] = childs;
                }
            }
            return childs;
        }

        private string[] GetFalloutShapeChilds(string shape)
        {
            string[] childs;
            lock (falloutShapeChildMap)
            {
                if (falloutShapeChildMap.ContainsKey(shape))
                {
                    childs = falloutShapeChildMap[shape];
                }
                else
                {
                    childs = GenFalloutShapeChilds(shape);
                    falloutShapeChildMap[shape] = childs;
                }
            }
            return childs;
        }

        private void TiggerOutGoing(Action<string, PuzzleBoxRow[]> handeler, int size, ParallelOptions outputParallelOptions)
        {
            // With a size of 10000, the 10000th counted commit or close flushes and resets the
            // counter to zero; the calls before it only count.
            var count = Interlocked.Increment(ref outGoingRowTiggerByShapeCount);
            if (this.outGoingRowTiggerByShapeSize <= count)
            {
                outGoingRowTiggerByShapeCount = Interlocked.Add(ref outGoingRowTiggerByShapeCount, -outGoingRowTiggerByShapeCount);
                OutGoing(handeler, size, outputParallelOptions);
            }
        }

        public void CommitShape(PuzzleBoxShapeSource source, Action<string, PuzzleBoxRow[]> handeler, int outGoingSize, ParallelOptions outputParallelOptions, string shape, string value)
        {
            // Shapes without a box entry are dropped before reaching the source, and they do not
            // count toward a flush.
            if (!shapeBoxMap.ContainsKey(shape))
            {
                return;
            }

            source.CommitShape(shape, value, clusterStatus);
            TiggerOutGoing(handeler, outGoingSize, outputParallelOptions);
        }

        public void CloseShape(PuzzleBoxShapeSource source, Action<string, PuzzleBoxRow[]> handeler, int outGoingSize, ParallelOptions outputParallelOptions, string shape)
        {
            // Both child lists come from the per-shape caches, so the configuration is read once
            // per shape.
            source.CloseShape(shape, GetShapeChilds(shape), GetFalloutShapeChilds(shape), clusterStatus);
            TiggerOutGoing(handeler, outGoingSize, outputParallelOptions);
        }

        public void CloseCluster(Action<string, PuzzleBoxRow[]> handeler, ParallelOptions outputParallelOptions)
        {
            // The fallout replay must run before the size-0 flush so its rows are included.
            // CloseSource runs only after that flush, because it throws on anything left in
            // Completes.
            foreach (var source in sources)
            {
                source.CommitSource(clusterStatus);
            }
            OutGoing(handeler, 0, outputParallelOptions);

            foreach (var source in sources)
            {
                source.CloseSource();
            }
        }

        public void OutGoing(Action<string, PuzzleBoxRow[]> handeler, int size, ParallelOptions outputParallelOptions)
        {
            // Without options, each box name gets its own worker, with at least one. The handler
            // may then run at the same time for different box names, but calls for one name stay
            // in sequence.
            outputParallelOptions = outputParallelOptions ?? new ParallelOptions { MaxDegreeOfParallelism = boxes.Length == 0 ? 1 : boxes.Length };
            object crossRowsMonitor = new object();
            Parallel.ForEach(boxes, outputParallelOptions, box =>
            {
                var remains = 0;
                var remainPuzzles = new List<PuzzleBox>();
                foreach (var puzzle in boxPuzzleMap[box])
                {
                    PuzzleBoxRow[] rows;
                    int remain;
                    // Full batches from this puzzle are handed over at once; the last call's row
                    // count left behind is gathered into remains.
                    while (puzzle.OutGoing(size, out rows, out remain))
                    {
                        handeler(box, rows);
                    }
                    if (0 < remain)
                    {
                        lock (remainPuzzles)
                        {
                            remains += remain;
                            remainPuzzles.Add(puzzle);
                        }
                    }
                    // When the leftovers reach the batch size, they are merged into one batch.
                    // With size 0, as CloseCluster passes, this holds after every puzzle.
                    if (size <= remains)
                    {
                        IEnumerable<PuzzleBoxRow> crossRows;
                        lock (crossRowsMonitor)
                        {
                            // The merge starts from the rows array left by the last call on the
                            // current puzzle, or from nothing if that is null.
                            crossRows = ((rows == null ? new PuzzleBoxRow[0] : rows).AsEnumerable());
                        }
                        var moved = 0;
                        int remainCount;
                        PuzzleBox[] toMoveRemains;
                        lock (remainPuzzles)
                        {
                            remainCount = remainPuzzles.Count;
                            toMoveRemains = remainPuzzles.ToArray();
                        }
                        lock (toMoveRemains)
                        {
                            foreach (var toMoveRemain in toMoveRemains)
                            {
                                remainCount--;
                                int remainInner;
                                PuzzleBoxRow[] rowsInner;
                                // Every remaining puzzle but the last is drained with size 0. The
                                // last is asked only for the rows still missing, size minus moved,
                                // and falls back to size 0 if that fails.
                                if (remainCount == 0)
                                {
                                    if (!toMoveRemain.OutGoing(size - moved, out rowsInner, out remainInner))
                                    {
                                        toMoveRemain.OutGoing(0, out rowsInner, out remainInner);
                                    }
                                    // What the last puzzle still holds becomes the new remains, so
                                    // it stays listed only while that is nonzero.
                                    remains = remainInner;
                                }
                                else
                                {
                                    toMoveRemain.OutGoing(0, out rowsInner, out remainInner);
                                }
                                lock (crossRowsMonitor)
                                {
                                    moved += rowsInner.Length;
                                    crossRows = crossRows.Concat(rowsInner);
                                }
                                lock (remainPuzzles)
                                {
                                    if (remainCount == 0)
                                    {
                                        if (remains == 0)
                                        {
                                            remainPuzzles.Remove(toMoveRemain);
                                        }
                                    }
                                    else
                                    {
                                        remainPuzzles.Remove(toMoveRemain);
                                    }
                                }
                            }
                        }
                        PuzzleBoxRow[] rowsOfBox;
                        lock (crossRowsMonitor)
                        {
                            rowsOfBox = crossRows.ToArray();
                        }
                        handeler(box, rowsOfBox);
                    }
                }
                // Rows left after all puzzles of this box go out as one final batch. A size-0 call
                // that still reports a remainder is treated as an error.
                if (0 < remains)
                {
                    var remainRows = new PuzzleBoxRow[0].AsEnumerable();
                    lock (remainPuzzles)
                    {
                        foreach (var remainPuzzle in remainPuzzles)
                        {
                            PuzzleBoxRow[] rows;
                            int remain;
                            remainPuzzle.OutGoing(0, out rows, out remain);
                            if (remain != 0)
                            {
                                throw new ArgumentException("remain row out going not complete");
                            }
                            lock (crossRowsMonitor)
                            {
                                remainRows = remainRows.Concat(rows);
                            }
                        }
                    }
                    lock (remainPuzzles)
                    {
                        remains = 0;
                        remainPuzzles.Clear();
                    }
                    PuzzleBoxRow[] rowsOfBox;
                    lock (remainRows)
                    {
                        rowsOfBox = remainRows.ToArray();
                    }
                    handeler(box, rowsOfBox);
                }
            });

        }

    }
}
