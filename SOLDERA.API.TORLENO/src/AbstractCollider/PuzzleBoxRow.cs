/*
 * Tracks one output row as a set of shape names with string values, and counts how many shapes
 * have been committed. Defaults are written when the row is built but are not counted as commits.
 * CommitShape is the entry point. A first commit fills this row. A non-covariant commit to a shape
 * that is already committed leaves this row as it is and hands back a fresh row, seeded from an
 * environment map. WriteValue holds the per-shape rules that decide whether a value replaces the
 * stored one and whether the counter moves.
 */
using SOLDERA.API.TORLENO.StatementUp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLDERA.API.TORLENO.AbstractCollider
{
    public class PuzzleBoxRow
    {
        /// <summary>
        /// Kept as given so CommitShape can build a successor row with the same layout and
        /// defaults.
        /// </summary>
        private string[] shapes;
        /// <summary>
        /// Null means no value yet. Default keys that are not in the shapes array are added here by
        /// the constructor, without changing ShapeCount.
        /// </summary>
        public IDictionary<string, string> ShapeValueMap;
        private IDictionary<string, string> defaultValueMap;
        /// <summary>
        /// A missing key reads as not committed.
        /// </summary>
        private IDictionary<string, bool> valueCommitedMap = new Dictionary<string, bool>();
        /// <summary>
        /// Fixed at the number of distinct shapes when the row is built; CommitShape throws once
        /// CommitCount exceeds it.
        /// </summary>
        public int ShapeCount;
        public int CommitCount;

        public const string Transparent = null;

        public PuzzleBoxRow(string[] shapes, IDictionary<string, string> defaultValueMap)
        {
            this.shapes = shapes;
            this.defaultValueMap = defaultValueMap;
            // ToDictionary throws ArgumentException if shapes contains a duplicate name.
            ShapeValueMap = shapes.ToDictionary(shape => shape, shape => null as string);
            ShapeCount = ShapeValueMap.Count();

            // Defaults fill values only; they set no committed flag and do not move CommitCount.
            foreach (var shape in defaultValueMap.Keys)
            {
                WriteDefault(shape, defaultValueMap[shape]);
            }
        }

        public bool IsShapeInDefault(string shape)
        {
            return defaultValueMap.ContainsKey(shape);
        }

        public void WriteDefault(string shape, string value)
        {
            // The stored value always comes from defaultValueMap for this shape, so the shape must
            // be a key there.
            ShapeValueMap[shape] = defaultValueMap[shape];
        }

        public bool IsShapeCommited(string shape)
        {
            return valueCommitedMap.ContainsKey(shape) && valueCommitedMap[shape];
        }

        public void WriteValue(string shape, string value, bool isOverwrite)
        {
            // For a default shape, an overwrite replaces the value and counts again every time,
            // even if the shape is already committed. Without overwrite, only the first call
            // counts, and the default value stays.
            if (IsShapeInDefault(shape))
            {
                if (isOverwrite)
                {
                    ShapeValueMap[shape] = value;
                    CommitCount++;
                    valueCommitedMap[shape] = true;
                }
                else if (!(valueCommitedMap.ContainsKey(shape) && valueCommitedMap[shape]))
                {
                    CommitCount++;
                    valueCommitedMap[shape] = true;
                }
            }
            else
            {
                // For a shape without a default, the first write stores the value and counts.
                // Later writes count nothing and replace the value only when isOverwrite is set.
                // The locks keep the check and the write together.
                lock (valueCommitedMap)
                {
                    lock (ShapeValueMap)
                    {
                        if (valueCommitedMap.ContainsKey(shape) && valueCommitedMap[shape])
                        {
                            if (isOverwrite)
                            {
                                ShapeValueMap[shape] = value;
                            }
                        }
                        else
                        {
                            ShapeValueMap[shape] = value;
                            CommitCount++;
                            valueCommitedMap[shape] = true;
                        }

                    }
                }
            }
        }

        public bool IsShapeInRange(string shape)
        {
            return ShapeValueMap.ContainsKey(shape);
        }

        /// <summary>
        /// Returns false only for an unknown shape. Example with shapes {a,b} and no defaults:
        /// committing a="1" fills this row and counts 1. Committing a="2" non-covariantly then
        /// leaves this row at a="1" and sets newRow to a fresh row holding a="2".
        /// </summary>
        public bool CommitShape(string shape, string value, IDictionary<string, string> shapeEnviVariableMap, bool covariant, out PuzzleBoxRow newRow)
        {
            newRow = null;
            if (!IsShapeInRange(shape))
            {
                return false;
            }

            var isShapeCommited = IsShapeCommited(shape);
            if (!isShapeCommited)
            {
                if (covariant)
                {
                    // covariant is true here, so the overwrite flag is false. A default shape is
                    // just marked committed and keeps its default; other shapes take the value.
                    WriteValue(shape, value, IsShapeInDefault(shape) && !covariant);
                }
            }

            // A covariant commit to a shape that is already committed changes nothing. A
            // non-covariant one starts a new row instead.
            if (isShapeCommited && !covariant)
            {
                var newRef = new Changeable();
                var created = new PuzzleBoxRow(shapes, defaultValueMap);
                newRef.Value = created;
                foreach (var shapeIntern in shapeEnviVariableMap.Keys)
                {
                    // Environment values are written without overwrite, so they count as commits
                    // on the new row.
                    created.WriteValue(shapeIntern, shapeEnviVariableMap[shapeIntern], false);
                }
                // If the environment map already holds this shape, it is committed on the new row,
                // so this nested call would create yet another row, and that throws below.
                created.CommitShape(shape, value, shapeEnviVariableMap, false, out var newRowOnNew);
                if (null != newRowOnNew)
                {
                    throw new ArgumentException("generations should not factory at the same time");
                }
                // Returns before the count guard, which therefore checks only this row.
                newRow = (PuzzleBoxRow)newRef.Value;
                return true;
            }
            else if (!isShapeCommited && !covariant)
            {
                // A non-covariant first commit replaces a default value, because the overwrite
                // flag equals IsShapeInDefault here.
                WriteValue(shape, value, IsShapeInDefault(shape) && !covariant);
            }
            if (ShapeCount < CommitCount)
            {
                throw new ArgumentException("commit count sholud not greater than shape count");
            }
            return true;
        }

        /// <summary>
        /// Compares the counters only, so repeated overwrites of a default shape also push toward
        /// completion.
        /// </summary>
        public bool IsComplete()
        {
            return ShapeCount == CommitCount;
        }

        /// <summary>
        /// Copies values, counters and the committed flags, so the clone continues from the same
        /// commit state.
        /// </summary>
        public PuzzleBoxRow Clone()
        {
            var clone = new PuzzleBoxRow(ShapeValueMap.Keys.ToArray(), defaultValueMap);
            foreach (var shape in ShapeValueMap.Keys)
            {
                clone.ShapeValueMap[shape] = ShapeValueMap[shape];
            }
            clone.ShapeCount = this.ShapeCount;
            clone.CommitCount = this.CommitCount;
            foreach (var committed in valueCommitedMap)
            {
                clone.valueCommitedMap[committed.Key] = committed.Value;
            }
            return clone;
        }
    }

}
