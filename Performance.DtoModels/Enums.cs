/*
 * Defines the integer codes shared by requests, responses and stored columns: response results,
 * batch and redistribution states, unit and sheet types, log kinds, reference standards and report
 * filter operators. Many members are aliases that reuse another member's value, and several enums
 * are built from another enum's members. This ties their numbers to the source, so changing
 * AllotStates.GenerateSucceed also moves PerAllotStatusEnum.Complete and PerAllotStates.已审核.
 * Description attributes from System.ComponentModel carry display text for some members.
 */
using System.ComponentModel;

namespace Performance.DtoModels
{
    /// <summary>
    /// 接口返回状态
    /// </summary>
    public enum ResponseType
    {
        /// <summary>
        /// OK, 成功 and Success are one value, 1, so each compares equal to the others; 失败 likewise
        /// equals Error, 2.
        /// </summary>
        OK = 1,
        成功 = OK,
        Success = OK,
        Error = 2,
        失败 = Error,
        NoLogin = 3,
        ParameterError = 4,
        InterfaceError = 5,
        NoExistenceError = 6,
        SysError = 7,
        Disabled = 8,
    }

    /// <summary>
    /// 绩效批次状态（per_allot.States）
    /// </summary>
    public enum AllotStates
    {
        /// <summary>
        /// Values run from 0 to 9 in steps of one, and Filling is a second name for 6. Description
        /// sits only on the first name of a value, so reading the attribute from the Filling field
        /// finds none.
        /// </summary>
        [Description("数据未上传")]
        Default = 0,
        [Description("正在校验数据")]
        Checking = 1,
        [Description("数据验证通过")]
        Check = 2,
        [Description("数据验证错误")]
        Error = 3,
        [Description("等待生成")]
        等待生成 = 4,
        [Description("数据已确认")]
        Succeed = 5,
        [Description("绩效生成成功")]
        GenerateSucceed = 6,
        /// <summary>
        /// 生成流程设置的最终状态，即生成成功
        /// </summary>
        Filling = GenerateSucceed,
        [Description("程序异常")]
        UnknownError = 7,
        [Description("归档")]
        Archive = 8,
        [Description("绩效反馈")]
        绩效反馈 = 9,
    }

    /// <summary>
    /// 绩效批次完成状态
    /// </summary>
    public enum PerAllotStatusEnum
    {
        /// <summary>
        /// Complete evaluates to 6, taken from AllotStates.GenerateSucceed.
        /// </summary>
        Complete = AllotStates.GenerateSucceed,
    }

    /// <summary>
    /// 提取使用的已完成批次状态
    /// </summary>
    public enum PerAllotStates
    {
        /// <summary>
        /// 已审核 is 6 and 文件生成 is 8, the same numbers as the generated and archived AllotStates
        /// values.
        /// </summary>
        已审核 = AllotStates.GenerateSucceed,
        文件生成 = AllotStates.Archive,
    }

    /// <summary>
    /// 二次分配状态（per_againallot.States）
    /// </summary>
    public enum AgainAllotStatusEnum
    {
        wait = 1,
        WaitDo = 2,
        UploadFile = 3,
        DealFail = 4,
        /// <summary>
        /// DealComplete is 5 through AllotStates.Succeed, which keeps 1 to 5 contiguous; Delete
        /// then jumps to 9.
        /// </summary>
        DealComplete = AllotStates.Succeed,
        Delete = 9,
    }

    /// <summary>
    /// 二次分配系数类型（cof_again.Type）
    /// </summary>
    public enum PerAgainTypeEnum
    {
        Doctor = 1,
        Nurse = 2,
        Workload = 3,
    }

    public enum AccountingUnitEnum
    {
        /// <summary>
        /// NursePartent resolves to 2 through UnitType.护理组.
        /// </summary>
        NursePartent = UnitType.护理组,
    }

    /// <summary>
    /// 核算单元类型（im_data、im_accountbasic、res_account 的 UnitType）
    /// 医生组、护理组、医技组为 Sheet 中的名称，同值成员为其别名
    /// </summary>
    public enum UnitType
    {
        // 成员按值升序声明，同值时首个成员为 ToString 的名称
        医生组 = 1,
        /// <summary>
        /// Each alias equals its group value, so UnitType.临床 == UnitType.医生组 is true, and parsing
        /// the name 临床 yields 1.
        /// </summary>
        临床 = 1,
        住院 = 1,
        正副主任 = 1,
        护理组 = 2,
        护理 = 2,
        科室 = 2,
        正副护士长 = 2,
        医技组 = 3,
        医技 = 3,
        正副科长 = 3,
        /// <summary>
        /// Values 6 and 10 to 13 have no member.
        /// </summary>
        临床辅助 = 4,
        医技临床 = 5,
        护士 = 7,
        护士站 = 8,
        护士长 = 9,
        职能 = 14,
        药房 = 15,
        门诊护士长 = 16,
        SpecialUnit = 17,
    }

