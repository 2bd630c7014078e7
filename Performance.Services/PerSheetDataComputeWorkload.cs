/*
 * Adds computed total columns to a performance accounting sheet in two passes, changing the sheet
 * that is passed in. OnceCompute widens each header that has sub-columns and appends a subtotal
 * child column after them. It fills that column with one value per unit type and accounting unit,
 * summed from the rows of those sub-columns. TwiceCompute then appends a final workload total
 * column after the rightmost header, summing every non-total row per unit type and accounting
 * unit. Both passes multiply a row by its factor when it is flagged and apply conversion ratios
 * from confs.
 */
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Infrastructure;
using Performance.Repository;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Performance.Services
{
    /// <summary>
    /// 计算具体单元格 value
    /// </summary>
    public class PerSheetDataComputeWorkload : IAutoInjection
    {
        /// <summary>
        /// 计算具体单元格 value  一次计算 （各个工作量）
        /// </summary>
        /// <param name="sheet"> 绩效核算表 </param>
        ///  <param name="confs">药品单位换算比 </param>
         /// <returns></returns>
        public PerSheet OnceCompute(PerSheet sheet, List<CofDrugProp> confs = null)
        {
            var perdatas = sheet.PerData.Select(t => (PerData)t);//数据
         
            // Each header with children is shifted right by the number of such headers before it,
            // because each earlier one gains one subtotal column; the second parent header moves
            // by 1, the third by 2.
            var phead = 0;
            //有子部门分类的 分类数据加1列增加一个合计部门纵坐标移动（一次）
            foreach (var header in sheet.PerHeader)
            {
                if (header.IsHasChildren)
                {
                    header.PointCell = header.PointCell + phead;
                    // MergeCell grows by one so the parent spans its new subtotal column.
                    header.MergeCell = header.MergeCell + 1;
                    header.Children.ForEach(item =>
                    {
                        item.PointCell = item.PointCell + phead;
                    });
                    phead++;
                }
            }

            var parentHeader = new Dictionary<string, PerHeader>();//子类中含有合计  统计数据需增加 父分类下合计列

            var perdataresult = new List<PerData>();

            foreach (var header in sheet.PerHeader)
            {
                if (header.IsHasChildren)//子分类
                {
                    // This is read after the shift above, so the subtotal sits right after the
                    // last shifted child.
                    var maxcell = header.Children.Max(t => t.PointCell);//子部门最大 纵坐标
                    var parentHead = new PerHeader(1, maxcell + 1, $" {header.CellValue}合计", 0, 1, 1, new List<PerHeader>(), 1);
                    // Dictionary.Add throws if two parent headers share a SignID.
                    parentHeader.Add(header.SignID, parentHead);

                    // A row belongs to this parent when its TypeName equals one child's label.
                    var perdatassheet = perdatas.Where(t => header.Children.Select(s => s.CellValue).Contains(t.TypeName));//子部门数据集合
                    //预计算该  合计分类的随单元格value值（合计列在最后一个子列之后）
                    var pointcell = 1;
                    foreach (var group in perdatassheet.GroupBy(t => t.UnitType))//不同工作单位（以及类别）
                    {
                        // Rows with no value are dropped before grouping, so an accounting unit
                        // whose rows are all empty gets no subtotal row.
                        var cell = group.Where(t => t.CellValue.HasValue).GroupBy(t => t.AccountingUnit).Select(t =>
                                    {
                                        return new PerData()
                                        {
                                            UnitType = group.Key,
                                            AccountingUnit = t.Key,
                                            CellValue =
                                         ComputValue(header, confs, t),//value 计算
                                    TypeName = group.Key,//所属分类
                                    RowNumber = t.FirstOrDefault()?.RowNumber ?? 0,
                                            IsTotal = 1,
                                            PointCell = maxcell + pointcell,
                                            ComputRule = t.Select(s => s.ComputRule).Distinct().First(),
                                            SignID = parentHead.SignID
                                        };
                                    });
                        // AddRange runs the lazy Select at once, within this iteration.
                        perdataresult.AddRange(cell);//增加计算的数据项
                    }
                }
            }
            // Each subtotal header is appended as the last child of the parent whose SignID it was
            // stored under.
            foreach (var key in parentHeader.Keys)//头部增加合计分类
            {
                var header = sheet.PerHeader.FirstOrDefault(t => t.SignID == key);
                header?.Children.Add(parentHeader[key]);
            }
            sheet.PerData.AddRange(perdataresult);
            return sheet;
        }

        /// <summary>
        /// Sums the group, multiplying a row by its FactorValue when IsFactor is set; the nullable
        /// Sum skips null values. Only for the header labelled 门急诊工作量 is the sum then multiplied by
        /// the Factor of the conf whose AccoutingUnit equals the group key, or by 0 when none
        /// matches. Example: values 10 and 5, the second with factor 2, give 20; a Factor of 0.5
        /// turns that into 10.
        /// </summary>
        private decimal? ComputValue(PerHeader header, List<CofDrugProp> confs, IGrouping<string, PerData> group)
        {
            //基本单元相加
            var details = group.Sum(s => s.IsFactor ? s.CellValue * s.FactorValue : s.CellValue);
            if (header.CellValue == "门急诊工作量")//工作量的指标计算项目：当前指标 num*换算比 
            {
                var unitradio = confs.FirstOrDefault(t => t.AccoutingUnit == group.Key);//工作量核算单位分类

                details = details * (unitradio?.Factor ?? 0);//计算 净出
            }
            return details;
        }
        /// <summary>
        /// 第二次计算(分类衍生数据)
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="confs"></param>
         /// <returns></returns>

        public (PerSheet, List<PerData>) TwiceCompute(PerSheet sheet, List<CofDrugProp> confs = null, List<cof_workitem> workitems = null)
        {
            //最后一项 把前面 倒数第一个 + 1 绩效的头部对象 + 工作量绩效数据（在它所有的列之后）
            var lastHeader = sheet.PerHeader.OrderByDescending(t => t.PointCell).FirstOrDefault();
            // When the rightmost header has children, the total goes after its last child, which
            // after OnceCompute is its subtotal column; otherwise it goes right after the header
            // itself.
            var thiscell = lastHeader.IsHasChildren ? lastHeader.Children.Max(t => t.PointCell) + 1 : lastHeader.PointCell + 1;
            var perHead = new PerHeader(0, thiscell, "工作量绩效合计", 0, 1, 1, new List<PerHeader>(), 1);

            var perdatas = sheet.PerData.Select(t => (PerData)t);//数据
            var perdataresult = new List<PerData>();//计算结果
            // One total per unit type and accounting unit; rows without a value are skipped, and so
            // are the subtotal rows of OnceCompute, whose source rows are counted already.
            foreach (var group in perdatas.Where(t => t.CellValue != null && t.IsTotal != 1).GroupBy(t => new { t.UnitType, t.AccountingUnit }))
            {
                // Row number and compute rule are taken from the first row of the group.
                var cell = new PerData()
                {
                    UnitType = group.Key.UnitType,//工作单位+科室
                    AccountingUnit = group.Key.AccountingUnit,//绩核单元
                    CellValue = ComputValue(group, confs, workitems),//value 计算
                    TypeName = group.Key.UnitType,//所属分类
                    RowNumber = group.FirstOrDefault()?.RowNumber ?? 0,
                    IsTotal = 1,
                    PointCell = thiscell,
                    ComputRule = group.Select(s => s.ComputRule).Distinct().First(),
                    SignID = perHead.SignID
                };
                perdataresult.Add(cell);//增加计算的数据项
            }
            sheet.PerHeader.Add(perHead);//增加设计头部
            sheet.PerData.AddRange(perdataresult);//增加计算数据
            // The new rows are also returned on their own, apart from the whole sheet.
            return (sheet, perdataresult);
        }
        /// <summary>
        /// The anonymous group key is accepted through the covariant key of IGrouping. Without both
        /// confs and workitems the result is the plain factored sum. Otherwise rows whose TypeName
        /// names a workitem Item are summed and scaled by the Factor matching the first row's
        /// AccountingUnit, or by 1 when none matches, and the remaining rows are added unscaled.
        /// Example: workitem rows totalling 20 with Factor 1.5 plus other rows of 10 give 30 + 10 =
        /// 40.
        /// </summary>
        private decimal? ComputValue(IGrouping<object, PerData> group, List<CofDrugProp> confs = null, List<cof_workitem> workitems = null)
        {
            if (confs == null || workitems == null)
            {
                return group.Sum(s => s.IsFactor ? s.CellValue * s.FactorValue : s.CellValue);
            }

            var unitradio = confs.FirstOrDefault(t => t.AccoutingUnit == group.First().AccountingUnit)?.Factor ?? 1;//核算单元换算比

            var detailsnew1 = group.Where(t => workitems.Select(s => s.Item).Contains(t.TypeName)).Sum(s => s.IsFactor ? s.CellValue * s.FactorValue : s.CellValue) * unitradio;//教学工作特殊比例计算
            var detailsnew2 = group.Where(t => !workitems.Select(s => s.Item).Contains(t.TypeName)).Sum(s => s.IsFactor ? s.CellValue * s.FactorValue : s.CellValue);

            return detailsnew1 + detailsnew2;
         }
    
}
}
