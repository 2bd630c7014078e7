/*
 * Builds header cells into a tree: each node records its position, merge span, text, level and
 * total flag, and links to a parent and a child list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Performance.DtoModels
{
    /// <summary>
    /// Sheet 表头单元格（树形）
    /// </summary>
    public class PerHeader
    {
        /// <summary>
        /// Leaves IsMerge false and SignID null.
        /// </summary>
        public PerHeader()
        {
        }

        /// <summary>
        /// Sets IsMerge from the spans: mergeRow 1 with mergeCell 3 gives true, and 1 by 1 gives
        /// false. Every node gets a fresh 32-digit GUID without hyphens as SignID. Parent is not
        /// set here, and Children keeps the passed list reference.
        /// </summary>
        public PerHeader(int pointRow, int pointCell, string cellValue, int level, int mergeRow, int mergeCell, List<PerHeader> children, int isTotal)
        {
            PointRow = pointRow;
            PointCell = pointCell;
            CellValue = cellValue;
            Level = level;
            MergeRow = mergeRow;
            MergeCell = mergeCell;
            IsMerge = mergeRow > 1 || mergeCell > 1;
            Children = children;
            IsTotal = isTotal;
            SignID = Guid.NewGuid().ToString("N");
        }

        public int PointRow { get; set; }
        public int PointCell { get; set; }
        public bool IsMerge { get; set; }
        public int MergeRow { get; set; }
        public int MergeCell { get; set; }
        public string CellValue { get; set; }
        public int Level { get; set; }
        public string SignID { get; set; }
        /// <summary>
        /// 1 合计列 2 非合计列
        /// </summary>
        public int IsTotal { get; set; }
        public PerHeader Parent { get; set; }
        public List<PerHeader> Children { get; set; }
        /// <summary>
        /// False for both a null and an empty Children list, so callers can test it without a null
        /// check.
        /// </summary>
        public bool IsHasChildren => Children != null && Children.Any();
    }
}