    public enum SheetUnitType
    {
        /// <summary>
        /// Repeats only the three group values 1 to 3 of UnitType, under the same names.
        /// </summary>
        医生组 = 1,
        护理组 = 2,
        医技组 = 3,
    }

    /// <summary>
    /// 人员类别（res_compute.AccountType）
    /// </summary>
    public enum AccountUnitType
    {
        /// <summary>
        /// Perfor is 0, the value an unset field of this type holds.
        /// </summary>
        Perfor = 0,
        医技执行科室 = 1,
        临床科室 = 2,
        护理部 = 3,
        业务执行科室 = 4,
        支持部门 = 5,
        其他人员 = 6,
        机关医院 = 7,
        军队医院 = 8,
    }

    /// <summary>
    /// Sheet 类型（per_sheet.SheetType、mod_module.SheetType、cof_check.Type）
    /// 同值成员为同一类型的别名
    /// </summary>
    public enum SheetType
    {
        /// <summary>
        /// Each alias shares the number of the Description-bearing member above it; for example,
        /// 手术组 is 5 like Expend. Nothing is declared for 6, 15, 17 to 19, 21 or 22. SheetType.护理组
        /// is 4 while UnitType.护理组 is 2, so the same name gives different numbers in the two enums.
        /// </summary>
        [Description("无法识别")]
        Unkonwn = 0,
        Null = Unkonwn,
        Unidentifiable = Unkonwn,
        About = Unkonwn,
        自定义 = Unkonwn,
        生成文件 = Unkonwn,
        [Description("医院人员名单")]
        Employee = 1,
        人员工资表 = Employee,
        [Description("临床人员名单")]
        ClinicEmployee = 2,
        [Description("收入")]
        Income = 3,
        标准收入 = Income,
        医生绩效 = Income,
        门诊收入 = Income,
        门诊_住院药占比 = Income,
        医技组 = Income,
        [Description("其他收入")]
        OtherIncome = 4,
        其他收入 = OtherIncome,
        其他绩效 = OtherIncome,
        全成本支出至酬金测算表 = OtherIncome,
        护理组 = OtherIncome,
        [Description("支出")]
        Expend = 5,
        支出项目 = Expend,
        成本支出表 = Expend,
        成本支出统计表 = Expend,
        手术组 = Expend,
        [Description("工作量")]
        Workload = 7,
        工作量项目 = Workload,
        工作量 = Workload,
        医护工作量绩效衡算表 = Workload,
        [Description("特殊核算单元")]
        SpecialUnit = 8,
        特殊核算单元 = SpecialUnit,
        特殊核算单元绩效测算表 = SpecialUnit,
        SpecialPerfor = SpecialUnit,
        [Description("科室经济核算汇总表")]
        DeptAccounting = 9,
        AccountBasic = DeptAccounting,
        科室基础数据 = DeptAccounting,
        临床科室医护绩效测算表 = DeptAccounting,
        [Description("医院核算等级医院")]
        医院核算等级医院 = 10,
        [Description("医院核算医生组")]
        医院核算医生组 = 11,
        [Description("医院核算护理组")]
        医院核算护理组 = 12,
        [Description("科室核算临床医生组")]
        科室核算临床医生组 = 13,
        科室工作量统计 = 科室核算临床医生组,
        [Description("科室核算临床护理组")]
        科室核算临床护理组 = 14,
        医生工作量统计 = 科室核算临床护理组,
        [Description("特殊科室核算")]
        SpecialAccounting = 16,
        AccountBasicSpecial = SpecialAccounting,
        [Description("特一科室")]
        特一科室 = 20,
        [Description("妇产科")]
        妇产科 = 23,
        // 提取（ExtractService）按固定表头写入的三类 Sheet：行政人员名单、4.1 科室医护绩效测算表、4.2 特殊核算单元
        公式计算 = Employee,
        临床科室护理组 = DeptAccounting,
        特殊科室 = SpecialUnit,
    }

    /// <summary>
    /// 科室详情数据来源（等于生成时保存的 Sheet 类型）
    /// </summary>
    public enum ImportDataSource
    {
        /// <summary>
        /// The values are 10, 11, 12, 14 and 8, each equal to a SheetType member, so a stored
        /// SheetType number can be cast straight to ImportDataSource.
        /// </summary>
        经济指标 = SheetType.医院核算等级医院,
        基础业务量工作量 = SheetType.医院核算医生组,
        护理工作质量年度指标 = SheetType.医院核算护理组,
        护理 = SheetType.科室核算临床护理组,
        专项收入 = SheetType.SpecialUnit,
    }

