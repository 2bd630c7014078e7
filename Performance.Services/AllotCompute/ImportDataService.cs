/*
 * Reads an uploaded performance workbook from disk and stores its sheets in the database for one
 * allot. ReadDataAndSave drives the flow: Import parses every recognised sheet into a PerExcel
 * through PerSheetService, then Save sends each parsed sheet to a type-specific save method. Each
 * save method writes or reuses a per_sheet row and then writes its im_* rows with that row's ID
 * and the allot ID. Progress and failures go to LogManageService under the allot ID. For an
 * account-basic sheet the parser adds two entries, and their order lets both share a single
 * per_sheet row.
 */
using AutoMapper;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Performance.DtoModels;
using Performance.EntityModels;
using Performance.Infrastructure;
using Performance.Repository;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Performance.Services.AllotCompute
{
    public class ImportDataService : IAutoInjection
    {
        /// <summary>
        /// Collaborators supplied by the constructor. PerSheetService parses sheets; the
        /// repositories write per_sheet rows and the im_* rows tied to them.
        /// </summary>
        private PerSheetService perSheetService;
        private PerforPersheetRepository perforPerSheetRepository;
        private PerforPerallotRepository perforPerallotRepository;
        private PerforImdataRepository perforImDataRepository;
        private PerforImheaderRepository perforImHeaderRepository;
        private PerforImemployeeRepository perforImEmployeeRepository;
        private PerforImaccountbasicRepository perforImaccountbasicRepository;
        private PerforImspecialunitRepository perforImspecialunitRepository;
        private PerforImemployeeclinicRepository perforImemployeeclinicRepository;

        /// <summary>
        /// Every log call passes the allot ID and "ReceiveMessage", so messages from one import are
        /// tied to that allot.
        /// </summary>
        private readonly LogManageService logManageService;
        public ImportDataService(PerSheetService perSheetService, PerforPersheetRepository
            perforPerSheetRepository, PerforPerallotRepository perforPerallotRepository, PerforImdataRepository
            perforImDataRepository, PerforImheaderRepository perforImHeaderRepository,
            PerforImemployeeRepository perforImEmployeeRepository, PerforImaccountbasicRepository
            perforImaccountbasicRepository, PerforImspecialunitRepository perforImspecialunitRepository
            , PerforImemployeeclinicRepository perforImemployeeclinicRepository, LogManageService logManageService)
        {
            this.perSheetService = perSheetService;
            this.perforPerSheetRepository = perforPerSheetRepository;
            this.perforPerallotRepository = perforPerallotRepository;
            this.perforImDataRepository = perforImDataRepository;
            this.perforImHeaderRepository = perforImHeaderRepository;
            this.perforImEmployeeRepository = perforImEmployeeRepository;
            this.perforImaccountbasicRepository = perforImaccountbasicRepository;
            this.perforImspecialunitRepository = perforImspecialunitRepository;
            this.perforImemployeeclinicRepository = perforImemployeeclinicRepository;
            this.logManageService = logManageService;
        }

        /// <summary>
        /// Returns the parsed workbook after it has been saved. The AccountBasicSpecial entry is
        /// saved like the others but removed from the result, so callers see only one account-basic
        /// sheet.
        /// </summary>
        public PerExcel ReadDataAndSave(per_allot allot)
        {
            var excel = Import(allot);
            Save(excel, allot.ID);
            // FirstOrDefault removes one special entry; a workbook with two account-basic sheets
            // would keep the second special entry in the result.
            var specialSheet = excel.PerSheet.FirstOrDefault(w => w.SheetType == SheetType.AccountBasicSpecial);
            if (specialSheet != null)
            {
                excel.PerSheet.Remove(specialSheet);
            }
            return excel;
        }

        /// <summary>
        /// 导入excel 文件（第一步）
        /// excel转成每张表对象
        /// </summary>
        /// <returns></returns>
        private PerExcel Import(per_allot allot)
        {
            // Only an extension of exactly ".xlsx" selects the XSSF reader; any other extension,
            // ".XLSX" included, is opened as the older binary format with HSSFWorkbook.
            string path = allot.Path;
            PerExcel excel = new PerExcel
            {
                Path = path,
                FileName = FileHelper.GetFileNameNoExtension(path),
                Version = FileHelper.GetExtension(path) == ".xlsx" ? ExcelVersion.Xlsx : ExcelVersion.Xls,
                PerSheet = new List<PerSheet>()
            };

            // FileMode.Open throws if the path does not exist; the using block closes the stream
            // even when parsing throws.
            using (FileStream file = new FileStream(path, FileMode.Open))
            {
                IWorkbook workbook = excel.Version == ExcelVersion.Xlsx ? new XSSFWorkbook(file) : new HSSFWorkbook(file);
                // Passed to every sheet parsed after it is set. It changes only on a sheet that
                // reaches the name check below, so it affects later sheets only, never the sheet
                // that sets it.
                bool isHospital = false;
                for (int j = 0; j < workbook.NumberOfSheets; j++)
                {
                    ISheet sheet = workbook.GetSheetAt(j);
                    SheetType type = perSheetService.GetSheetType(sheet.SheetName);
                    // An account-basic sheet gets two entries: a special one built first and the
                    // normal one added below. Save depends on this order, because the special
                    // entry creates the per_sheet row that the normal entry then reuses.
                    if (type == SheetType.AccountBasic)
                    {
                        PerSheet perSheet = this.perSheetService.SheetAccountBasicSpecial(sheet, isHospital);
                        excel.PerSheet.Add(perSheet);
                    }

                    if (SheetType.Unidentifiable != type)
                    {
                        // Sheets that PerSheetService cannot classify are skipped without a log
                        // entry or parse.
                        this.logManageService.WriteMsg("开始读取excel文件", "开始读取sheet -- " + sheet.SheetName, (int)LogLevel.Information, allot.ID, "ReceiveMessage", true);
                        try
                        {
                            PerSheet perSheet = this.perSheetService.Sheet(sheet, isHospital);
                            excel.PerSheet.Add(perSheet);
                            // After a successful parse the loop moves on, so only unidentifiable
                            // sheets reach the 开单医院 name test below.
                            continue;
                        }
                        catch (Exception exp)
                        {
                            // The error is logged under the allot before being rethrown, so one
                            // bad sheet ends the whole import and nothing is saved.
                            this.logManageService.WriteMsg("读取excel文件", exp.Message.ToString(), (int)LogLevel.Exception, allot.ID, "ReceiveMessage", true);
                            throw exp;
                        }
                    }
                    if (sheet.SheetName.Contains("开单医院"))
                        isHospital = true;
                }
                logManageService.WriteMsg("开始读取excel文件", "excel文件基础数据读取完成!", (int)LogLevel.Information, allot.ID, "ReceiveMessage", true);
                return excel;
            }
        }


        /// <summary>
        /// Writes a new per_sheet row and one im_employee row for each employee. perSheet.ID is
        /// read after Add, so the repository must have assigned the key by then.
        /// </summary>
        private void SaveEmployee(PerSheet sheet, int allotId)
        {
            per_sheet perSheet = new per_sheet
            {
                AllotID = allotId,
                SheetName = sheet.SheetName,
                Source = (int)SheetSource.Upload,//读取excel文件
                SheetType = (int)sheet.SheetType
            };
            this.perforPerSheetRepository.Add(perSheet);

            // Every PerData item must really be a PerDataEmployee, or the cast throws during
            // enumeration. Select never returns null, so only the count test below matters.
            IEnumerable<PerDataEmployee> perDatas = sheet.PerData.Select(t => (PerDataEmployee)t);
            if (perDatas == null || perDatas.Count() <= 0)
            {
                // On an empty sheet, employees are copied from the hospital's most recent allot
                // that has any. For example, with allots for March and February of the same year
                // and rows only in February, the February rows are used. The search includes the
                // current allot, and if no allot has rows, nothing is inserted.
                per_allot per_Allot = this.perforPerallotRepository.GetEntity(t => t.ID == allotId);
                foreach (per_allot item in this.perforPerallotRepository.GetEntities(t => t.HospitalId == per_Allot.HospitalId).OrderByDescending(t => t.Year).ThenByDescending(t => t.Month))
                {
                    List<im_employee> im_Employees = this.perforImEmployeeRepository.GetEntities(t => t.AllotID == item.ID);
                    if (im_Employees != null && im_Employees.Count > 0)
                    {
                        perDatas = Mapper.Map<List<PerDataEmployee>>(im_Employees);
                        break;
                    }
                }
            }

            List<im_employee> models = new List<im_employee>();
            foreach (PerDataEmployee item in perDatas)
            {
                im_employee data = Mapper.Map<im_employee>(item);
                data.SheetID = perSheet.ID;
                data.AllotID = allotId;
                // The source property is OthePerfor and the target is OtherPerfor, so this value
                // is copied by hand after mapping.
                data.OtherPerfor = item.OthePerfor;
                models.Add(data);
            }
            this.perforImEmployeeRepository.AddRange(models.ToArray());
        }

        /// <summary>
        /// Works the same as SaveEmployee but for clinic staff. The empty-sheet fallback reads
        /// earlier im_employee_clinic rows, not im_employee rows.
        /// </summary>
        private void SaveClinicEmployee(PerSheet sheet, int allotId)
        {
            per_sheet perSheet = new per_sheet
            {
                AllotID = allotId,
                SheetName = sheet.SheetName,
                Source = (int)SheetSource.Upload,//读取excel文件
                SheetType = (int)sheet.SheetType
            };
            this.perforPerSheetRepository.Add(perSheet);

            IEnumerable<PerDataClinicEmployee> perDatas = sheet.PerData.Select(t => (PerDataClinicEmployee)t);
            if (perDatas == null || perDatas.Count() <= 0)
            {
                per_allot per_Allot = this.perforPerallotRepository.GetEntity(t => t.ID == allotId);
                foreach (per_allot item in this.perforPerallotRepository.GetEntities(t => t.HospitalId == per_Allot.HospitalId).OrderByDescending(t => t.Year).ThenByDescending(t => t.Month))
                {
                    List<im_employee_clinic> im_Employees = this.perforImemployeeclinicRepository.GetEntities(t => t.AllotID == item.ID);
                    if (im_Employees != null && im_Employees.Count > 0)
                    {
                        perDatas = Mapper.Map<List<PerDataClinicEmployee>>(im_Employees);
                        break;
                    }
                }
            }

            List<im_employee_clinic> models = new List<im_employee_clinic>();
            foreach (PerDataClinicEmployee item in perDatas)
            {
                im_employee_clinic data = Mapper.Map<im_employee_clinic>(item);
                data.SheetID = perSheet.ID;
                data.AllotID = allotId;
                data.OtherPerfor = item.OthePerfor;
                models.Add(data);
            }
            this.perforImemployeeclinicRepository.AddRange(models.ToArray());
        }

        /// <summary>
        /// Reached by the normal account-basic entry. It looks for a per_sheet row of either
        /// account-basic type for this allot. In the usual order, SaveCommon has just created that
        /// row as AccountBasicSpecial, so here it is switched to AccountBasic and reused, and both
        /// entries' rows share one SheetID.
        /// </summary>
        private void SaveAccountBasic(PerSheet sheet, int allotId)
        {
            List<int> types = new List<int> { (int)SheetType.AccountBasicSpecial, (int)SheetType.AccountBasic };
            // If several rows match, only the first is reused.
            per_sheet perSheet = this.perforPerSheetRepository.GetEntities(w => w.AllotID == allotId && w.SheetType.HasValue && types.Contains(w.SheetType.Value))?.FirstOrDefault();
            if (perSheet != null)
            {
                perSheet.SheetType = (int)SheetType.AccountBasic;
                this.perforPerSheetRepository.Update(perSheet);
            }
            else
            {
                perSheet = new per_sheet
                {
                    AllotID = allotId,
                    SheetName = sheet.SheetName,
                    Source = (int)SheetSource.Upload,//读取excel文件
                    SheetType = (int)sheet.SheetType
                };
                this.perforPerSheetRepository.Add(perSheet);
            }

            IEnumerable<PerDataAccountBaisc> perDatas = sheet.PerData.Select(t => (PerDataAccountBaisc)t);
            List<im_accountbasic> models = new List<im_accountbasic>();
            foreach (PerDataAccountBaisc item in perDatas)
            {
                im_accountbasic data = Mapper.Map<im_accountbasic>(item);
                data.SheetID = perSheet.ID;
                data.AllotID = allotId;
                models.Add(data);
            }
            this.perforImaccountbasicRepository.AddRange(models.ToArray());
        }

        /// <summary>
        /// Has no empty-sheet fallback: an empty special-unit sheet still gets a per_sheet row but
        /// no im_specialunit rows.
        /// </summary>
        private void SaveSpecialUnit(PerSheet sheet, int allotId)
        {
            per_sheet perSheet = new per_sheet
            {
                AllotID = allotId,
                SheetName = sheet.SheetName,
                Source = (int)SheetSource.Upload,//读取excel文件
                SheetType = (int)sheet.SheetType
            };
            this.perforPerSheetRepository.Add(perSheet);

            IEnumerable<PerDataSpecialUnit> perDatas = sheet.PerData.Select(t => (PerDataSpecialUnit)t);
            List<im_specialunit> models = new List<im_specialunit>();
            foreach (PerDataSpecialUnit item in perDatas)
            {
                im_specialunit data = Mapper.Map<im_specialunit>(item);
                data.SheetID = perSheet.ID;
                data.AllotID = allotId;
                models.Add(data);
            }
            this.perforImspecialunitRepository.AddRange(models.ToArray());
        }

        /// <summary>
        /// Handles every type not matched in Save, including the AccountBasicSpecial entry. For
        /// that type an existing account-basic row for the allot is reused and set to AccountBasic;
        /// otherwise a new row keeps the sheet's own type.
        /// </summary>
        private void SaveCommon(PerSheet sheet, int allotId)
        {
            per_sheet perSheet = null;
            List<int> types = new List<int> { (int)SheetType.AccountBasicSpecial, (int)SheetType.AccountBasic };
            if (types.Any(type => type == (int)sheet.SheetType))
            {
                perSheet = this.perforPerSheetRepository.GetEntities(w => w.AllotID == allotId && w.SheetType.HasValue && types.Contains(w.SheetType.Value))?.FirstOrDefault();
                if (perSheet != null)
                {
                    perSheet.SheetType = (int)SheetType.AccountBasic;
                    this.perforPerSheetRepository.Update(perSheet);
                }
            }
            if (perSheet == null)
            {
                perSheet = new per_sheet
                {
                    AllotID = allotId,
                    SheetName = sheet.SheetName,
                    Source = (int)SheetSource.Upload,//读取excel文件
                    SheetType = (int)sheet.SheetType
                };
                this.perforPerSheetRepository.Add(perSheet);
            }

            List<im_header> headerModels = new List<im_header>();
            // Top-level headers are added one at a time because each child needs its parent's ID
            // as ParentID. Children are collected and inserted in one batch afterwards. Only one
            // level of children is stored; grandchildren are ignored.
            foreach (PerHeader head in sheet.PerHeader)
            {
                im_header h = Mapper.Map<im_header>(head);
                h.SheetID = perSheet.ID;
                h.AllotID = allotId;
                this.perforImHeaderRepository.Add(h);
                if (head.IsHasChildren)
                {
                    foreach (PerHeader child in head.Children)
                    {
                        im_header c = Mapper.Map<im_header>(child);
                        c.SheetID = perSheet.ID;
                        c.ParentID = h.ID;
                        c.AllotID = allotId;
                        headerModels.Add(c);
                    }
                }
            }
            this.perforImHeaderRepository.AddRange(headerModels.ToArray());


            List<im_data> dataModels = new List<im_data>();
            // Every item must be a PerData, or the cast throws.
            foreach (PerData item in sheet.PerData.Select(t => (PerData)t))
            {
                im_data data = Mapper.Map<im_data>(item);
                data.SheetID = perSheet.ID;
                data.AllotID = allotId;
                dataModels.Add(data);
            }
            this.perforImDataRepository.AddRange(dataModels.ToArray());
        }

        /// <summary>
        /// Dispatches by SheetType in the order the sheets were parsed, which places each special
        /// account-basic entry before its normal entry. It always returns true, and a failure
        /// inside a save method surfaces as an exception.
        /// </summary>
        private bool Save(PerExcel excel, int allotId)
        {
            #region 保存所有Sheet
            foreach (PerSheet sheet in excel.PerSheet)
            {
                this.logManageService.WriteMsg("保存基础数据", "开始保存数据 -- " + sheet.SheetName, (int)LogLevel.Information, allotId, "ReceiveMessage", true);
                if (sheet.SheetType == SheetType.Employee)
                    SaveEmployee(sheet, allotId);
                else if (sheet.SheetType == SheetType.ClinicEmployee)
                    SaveClinicEmployee(sheet, allotId);
                else if (sheet.SheetType == SheetType.AccountBasic)
                    SaveAccountBasic(sheet, allotId);
                else if (sheet.SheetType == SheetType.SpecialUnit)
                    SaveSpecialUnit(sheet, allotId);
                else
                    SaveCommon(sheet, allotId);
            }
            // Logged only after every sheet has been saved without an exception.
            this.logManageService.WriteMsg("保存基础数据", "基础数据保存完成!", (int)LogLevel.Information, allotId, "ReceiveMessage", true);
            #endregion
            return true;
        }
    }

}
