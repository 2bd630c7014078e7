/*
 * Validates a parsed performance workbook for one allocation in three passes, each writing one
 * result per sheet through InsertLog. Check runs them in order: sheet-name recognition (Classify),
 * required-header matching against configured column names (Discern), then row-level checks chosen
 * by sheet-name prefix (CheckData). Log levels follow one rule: 1 means the sheet passed, 3 means
 * a name or header failure, and 2 means invalid data rows. Only the header pass decides Check's
 * return value; the other passes report through the logs alone.
 */
using AutoMapper;
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Infrastructure;
using Performance.Repository;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Performance.Services.AllotCompute
{
    /// <summary>
    /// 检查数据的合法性
    /// </summary>
    public class CheckDataService : IAutoInjection
    {
        private PerSheetService perSheetService;
        private PerforCofcheckRepository perforCofcheckRepository;
        private PerforLogcheckRepository perforLogcheckRepository;
        private PerforCofdrugtypeRepository perforCofdrugtypeRepository;
        private LogManageService logManageService;

        public CheckDataService(PerSheetService perSheetService,
            PerforCofcheckRepository perforCofcheckRepository, 
            PerforLogcheckRepository perforLogcheckRepository,
            PerforCofdrugtypeRepository perforCofdrugtypeRepository,
            LogManageService logManageService)
        {
            this.perSheetService = perSheetService;
            this.perforCofcheckRepository = perforCofcheckRepository;
            this.perforLogcheckRepository = perforLogcheckRepository;
            this.perforCofdrugtypeRepository = perforCofdrugtypeRepository;
            this.logManageService = logManageService;
        }


        /// <summary>
        /// Returns false only when Discern finds a sheet with missing headers. Every pass still
        /// runs, so each sheet is logged three times.
        /// </summary>
        internal bool Check(PerExcel excel, per_allot allot)
        {
            bool sign = true;

            // Classify returns the same instance and removes nothing, so unrecognised sheets still
            // go through the later passes.
            excel = Classify(excel, allot);
            if (!Discern(excel, allot))
            {
                sign = false;
            }
            // Its result does not affect sign, so rows that fail validation show up only as
            // level-2 log entries.
            CheckData(excel, allot);

            return sign;
        }


        /// <summary>
        /// 表页识别
        /// </summary>
        /// <param name="excel">文件</param>
        /// <param name="allot">方案</param>
        /// <returns></returns>
        public PerExcel Classify(PerExcel excel, per_allot allot)
        {
            foreach (var sheet in excel.PerSheet)
            {
                bool status = true;
                string message;
                // SheetType.Null marks a name the sheet service could not map to a known type.
                SheetType type = perSheetService.GetSheetType(sheet.SheetName);
                if (type != SheetType.Null)
                {
                    message = $"{sheet.SheetName}" + $" -- 已成功分类，类别为：{type.GetDescription()}；";
                }
                else
                {
                    status = false;
                    message = $"{sheet.SheetName}" + $" -- 未识别，请检测sheet页名称是否正确；";
                }

                // The type is logged as its integer value even when it is Null. The level is 1 on
                // success and 3 when the sheet is unrecognised.
                InsertLog(allot.ID, (int)type, status ? 1 : 3, "sheet页名称分类", message);
            }

            return excel;
        }



        /// <summary>
        /// 识别数据和合法性
        /// </summary>
        /// <param name="excel"></param>
        /// <returns></returns>
        public bool Discern(PerExcel excel, per_allot allot)
        {
            bool sign = true;
            foreach (var sheet in excel.PerSheet)
            {
                bool status = true;
                string message = $"{sheet.SheetName}" + $" -- 列头符合要求；";

                // Top-level header texts come first; child header texts are merged in below.
                var header = sheet.PerHeader.Select(t => t.CellValue).ToList();  //获取表头
                foreach (var item in sheet.PerHeader)
                {
                    if (item.IsHasChildren)
                    {
                        // Union also drops duplicates. For example, header [A,B] with children
                        // [B,C] becomes [A,B,C].
                        header = header.Union(item.Children.Select(t => t.CellValue)).ToList();
                    }
                }

                // These are the column names configured as required for this sheet type. If the
                // repository returns null, the sheet skips the check and is logged as passing.
                var checkList = perforCofcheckRepository.GetEntities(t => t.Type == (int)sheet.SheetType)?.Select(t => t.CellName).Distinct().ToList();
                if (checkList != null)
                {
                    var intersect = header.Intersect(checkList).ToList();

                    // Charge names from this allocation's drug-type configuration count as
                    // present. A required name equal to one of them passes even when it is absent
                    // from the header.
                    var names = perforCofdrugtypeRepository.GetEntities(t => t.AllotID == allot.ID);
                    if (names != null && names.Count > 0)
                    {
                        intersect = intersect.Union(names.Select(t => t.Charge)).ToList();
                    }

                    // Required names that are still unmatched. For example, required [X,Y,Z] with
                    // X in the header and Y among the charges gives [Z], which is listed in the
                    // message.
                    var result = checkList.Except(intersect).ToList();     //差集
                    if (result.Count > 0)
                    {
                        status = false;
                        message = $"{sheet.SheetName}" + $" -- 列头不规范，缺少列头或命名不规范：“" + string.Join("、", result.ToArray()) + "”不存在；";
                    }
                    // One failing sheet makes the whole result false, but the loop goes on so that
                    // every sheet is logged.
                    if (!status)
                    {
                        sign = false;
                    }
                }

                InsertLog(allot.ID, (int)sheet.SheetType, status ? 1 : 3, "列头识别", message);
            }

            return sign;
        }



        /// <summary>
        /// 验证数据的完整性
        /// </summary>
        /// <param name="excel"></param>
        /// <returns></returns>
        public bool CheckData(PerExcel excel, per_allot allot)
        {
            bool sign = true;
            foreach (var sheet in excel.PerSheet)
            {
                string message = $"{sheet.SheetName}" + $" -- 数据符合规范；";
                // Collects the reported row numbers, each shown as RowNumber + 1. isEmpty stays
                // true only while no invalid row has been found.
                var list = new List<int>();
                bool isEmpty = true;
                int invalidRowCount = 0;
                // Prefix order matters here. "1.0" is tested before "1.", because a "1.0…" name
                // would otherwise match the "1." branch. Sheets that match no prefix are logged as
                // valid.
                if (sheet.SheetName.StartsWith("医院人员名单"))   //判断是否医院人员名单
                {
                    // The empty string is in the list, so a blank account type is accepted.
                    List<string> accountType = new List<string> { "临床科室", "医技科室", "行政工勤", "行政中高层", "" };
                    // FitPeople must equal the description of one of the PerforType items.
                    var people = EnumHelper.GetItems<PerforType>().Select(t => t.Description).ToList();

                    // Each data item is cast directly, so an item of any other type throws
                    // InvalidCastException.
                    foreach (var item in sheet.PerData.Select(t => (PerDataEmployee)t))
                    {
                        if (!accountType.Contains(item.AccountType) || !people.Contains(item.FitPeople) || string.IsNullOrEmpty(item.AccountingUnit))
                        {
                            isEmpty = false;
                            list.Add(item.RowNumber + 1);
                            invalidRowCount += 1;
                        }
                    }

                }
                else if (sheet.SheetName.StartsWith("1.0") || sheet.SheetName.StartsWith("3."))
                {
                    // Cells are grouped by row, and only the first cell of each row is checked for
                    // an accounting unit.
                    foreach (var perGroup in sheet.PerData.Select(t => (PerData)t).GroupBy(t => t.RowNumber).ToList())
                    {
                        var item = perGroup.FirstOrDefault();
                        if (string.IsNullOrEmpty(item.AccountingUnit))
                        {
                            isEmpty = false;
                            list.Add(item.RowNumber + 1);
                            invalidRowCount += 1;
                        }
                    }

                }
                else if (sheet.SheetName.StartsWith("1.") || sheet.SheetName.StartsWith("2."))
                {
                    // A row fails only when the doctor, nurse and technician groups all lack an
                    // accounting unit. A missing group counts as empty through ?. . For example, a
                    // row whose nurse cell has a unit and that has no doctor cell passes.
                    foreach (var perGroup in sheet.PerData.Select(t => (PerData)t).GroupBy(t => t.RowNumber).ToList())
                    {
                        var doctor = perGroup.Where(t => t.UnitType == "医生组").FirstOrDefault();
                        var nurse = perGroup.Where(t => t.UnitType == "护理组").FirstOrDefault();
                        var tech = perGroup.Where(t => t.UnitType == "医技组").FirstOrDefault();

                        if (string.IsNullOrEmpty(doctor?.AccountingUnit))
                        {
                            if (string.IsNullOrEmpty(nurse?.AccountingUnit))
                            {
                                if (string.IsNullOrEmpty(tech?.AccountingUnit))
                                {
                                    isEmpty = false;
                                    // The group key is the row number, so this reports the same
                                    // RowNumber + 1 as the other branches.
                                    list.Add(perGroup.Key + 1);
                                    invalidRowCount += 1;
                                }
                            }
                        }
                    }
                }
                else if (sheet.SheetName.StartsWith("4.1"))   //判断基础核算单元表
                {
                    foreach (var item in sheet.PerData.Select(t => (PerDataAccountBaisc)t))
                    {
                        if (string.IsNullOrEmpty(item.AccountingUnit))
                        {
                            isEmpty = false;
                            list.Add(item.RowNumber + 1);
                            invalidRowCount += 1;
                        }
                    }
                }
                else if (sheet.SheetName.StartsWith("4.2"))   //判断特殊核算单元表
                {
                    // Special-unit sheets require Department instead of AccountingUnit.
                    foreach (var item in sheet.PerData.Select(t => (PerDataSpecialUnit)t))
                    {
                        if (string.IsNullOrEmpty(item.Department))
                        {
                            isEmpty = false;
                            list.Add(item.RowNumber + 1);
                            invalidRowCount += 1;
                        }
                    }
                }
                if (!isEmpty)
                {
                    sign = false;
                    message = $"{sheet.SheetName}" + $" -- 有{invalidRowCount}行数据不合规范，行号是{string.Join("、", list.ToArray())}；";
                }

                // Invalid rows are logged at level 2, which is milder than the level 3 used by the
                // name and header failures.
                InsertLog(allot.ID, (int)sheet.SheetType, isEmpty ? 1 : 2, "空行数据校验", message.ToString());
            }

            return sign;
        }


        /// <summary>
        /// 插入Log
        /// </summary>
        /// <param name="type"></param>
        /// <param name="message"></param>
        public void InsertLog(int allotId, int type, int level, string title, string message)
        {
            // One check record is built per call and stamped with the local time of insertion.
            var checkLog = new log_check
            {
                AllotID = allotId,
                CreateTime = DateTime.Now,
                Type = type,
                Level = level,
                Titile = title,
                Message = message,
            };
            // The record is stored through the check-log repository before the same title and
            // message are passed to the log manager.
            perforLogcheckRepository.Add(checkLog);

            // The log manager receives a fixed category title, the joined title and message, the
            // level, the allocation id, the "ReceiveMessage" name and true.
            logManageService.WriteMsg("绩效数据校验", title + " - " + message, level, allotId, "ReceiveMessage", true);
        }
    }
}