    public enum SheetName
    {
        /// <summary>
        /// RandlEmployee is 1 and CliniccalEmployee is 2.
        /// </summary>
        RandlEmployee = SheetType.Employee,
        CliniccalEmployee = SheetType.ClinicEmployee,
    }

    /// <summary>
    /// per_sheet.Source
    /// </summary>
    public enum SheetSource
    {
        Upload = 1,
    }

    public enum SheetSourceType
    {
        DefaultAdd = 2,
    }

    public enum ExcelVersion
    {
        /// <summary>
        /// Xlsx is 1 and Xls is 2; nothing is declared for 0.
        /// </summary>
        Xlsx = 1,
        Xls = 2,
    }

    /// <summary>
    /// 日志级别
    /// </summary>
    public enum LogLevel
    {
        Information = 1,
        Succeed = 2,
        Error = 3,
        Exception = 4,
    }

    /// <summary>
    /// 推送消息类型
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// 进度信息, Success, 操作日志 and 详细日志 are all 1 and compare equal; only 成功信息 (2), 错误信息 (3) and
        /// 出错日志 (4) are distinct.
        /// </summary>
        进度信息 = 1,
        Success = 1,
        操作日志 = 1,
        成功信息 = 2,
        详细日志 = 1,
        错误信息 = 3,
        出错日志 = 4,
    }

    /// <summary>
    /// 保底绩效参考标准（res_baiscnorm.PositionName）
    /// </summary>
    public enum MinimumType
    {
        /// <summary>
        /// MinimumType and PerforType both use 1 with the same Description text, so the display
        /// text alone does not tell which enum a value came from.
        /// </summary>
        [Description("临床科室主任人均绩效")]
        LH = 1,
        [Description("保底工作量临床组")]
        工作量临床组 = 2,
        [Description("保底工作量医技药房机关组")]
        工作量医技药房机关组 = 3,
        [Description("保底工作量护理组")]
        工作量护理组 = 4,
        [Description("自定义")]
        自定义 = 5,
    }

    /// <summary>
    /// 绩效基数核算参考对象（im_employee.FitPeople、res_baiscnorm.PositionName）
    /// </summary>
    public enum PerforType
    {
        /// <summary>
        /// Values run from 1 to 15 without gaps.
        /// </summary>
        [Description("临床科室主任人均绩效")]
        W = 1,
        [Description("科室均奖金")]
        科室均奖金 = 2,
        [Description("人均奖金")]
        人均奖金 = 3,
        [Description("床位均奖金")]
        床位均奖金 = 4,
        [Description("科室均工作量")]
        科室均工作量 = 5,
        [Description("床日均工作量")]
        床日均工作量 = 6,
        [Description("护理均工作量")]
        护理均工作量 = 7,
        [Description("护理均绩效")]
        护理均绩效 = 8,
        [Description("医技均绩效")]
        医技均绩效 = 9,
        [Description("机关医院奖")]
        机关医院奖 = 10,
        [Description("军队医院奖")]
        军队医院奖 = 11,
        [Description("护理干事奖")]
        护理干事奖 = 12,
        [Description("抢救人次")]
        Rescue = 13,
        [Description("抢救成功率")]
        RescueRate = 14,
        [Description("床位使用数")]
        BedDown = 15,
    }

    public enum Is
    {
        /// <summary>
        /// No is 0, so an unset Is field reads as No.
        /// </summary>
        No = 0,
        Yes = 1,
    }

    /// <summary>
    /// 选项状态
    /// </summary>
    public enum StateEnum
    {
        /// <summary>
        /// Numbering starts at 1, so a default 0 matches no member.
        /// </summary>
        Choosed = 1,
        Other = 2,
        Noneed = 3,
    }

    /// <summary>
    /// 二次分配审核状态（ag_secondallot.Status，1 未提交）
    /// </summary>
    public enum AuditStatus
    {
        /// <summary>
        /// Numbering starts at 2, so 0 has no member.
        /// </summary>
        待审核 = 2,
        通过 = 3,
        驳回 = 4,
    }

    /// <summary>
    /// 二次分配表头类型
    /// </summary>
    public enum HeadType
    {
        Config = 1,
        UserWrite = 2,
    }

    public enum SourceType
    {
        Person = 1,
    }

    public enum RowType
    {
        Head = 0,
    }

    public enum SQLOperator
    {
        /// <summary>
        /// Operators are numbered 1 to 5; 0 matches none.
        /// </summary>
        Equal = 1,
        InLike = 2,
        NoLike = 3,
        In = 4,
        NotIn = 5,
    }
}
