/*
 * Runs and reports the second-stage split of a department's performance pay among its staff.
 * Generate reads an uploaded sheet through AgainService, computes per-employee amounts, and writes
 * a summary, employees, headers and cell data, all keyed by the again-allot ID. Detail reloads
 * those rows and rebuilds the same layout as an export sheet through SheetFormat, so Generate must
 * have succeeded first. GetAllotList creates a per_againallot record for each completed allocation
 * of the user's hospital that the user's department lacks, and Update attaches an uploaded file to
 * one record. Progress is tracked through the record's States value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Performance.DtoModels;
using Performance.DtoModels.AppSettings;
using Performance.EntityModels;
using Performance.Repository;
using AutoMapper;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.IO;

namespace Performance.Services
{
    public class AgainAllotService : IAutoInjection
    {
        /// <summary>
        /// Supplies NurseRole and DirectorRole, which Generate compares with the user's first role
        /// to choose which accounting rows set the department total.
        /// </summary>
        private Application application;
        private AgainService againService;
        private RoleService roleService;
        private ConfigService configService;
        private PerforCofagainRepository perforCofagainRepository;
        private PerforPeragainallotRepository perforPeragainallotRepository;
        private PerforResaccountRepository perforResaccountRepository;
        private PerforUserRepository perforUserRepository;
        private PerforUserhospitalRepository perforUserhospitalRepository;
        private PerforPerallotRepository perforPerallotRepository;
        private PerforAgagainsituationRepository perforAgagainsituationRepository;
        private PerforAgdataRepository perforAgdataRepository;
        private PerforAgemployeeRepository perforAgemployeeRepository;
        private PerforAgheaderRepository perforAgheaderRepository;
        public AgainAllotService(IOptions<Application> options,
                                AgainService againService,
                                RoleService roleService,
                                PerforCofagainRepository perforCofagainRepository,
                                PerforPeragainallotRepository perforPeragainallotRepository,
                                PerforResaccountRepository perforResaccountRepository,
                                PerforUserRepository perforUserRepository,
                                PerforUserhospitalRepository perforUserhospitalRepository,
                                PerforPerallotRepository perforPerallotRepository,
                                PerforAgagainsituationRepository perforAgagainsituationRepository,
                                PerforAgdataRepository perforAgdataRepository,
                                PerforAgemployeeRepository perforAgemployeeRepository,
                                PerforAgheaderRepository perforAgheaderRepository,
                                ConfigService configService)
        {
            this.application = options.Value;
            this.againService = againService;
            this.roleService = roleService;
            this.perforCofagainRepository = perforCofagainRepository;
            this.perforPeragainallotRepository = perforPeragainallotRepository;
            this.perforResaccountRepository = perforResaccountRepository;
            this.perforUserRepository = perforUserRepository;
            this.perforUserhospitalRepository = perforUserhospitalRepository;
            this.perforPerallotRepository = perforPerallotRepository;
            this.perforAgagainsituationRepository = perforAgagainsituationRepository;
            this.perforAgdataRepository = perforAgdataRepository;
            this.perforAgemployeeRepository = perforAgemployeeRepository;
            this.perforAgheaderRepository = perforAgheaderRepository;
            this.configService = configService;
        }

        /// <summary> 计算绩效二次分配
        /// </summary>
        /// <param name="request"></param>
        /// <param name="userId"></param>
        /// <param name="department"></param>
        /// <returns></returns>
        public bool Generate(AgainAllotRequest request, int userId, string department)
        {
            // A missing record makes Generate throw before the try block, so its state is not
            // changed to DealFail.
            var againAllot = this.perforPeragainallotRepository.GetEntity(t => t.ID == request.AgainAllotID);
            if (againAllot == null || againAllot.ID == 0)
            {
                throw new PerformanceException("绩效二次分配不存在");
            }
            List<sys_role> roles = this.roleService.GetRole(userId);
            // The record is marked WaitDo before any calculation. Every later outcome overwrites
            // this with DealComplete or DealFail.
            perforPeragainallotRepository.Update(againAllot, p => p.States = (int)AgainAllotStatusEnum.WaitDo);
            this.configService.ClearAgain(againAllot.ID);

            try
            {
                // The allocation's cof_again entries supply three parameters by Type. The Nurse
                // value scales the job share, the Workload value serves as full-attendance days,
                // and the Doctor value scales the workload share. A missing type leaves its
                // parameter null, and nullable arithmetic then makes every value derived from it
                // null.
                List<cof_again> cofAgains = this.perforCofagainRepository.GetEntities(t => t.AllotID == againAllot.AllotID);
                decimal? nurseFactor = cofAgains.FirstOrDefault(t => t.Type == (int)PerAgainTypeEnum.Nurse)?.Value;
                decimal? fullAttendanceDays = cofAgains.FirstOrDefault(t => t.Type == (int)PerAgainTypeEnum.Workload)?.Value;
                decimal? workloadFactor = cofAgains.FirstOrDefault(t => t.Type == (int)PerAgainTypeEnum.Doctor)?.Value;
                decimal? departmentTotal = 0;
                // Only the first role is checked. A nurse role reads the NursePartent row for the
                // department, a director role reads any other unit type, and any other role leaves
                // the total at 0.
                if (roles != null && roles.FirstOrDefault() != null && this.application.NurseRole == roles.FirstOrDefault().Type)
                {
                    departmentTotal = this.perforResaccountRepository.GetEntity(t => t.UnitType == (int)AccountingUnitEnum.NursePartent && t.AllotID == againAllot.AllotID && t.AccountingUnit == department)?.RealGiveFee;

                }
                else if (roles != null && roles.FirstOrDefault() != null && application.DirectorRole == roles.FirstOrDefault().Type)
                {
                    departmentTotal = this.perforResaccountRepository.GetEntity(t => t.UnitType != (int)AccountingUnitEnum.NursePartent && t.AllotID == againAllot.AllotID && t.AccountingUnit == department)?.RealGiveFee;
                }

                #region 读表格
                PerAgainExcel perAgainExcel = this.againService.ReadData(againAllot);


                // 出勤护士长
                decimal? nurseBoss = perAgainExcel.AgainEmployee.FirstOrDefault(t => t.JobTitle == "护士长")?.Attendance ?? 0;
                //  各录入计算项
                //  个人 职务系数
                //  个人 出勤
                //  个人 出勤职务系数
                // 个人 年资系数
                //   个人 出勤年资系数
                foreach (PerAgainEmployee employee in perAgainExcel.AgainEmployee)
                {
                    // Example: JobFactor 1.2, Attendance 20 and 22 full days give 1.2 × 20 / 22 ≈
                    // 1.0909. The year factor is scaled by attendance the same way.
                    employee.JobAttendanceFactor = employee.JobFactor * employee.Attendance / fullAttendanceDays;
                    employee.YearAttendanceFactor = employee.Attendance * employee.YearFactor / fullAttendanceDays;
                }
                // Money per unit of attendance-weighted seniority. Example: a total of 10000
                // spread over a summed YearAttendanceFactor of 50 gives 200.
                decimal? departmentFactorAvg = departmentTotal / perAgainExcel.AgainEmployee.Sum(t => t.YearAttendanceFactor);


                // 此处已初始化时一并处理 
                //  奖励 
                //  管理津贴 
                //  单独核算人员绩效 
               

                // 计算项
                //  科室总分  科室分总
                //  护士长绩效  护士长分配 
                //  职工平均得分   科室分除总分
                PerAgainSituation situation = new PerAgainSituation()
                {
                    DepartmentTotal = departmentTotal,
                    BossPerfor = departmentFactorAvg * nurseBoss / fullAttendanceDays,
                    NightShift = perAgainExcel.AgainEmployee.Sum(t => t.NightShift),
                    Award = perAgainExcel.AgainEmployee.Sum(t => t.Award),
                    Allowance = perAgainExcel.AgainEmployee.Sum(t => t.Allowance),
                    AlonePerfor = perAgainExcel.AgainEmployee.Sum(t => t.AlonePerfor),
                    Attendance = fullAttendanceDays,
                    DepartmentFactorAvg = departmentFactorAvg,
                };
                // 计算项
                situation.AllotPerfor = situation.DepartmentTotal - situation.BossPerfor - situation.Award - situation.Allowance - situation.AlonePerfor;
                // Job and workload pools are fixed shares of what remains after head pay, awards,
                // allowances and separately accounted pay are removed. Example: 10000 − 200 − 500
                // − 300 − 0 = 9000, and a factor of 0.4 gives a pool of 3600.
                situation.JobPerfor = situation.AllotPerfor * nurseFactor;
                situation.WorkloadPerfor = situation.AllotPerfor * workloadFactor;

                // Row numbers are captured with ToList before the loops, so the score and pay
                // cells appended below never add new rows to iterate.
                List<int?> rowNumbers = perAgainExcel.AgainData.Select(t => t.RowNumber).Distinct().ToList();
                foreach (int? rowNumber in rowNumbers)
                {
                    PerAgainEmployee employee = perAgainExcel.AgainEmployee.FirstOrDefault(t => t.RowNumber == rowNumber);
                    var workloadPerAgainData = perAgainExcel.AgainData.Where(t => t.RowNumber == rowNumber);
                    decimal? totalCellValueAcount = decimal.Zero;
                    foreach (PerAgainData workloadData in workloadPerAgainData)
                    {
                        // Cells flagged IsFactor == 1 count as FactorValue × CellValue, and others
                        // count at face value. Example: 0.5 × 40 = 20, plus a plain cell of 10,
                        // gives 30.
                        totalCellValueAcount += workloadData.IsFactor == 1 ? workloadData.FactorValue * workloadData.CellValue : workloadData.CellValue;
                    }
                    // The row total is weighted by the matching employee's YearFactor. A row with
                    // no employee yields null.
                    totalCellValueAcount = totalCellValueAcount * employee?.YearFactor;

                 
                    // The "工作量得分" header is created only on the first row. MergeCell grows so the
                    // parent header spans the extra column. Later rows find it and reuse its
                    // SignID, which is how SheetFormat places the value.
                    PerHeader header = perAgainExcel.Header.Children.FirstOrDefault(t => t.CellValue == "工作量得分");
                    if (header == null)
                    {
                        perAgainExcel.Header.MergeCell++;
                        header = new PerHeader(perAgainExcel.Header.Children.Max(t => t.PointRow), perAgainExcel.Header.Children.Max(t => t.PointCell), "工作量得分", 1, 1, 1, null, 1);
                        perAgainExcel.Header.Children.Add(header);
                    }
                    perAgainExcel.AgainData.Add(new PerAgainData(rowNumber.Value, "工作量得分", totalCellValueAcount, 1, 2,null, "", "", header.SignID));
                }

                foreach (int? rowNumber in rowNumbers)
                {
                    // Runs only after every row has its workload score, so each row's share is
                    // taken against the complete total.
                    decimal? totalCellValueAcount = perAgainExcel.AgainData.FirstOrDefault(t => t.RowNumber == rowNumber && t.TypeName == "工作量得分")?.CellValue;
                    decimal? totalCellValueAcountAll = perAgainExcel.AgainData.Where(t => t.TypeName == "工作量得分").Sum(t => t.CellValue);
                    // Example: a WorkloadPerfor of 6000 and a score of 30 out of a total of 120
                    // give 6000 × 30 / 120 = 1500, stored under "绩效工资".
                    decimal? allot = situation.WorkloadPerfor * (totalCellValueAcount / totalCellValueAcountAll);


                    // Created once and then reused, like the score header, with MergeCell widened
                    // again.
                    PerHeader header = perAgainExcel.Header.Children.FirstOrDefault(t => t.CellValue == "绩效工资");
                    if (header == null)
                    {
                        perAgainExcel.Header.MergeCell++;
                        header = new PerHeader(perAgainExcel.Header.Children.Max(t => t.PointRow), perAgainExcel.Header.Children.Max(t => t.PointCell), "绩效工资", 1, 1, 1, null, 1);
                        perAgainExcel.Header.Children.Add(header);
                    }

                    perAgainExcel.AgainData.Add(new PerAgainData(rowNumber.Value, "绩效工资", allot, 1, 2, null, "", "", header.SignID));
                }

                // Employees with these titles receive exactly BossPerfor as both fees. They get no
                // job share, workload share, awards or night shift.
                string[] specificJobTitles = { "护士长", "科主任" };
                foreach (PerAgainEmployee employee in perAgainExcel.AgainEmployee)
                {
                    if (specificJobTitles.Contains(employee.JobTitle))
                    {
                        employee.GiveFee = situation.BossPerfor;
                        employee.RealGiveFee = situation.BossPerfor;
                    }
                    else
                    {
                        // The job pool is split in proportion to JobAttendanceFactor. Example: a
                        // pool of 3600 and a factor of 1.0 out of a total of 12.0 give 300.
                        employee.JobAttendancePerfor = (situation.JobPerfor * employee.JobAttendanceFactor) / perAgainExcel.AgainEmployee.Sum(t => t.JobAttendanceFactor);
                        decimal? totalAllot = perAgainExcel.AgainData.FirstOrDefault(t => t.RowNumber == employee.RowNumber && t.TypeName == "绩效工资")?.CellValue;

                        // Null components count as 0, so a missing workload share or award lowers
                        // the sum instead of nulling it. Night shift is added only to RealGiveFee.
                        employee.GiveFee = employee.JobAttendancePerfor.GetValueOrDefault() + totalAllot.GetValueOrDefault() + employee.Award.GetValueOrDefault() + employee.Allowance.GetValueOrDefault() + employee.AlonePerfor.GetValueOrDefault();

                        employee.RealGiveFee = employee.GiveFee.GetValueOrDefault() + employee.NightShift.GetValueOrDefault();
                    }
                }

                #endregion

                #region 写库
                // Every persisted row is stamped with both the allocation ID and the again-allot
                // ID, because Detail reloads everything by AgainAllotID alone.
                EntityModels.ag_againsituation ag_againsituation = Mapper.Map<ag_againsituation>(situation);
                ag_againsituation.AllotID = againAllot.AllotID;
                ag_againsituation.AgainAllotID = againAllot.ID;
                this.perforAgagainsituationRepository.Add(ag_againsituation);

                List<ag_employee> ag_employees = Mapper.Map<List<ag_employee>>(perAgainExcel.AgainEmployee);
                ag_employees.ForEach(item =>
                {
                    item.AllotID = againAllot.AllotID;
                    item.AgainAllotID = againAllot.ID;
                });
                this.perforAgemployeeRepository.AddRange(ag_employees.ToArray());

                // The root header and its children are stored as separate ag_header rows. Detail
                // separates them again by the root's CellValue.
                ag_header ag_header = Mapper.Map<ag_header>(perAgainExcel.Header);
                ag_header.AllotID = againAllot.AllotID;
                ag_header.AgainAllotID = againAllot.ID;
                List<ag_header> ag_headers = Mapper.Map<List<ag_header>>(perAgainExcel.Header.Children);
                ag_headers.ForEach(item =>
                {
                    item.AllotID = againAllot.AllotID;
                    item.AgainAllotID = againAllot.ID;
                });
                this.perforAgheaderRepository.Add(ag_header);
                this.perforAgheaderRepository.AddRange(ag_headers.ToArray());

                List<ag_data> ag_datas = Mapper.Map<List<ag_data>>(perAgainExcel.AgainData);
                ag_datas.ForEach(item =>
                {
                    item.AllotID = againAllot.AllotID;
                    item.AgainAllotID = againAllot.ID;
                });
                this.perforAgdataRepository.AddRange(ag_datas.ToArray());
                // DealComplete is set only after all four tables have been written.
                perforPeragainallotRepository.Update(againAllot, p => p.States = (int)AgainAllotStatusEnum.DealComplete);
            }
            catch (Exception ex)
            {
                // Any failure in calculation or writing ends here. The full exception text is kept
                // in Remark, and the caller receives false instead of an exception.
                perforPeragainallotRepository.Update(againAllot, p =>{
                    p.States = (int)AgainAllotStatusEnum.DealFail;
                    p.Remark = ex.ToString();
                }  );
                return false;
            }
            #endregion

            return true;
        }


        /// <summary>
        /// Lays out the export. Columns 1–8 and the trailing columns span two header rows, while
        /// the parent header at column 9 spans one column per child. With 3 children, they occupy
        /// 9–11, "重点奖励" is 12, and "实发工资合计" is 17. The situation is returned unchanged alongside
        /// the sheet.
        /// </summary>
        private (SheetExportResponse, PerAgainSituation) SheetFormat(PerAgainExcel perAgainExcel, PerAgainSituation situation)
        {
            SheetExportResponse sheetExport = new SheetExportResponse("二次绩效分配表");
            Row rowOne = new Row(0);
            rowOne.Data.Add(new Cell(1, "姓名", 2, 1, false, false, ""));
            rowOne.Data.Add(new Cell(2, "职务", 2, 1, false, false, ""));
            rowOne.Data.Add(new Cell(3, "职称系数", 2, 1, false, false, ""));
            rowOne.Data.Add(new Cell(4, "出勤", 2, 1, false, false, ""));
            rowOne.Data.Add(new Cell(5, "职称出勤系数", 2, 1, false, false, ""));
            rowOne.Data.Add(new Cell(6, "年资", 2, 1, false, false, ""));
            rowOne.Data.Add(new Cell(7, "年资出勤系数", 2, 1, false, false, ""));
            rowOne.Data.Add(new Cell(8, "职称出勤绩效", 2, 1, false, false, ""));
            rowOne.Data.Add(new Cell(9, perAgainExcel.Header.CellValue, 1, perAgainExcel.Header.Children.Count, false, false, ""));
            rowOne.Data.Add(new Cell(9 + perAgainExcel.Header.Children.Count, "重点奖励", 2, 1, false, false, ""));
            rowOne.Data.Add(new Cell(10 + perAgainExcel.Header.Children.Count, "管理津贴", 2, 1, false, false, ""));
            rowOne.Data.Add(new Cell(11 + perAgainExcel.Header.Children.Count, "单独核算人员绩效", 2, 1, false, false, ""));
            rowOne.Data.Add(new Cell(12 + perAgainExcel.Header.Children.Count, "应发绩效工资金额", 2, 1, false, false, ""));
            rowOne.Data.Add(new Cell(13 + perAgainExcel.Header.Children.Count, "夜班费", 2, 1, false, false, ""));
            rowOne.Data.Add(new Cell(14 + perAgainExcel.Header.Children.Count, "实发工资合计", 2, 1, false, false, ""));
            Row rowTwo = new Row(1);

            // Second header row lists each child label from column 9 in stored order. Body rows
            // repeat this order, so the labels and values line up.
            int startpoint = 9;
            perAgainExcel.Header.Children.ForEach(t =>
            {
                rowTwo.Data.Add(new Cell(startpoint, t.CellValue, 1, 1, false, false, ""));
                startpoint++;
            });

            sheetExport.Header.Add(rowOne);
            sheetExport.Header.Add(rowTwo);

            for (int i = 0; i < perAgainExcel.AgainEmployee.Count(); i++)
            {
                PerAgainEmployee item = perAgainExcel.AgainEmployee.ElementAt(i);
                // Body rows are numbered from the employee index, starting at 0.
                Row rowbody = new Row(i);
                rowbody.Data.Add(new Cell(1, item.Name, 1, 1, false, false, ""));
                rowbody.Data.Add(new Cell(2, item.JobTitle, 1, 1, false, false, ""));
                rowbody.Data.Add(new Cell(3, item.JobFactor, 1, 1, false, false, ""));
                rowbody.Data.Add(new Cell(4, item.Attendance, 1, 1, false, false, ""));
                rowbody.Data.Add(new Cell(5, item.JobAttendanceFactor, 1, 1, false, false, ""));
                rowbody.Data.Add(new Cell(6, item.YearFactor, 1, 1, false, false, ""));
                rowbody.Data.Add(new Cell(7, item.YearAttendanceFactor, 1, 1, false, false, ""));
                rowbody.Data.Add(new Cell(8, item.JobAttendancePerfor, 1, 1, false, false, ""));

                IEnumerable<PerAgainData> againList = perAgainExcel.AgainData.Where(t => t.RowNumber == item.RowNumber);
                startpoint = 9;
                perAgainExcel.Header.Children.ForEach(t =>
                {
                    // A data cell is matched to its column through the header's SignID. An
                    // employee with no cell for that header gets a null value.
                    decimal? cellValue = againList.FirstOrDefault(s => t.SignID == s.SignID)?.CellValue;
                    rowbody.Data.Add(new Cell(startpoint, cellValue, 1, 1, false, false, ""));
                    startpoint++;
                });

                rowbody.Data.Add(new Cell(9 + perAgainExcel.Header.Children.Count, item.Award, 1, 1, false, false, ""));
                rowbody.Data.Add(new Cell(10 + perAgainExcel.Header.Children.Count, item.Allowance, 1, 1, false, false, ""));
                rowbody.Data.Add(new Cell(11 + perAgainExcel.Header.Children.Count, item.AlonePerfor, 1, 1, false, false, ""));
                rowbody.Data.Add(new Cell(12 + perAgainExcel.Header.Children.Count, item.GiveFee, 1, 1, false, false, ""));
                rowbody.Data.Add(new Cell(13 + perAgainExcel.Header.Children.Count, item.NightShift, 1, 1, false, false, ""));
                rowbody.Data.Add(new Cell(14 + perAgainExcel.Header.Children.Count, item.RealGiveFee, 1, 1, false, false, ""));
                sheetExport.Row.Add(rowbody);

            }
            return (sheetExport, situation);
        }
        /// <summary>
        /// Rebuilds the Generate result from stored rows only; no recalculation is done. A missing
        /// summary row still maps, but a missing root header aborts.
        /// </summary>
        public (SheetExportResponse sheet, PerAgainSituation Situation) Detail(AgainAllotRequest request)
        {
            EntityModels.per_againallot againAllot = this.perforPeragainallotRepository.GetEntity(t => t.ID == request.AgainAllotID);
            if (againAllot == null || againAllot.ID == 0)
            {
                throw new PerformanceException("绩效二次分配不存在");
            }

            PerAgainSituation situation = Mapper.Map<PerAgainSituation>(this.perforAgagainsituationRepository.GetEntity(t => t.AgainAllotID == againAllot.ID));
            List<ag_employee> employees = this.perforAgemployeeRepository.GetEntities(t => t.AgainAllotID == againAllot.ID);
            List<ag_header> headerData = this.perforAgheaderRepository.GetEntities(t => t.AgainAllotID == againAllot.ID);
            List<ag_data> ag_datas = this.perforAgdataRepository.GetEntities(t => t.AgainAllotID == againAllot.ID);
            // The root is recognized by the CellValue "工作量绩效工资". If it is absent, nothing has been
            // generated for this record yet.
            PerHeader headerRoot = Mapper.Map<PerHeader>(headerData?.FirstOrDefault(t => t.CellValue == "工作量绩效工资"));
            if (headerRoot == null)
            {
                throw new PerformanceException("绩效二次分配尚未生成");
            }
            // Every stored header other than the root becomes a child, including the columns
            // Generate added. Child order follows the order the repository returns.
            List<PerHeader> headerCells = Mapper.Map<List<PerHeader>>(headerData.Where(t => t.CellValue != "工作量绩效工资"));
            headerRoot.Children = headerCells;
            PerAgainExcel perAgainExcel = new PerAgainExcel()
            {
                Header = headerRoot,
                AgainData = Mapper.Map<List<PerAgainData>>(ag_datas),
                AgainEmployee = Mapper.Map<List<PerAgainEmployee>>(employees)
            };
            return this.SheetFormat(perAgainExcel, situation);

        }
        /// <summary> 文件上传
        /// </summary>
        /// <param name="allot"></param>
        /// <param name="againid"></param>
        /// <returns></returns>
        public bool Update(per_allot allot, int againid)
        {
            // Fetched by ID and then modified with the upload path, remark and time. The state
            // becomes UploadFile, which marks the record as ready for Generate.
            per_againallot perforPeragainallot = this.perforPeragainallotRepository.GetEntity(t => t.ID == againid);
            perforPeragainallot.ID = againid;
            perforPeragainallot.UploadDateTime = DateTime.Now;
            perforPeragainallot.Path = allot.Path;
            perforPeragainallot.Remark = allot.Remark;
            perforPeragainallot.States = (int)AgainAllotStatusEnum.UploadFile;
            // Returns the repository's result for the update.
            return this.perforPeragainallotRepository.Update(perforPeragainallot);
        }

        /// <summary>
        /// Lists the user's department records for completed allocations of the user's hospital,
        /// creating any missing ones first, newest year and month first.
        /// </summary>
        public List<AgainAllotResponse> GetAllotList(int userid)
        {
            sys_user user = this.perforUserRepository.GetEntity(t => t.ID == userid);
            if (user == null)
            {
                throw new NotImplementedException("人员ID无效");
            }
            sys_user_hospital hospital = this.perforUserhospitalRepository.GetEntity(t => t.UserID == userid);
            if (hospital == null)
            {
                throw new NotImplementedException("人员未选择医院");
            }
            List<per_allot> allot = perforPerallotRepository.GetEntities(t => t.HospitalId == hospital.HospitalID && t.States == (int)PerAllotStatusEnum.Complete);
            if (allot == null)
            {
                throw new NotImplementedException("该医院未生成绩效");
            }
            List<int> allotId = allot.Select(t => t.ID).ToList();

            // Records are matched by allocation and the user's Department. Other departments'
            // records for the same allocation are ignored.
            List<per_againallot> againallots = this.perforPeragainallotRepository.GetEntities(t => allotId.Contains(t.AllotID.Value) && t.Department == user.Department);
            List<int> existId = againallots == null ? new List<int>() : againallots.Select(t => t.AllotID.Value).ToList();
            // Allocations with no record yet for this department. Example: completed IDs {1,2,3}
            // with records for {1,3} leave {2}.
            List<int> exceptId = allotId.Except(existId).ToList();

            if (exceptId.Count > 0)
            {
                List<per_allot> newAllots = allot.Where(t => exceptId.Contains(t.ID)).ToList();
                IEnumerable<per_againallot> models = newAllots.Select(t =>
                {
                    // New records start in the wait state, attributed to the requesting user and
                    // department.
                    return new per_againallot()
                    {
                        AllotID = t.ID,
                        CreateUser = userid,
                        CreateDateTime = DateTime.Now,
                        Department = user.Department,
                        States = (int)AgainAllotStatusEnum.wait
                    };
                });
                perforPeragainallotRepository.AddRange(models.ToArray());
            }
            // Reloaded after the insert so the response includes both old and newly created
            // records.
            againallots = this.perforPeragainallotRepository.GetEntities(t => allotId.Contains(t.AllotID.Value) && t.Department == user.Department);

            List<AgainAllotResponse> response = Mapper.Map<List<AgainAllotResponse>>(againallots);

            response.ForEach(t =>
            {
                // Year and Month come from the parent allocation, which is the basis for the final
                // ordering.
                per_allot item = allot.Where(p => p.ID == t.AllotID).FirstOrDefault();
                t.Year = item.Year;
                t.Month = item.Month;
            });
            return response.OrderByDescending(t => t.Year).ThenByDescending(t => t.Month).ToList();
        }

        public EntityModels.per_againallot GetAgainallot(int againid)
        {
            // Records in the Delete state are filtered out even when the ID matches.
            return this.perforPeragainallotRepository.GetEntity(t => t.ID == againid && t.States != (int)AgainAllotStatusEnum.Delete);
        }
    }
}
