using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    /// <summary>
    /// 核算结果 - 人员绩效计算结果
    /// </summary>
    [Table("res_compute")]
    public class res_compute
    {
        /// <summary>
        /// ID
        /// </summary>
        [Key]
        public int ID { get; set; }

        /// <summary>
        /// 绩效批次ID
        /// </summary>
        public int? AllotID { get; set; }

        /// <summary>
        /// 核算单元类型
        /// </summary>
        public string UnitType { get; set; }

        /// <summary>
        /// 核算单元
        /// </summary>
        public string AccountingUnit { get; set; }

        /// <summary>
        /// 人员类别
        /// </summary>
        public string AccountType { get; set; }

        /// <summary>
        /// 人员姓名
        /// </summary>
        public string EmployeeName { get; set; }

        /// <summary>
        /// 绩效基数核算参考对象
        /// </summary>
        public string FitPeople { get; set; }

        /// <summary>
        /// 职称
        /// </summary>
        public string JobTitle { get; set; }

        /// <summary>
        /// 工号
        /// </summary>
        public string JobNumber { get; set; }

        /// <summary>
        /// 考核得分率
        /// </summary>
        public decimal? ScoreAverageRate { get; set; }

        /// <summary>
        /// 医院奖罚
        /// </summary>
        public decimal? Punishment { get; set; }

        /// <summary>
        /// 其他绩效
        /// </summary>
        public decimal? OtherPerfor { get; set; }

        /// <summary>
        /// 核算单元人员数量
        /// </summary>
        public decimal? Number { get; set; }

        /// <summary>
        /// 绩效合计
        /// </summary>
        public decimal? PerforTotal { get; set; }

        /// <summary>
        /// 人均绩效
        /// </summary>
        public decimal? Avg { get; set; }

        /// <summary>
        /// 效率绩效
        /// </summary>
        public decimal? Efficiency { get; set; }

        /// <summary>
        /// 规模绩效
        /// </summary>
        public decimal? Scale { get; set; }

        /// <summary>
        /// 调节系数
        /// </summary>
        public decimal? Adjust { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 发放系数
        /// </summary>
        public decimal? Grant { get; set; }

        /// <summary>
        /// 科主任/护士长人数
        /// </summary>
        public decimal? ManagerNumber { get; set; }

        /// <summary>
        /// 核算单元医生数
        /// </summary>
        public decimal? MedicalNumber { get; set; }

        /// <summary>
        /// 效率绩效人数
        /// </summary>
        public decimal? PermanentStaff { get; set; }

        /// <summary>
        /// 出勤率
        /// </summary>
        public decimal? Attendance { get; set; }

        /// <summary>
        /// 应发绩效
        /// </summary>
        public decimal? ShouldGiveFee { get; set; }

        /// <summary>
        /// 绩效合计
        /// </summary>
        public decimal? PerforSumFee { get; set; }

        /// <summary>
        /// 实发绩效
        /// </summary>
        public decimal? GiveFee { get; set; }

        /// <summary>
        /// 实发绩效（调节后）
        /// </summary>
        public decimal? RealGiveFee { get; set; }

        /// <summary>
        /// 参加工作时间
        /// </summary>
        public DateTime? WorkTime { get; set; }

        /// <summary>
        /// 岗位系数
        /// </summary>
        public decimal? PostCoefficient { get; set; }

        /// <summary>
        /// 工龄系数
        /// </summary>
        public decimal? WorkYear { get; set; }

        /// <summary>
        /// 基础绩效
        /// </summary>
        public decimal? BaiscNormValue { get; set; }

        /// <summary>
        /// 修改记录（JSON）
        /// </summary>
        public string ChangeLog { get; set; }
    }
}
