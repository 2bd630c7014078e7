/*
 * Turns a sheet's header rows into a tree of PerHeader nodes. ConvertToMatrix marks each header
 * cell 1 when it has text and 0 when it does not, ReadHeadMatrix walks that grid to find each
 * header's row and column span, and RecursionFill links the headers into levels by row and
 * contained column range. GetPerHeaderReverse flattens the tree into its leaf headers in column
 * order. The PerSheetPoint is shared state: ConvertToMatrix writes default bounds into it and
 * ReadHeadMatrix reads them back, so the matrix must be built first.
 */
using NPOI.SS.UserModel;
using Performance.DtoModels;
using Performance.Infrastructure;
using System.Collections.Generic;
using System.Linq;

namespace Performance.Services
{
    /// <summary>
    /// 后台模板表头字段服务类
    /// </summary>
    public class PerHeaderService : IAutoInjection
    {
        #region 表头recursionfill
        /// <summary>
        /// 转化成模型结构
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        private List<List<int>> ConvertToMatrix(ISheet sheet, PerSheetPoint point)
        {
            // Unset bounds default to the sheet's first and last row and are written back into
            // point, so ReadHeadMatrix and later readers use the same origin.
            point.HeaderFirstRowNum = point.HeaderFirstRowNum ?? sheet.FirstRowNum;
            point.HeaderLastRowNum = point.HeaderLastRowNum ?? sheet.LastRowNum;

            var matrixRows = new List<List<int>>();
            for (int i = point.HeaderFirstRowNum.Value; i < point.HeaderLastRowNum + 1; i++)
            {
                var matrixCell = new List<int>();//固定宽度的数组
                var row = sheet.GetRow(i);
                // A row the sheet never wrote counts as an empty row.
                if (row == null)
                {
                    matrixRows.Add(matrixCell);
                    continue;
                }
                // The start column comes from the first existing row unless it is configured, and
                // is then reused for every later row, so matrix column 0 always means the same
                // sheet column.
                point.HeaderFirstCellNum = point.HeaderFirstCellNum ?? row.FirstCellNum;
                // Rows may differ in length because each stops at its own LastCellNum, one past
                // its last cell; a start column of 2 with LastCellNum 6 gives four entries.
                for (int j = point.HeaderFirstCellNum.Value; j < row.LastCellNum; j++)
                {
                    // Null or empty text gives 0, but whitespace-only text gives 1.
                    matrixCell.Add(string.IsNullOrEmpty(row.GetCell(j)?.ToString()) ? 0 : 1);
                }
                matrixRows.Add(matrixCell);
            }

            return matrixRows;
        }

        /// <summary>
        /// 递归填充子级表头
        /// </summary>
        /// <param name="cells">输入的表头列表</param>
        /// <param name="parentCell">父级表头</param>
        /// <param name="pointRow">当前表头行数</param>
        /// <returns></returns>
        private List<PerHeader> RecursionFill(List<PerHeader> cells, PerHeader parentCell, int pointRow, int level)
        {
            if (cells == null || !cells.Any())
            {
                return null;
            }

            var result = new List<PerHeader>();
            var cellsByRow = cells.GroupBy(t => t.PointRow);

            if (pointRow <= 0)
            {
                pointRow = cellsByRow.Min(t => t.Key);
                level = 0;
            }
            var curRow = cells.Where(t => t.PointRow == pointRow);

            if (parentCell != null)
            {
                // Keeps only headers whose column span lies wholly inside the parent's. A parent
                // at column 2 merging 3 covers columns 2 to 4, so a child at column 4 merging 2,
                // which covers 4 to 5, is left out.
                curRow = curRow.Where(t => t.PointCell >= parentCell.PointCell && t.PointCell + t.MergeCell - 1 <= parentCell.PointCell + parentCell.MergeCell - 1);
            }

            foreach (var item in curRow)
            {
                item.Level = level;
                item.Parent = parentCell;
                //添加子级
                if (cellsByRow.Any(t => t.Key >= pointRow + item.MergeRow))
                {
                    // Children come from the next row that holds any header below the parent's
                    // own MergeRow span. A parent with no cells in that row gets an empty list,
                    // not null.
                    var minRow = cellsByRow.Where(t => t.Key >= pointRow + item.MergeRow).Min(t => t.Key);
                    item.Children = RecursionFill(cells, item, minRow, level + 1);
                }
                result.Add(item);
            }

            return result;
        }

        #endregion


        /// <summary>
        /// 步骤1：获取模板上的表头集合
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public List<PerHeader> GetPerHeader(ISheet sheet, PerSheetPoint point)
        {
            var matrix = ConvertToMatrix(sheet, point);
            var cells = ReadHeadMatrix(sheet, point, matrix);
            // Starting with pointRow 0 lets RecursionFill pick the top header row itself, and null
            // comes back when the header area has no text.
            return RecursionFill(cells, null, 0, 0);
        }

        /// <summary>
        /// 步骤2：按照业务反转表头集合
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public List<PerHeader> GetPerHeaderReverse(ISheet sheet, PerSheetPoint point)
        {
            var headers = GetPerHeader(sheet, point);
            if (headers == null || !headers.Any())
            {
                return null;
            }
            return GetPerHeaderReverse(headers);
        }

        /// <summary>
        /// 步骤2：按照业务反转表头集合
        /// </summary>
        /// <param name="sheetHeaders"></param>
        /// <returns></returns>
        public List<PerHeader> GetPerHeaderReverse(List<PerHeader> sheetHeaders)
        {
            if (sheetHeaders==null || !sheetHeaders.Any())
            {
                return null;
            }
            var result = new List<PerHeader>();
            foreach (var item in sheetHeaders)
            {
                if (item.IsHasChildren)
                {
                    // Parents are replaced by their leaves recursively, so a parent P over A and
                    // B, followed by a leaf C, flattens to A, B, C.
                    result.AddRange(GetPerHeaderReverse(item.Children));
                }
                else
                {
                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// 读取原始的表头矩阵信息-（ 1 ，0，2 ）
        /// 2：代表单元格合并
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="point"></param>
        /// <param name="matrix"></param>
        /// <returns></returns>
        private List<PerHeader> ReadHeadMatrix(ISheet sheet, PerSheetPoint point, List<List<int>> matrix)
        {
            //步骤1.0.当前单元格有值
            //步骤1.1.当前单元格的纵向，有值则跳出循环
            //步骤1.2.当前单元格的横向，有值则跳出循环
            //步骤1.3：集合数据
            //步骤2.0.进入递归,赋值父级
            //步骤2.1.按照Y坐标排序，级别，进栈（先进先出原则）
            var headers = new List<PerHeader>();
            // Matrix values are 1 for a header cell, 0 for an empty cell and -1 for an empty cell
            // already claimed by an earlier header's span. The matrix is changed in place, which
            // is what stops one empty cell from joining two spans.
            for (int i = 0; i < matrix.Count; i++)
            {
                for (int j = 0; j < matrix[i].Count; j++)
                {
                    int mergeRow = 1;
                    int mergeCell = 1;
                    if (matrix[i][j] == 1)
                    {
                        //纵向，合并行计算，减少其它计算
                        for (int k = i + 1; k < matrix.Count; k++)
                        {
                            //遇到新节点，跳出
                            if (j < matrix[k].Count && (matrix[k][j] == 1 || matrix[k][j] == -1))
                            {
                                break;
                            }
                            // A shorter lower row has no cell here, which counts as empty.
                            if (j < matrix[k].Count)
                            {
                                matrix[k][j] = -1;
                            }
                            mergeRow++;
                        }
                        //横向
                        for (int k = j + 1; k < matrix[i].Count; k++)
                        {
                            //遇到新节点，跳出
                            if (matrix[i][k] == 1 || matrix[i][k] == -1)
                            {
                                break;
                            }
                            matrix[i][k] = -1;
                            mergeCell++;
                        }

                        // Positions go back to sheet coordinates by adding the start row and start
                        // column, and SignID is a new GUID on every read.
                        var cell = new PerHeader()
                        {
                            SignID = System.Guid.NewGuid().ToString("N"),
                            PointRow = point.HeaderFirstRowNum.Value + i,
                            PointCell = point.HeaderFirstCellNum.Value + j,
                            MergeCell = mergeCell,
                            MergeRow = mergeRow,
                            CellValue = sheet.GetRow(point.HeaderFirstRowNum.Value + i)?.GetCell(point.HeaderFirstCellNum.Value + j)?.ToString()?.Trim()?.RemoveLineBreak()
                        };
                        headers.Add(cell);
                    }
                }
            }
            return headers;
        }


    }
}
