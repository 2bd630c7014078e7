using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    /// <summary>
    /// 计划指标 - 金额计划
    /// </summary>
    [Table("per_budget_amount")]
    public class per_budget_amount
    {
        /// <summary>
        /// 编号
        /// </summary>
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// 组织编号
        /// </summary>
        public int HospitalId { get; set; }

        /// <summary>
        /// 基年
        /// </summary>
        public int MainYear { get; set; }

        /// <summary>
        /// 计划年
        /// </summary>
        public int Year { get; set; }

        /// <summary>
        /// 医院总收入
        /// </summary>
        public decimal? HospitalRevenue { get; set; }

        /// <summary>
        /// 劳务费总额
        /// </summary>
        public decimal? TotalLaborCost { get; set; }

        /// <summary>
        /// 职工工资支出-固定部分
        /// </summary>
        public decimal? StaffSpendingFixed { get; set; }

        /// <summary>
        /// 职工工资支出-奖金部分
        /// </summary>
        public decimal? StaffSpendingBonus { get; set; }

        /// <summary>
        /// 绩效工资总额
        /// </summary>
        public decimal? TotalMeritPay { get; set; }

        /// <summary>
        /// 单位职工人数基数
        /// </summary>
        public decimal? AmountOfStaff { get; set; }

        /// <summary>
        /// 职工人均绩效水平
        /// </summary>
        public decimal? ThePerCapitaMerit { get; set; }

        /// <summary>
        /// 职工人均增幅
        /// </summary>
        public decimal? TheIncrementCapita { get; set; }

        /// <summary>
        /// 药品收入
        /// </summary>
        public decimal? TheDrugIncome { get; set; }

        /// <summary>
        /// 材料收入
        /// </summary>
        public decimal? MaterialIncome { get; set; }

        /// <summary>
        /// 总成本
        /// </summary>
        public decimal? TheCostInTotal { get; set; }

        /// <summary>
        /// 固定资产折旧费
        /// </summary>
        public decimal? DepreOfFixedAssets { get; set; }

        /// <summary>
        /// 无形资产摊销费
        /// </summary>
        public decimal? AmortOfIntangibleAssets { get; set; }

        /// <summary>
        /// 提取医疗意外保险费和医疗风险
        /// </summary>
        public decimal? MedicalRisk { get; set; }

        /// <summary>
        /// 其他
        /// </summary>
        public decimal? OtherExpenses { get; set; }

        /// <summary>
        /// 医院总支出
        /// </summary>
        public decimal? BalanceOfPayments { get; set; }

        /// <summary>
        /// 财政补助收入
        /// </summary>
        public decimal? FiscalSubsidies { get; set; }

        /// <summary>
        /// 医院总结余
        /// </summary>
        public decimal? TheTotalHospitalBalance { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? CreateTime { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public int? CreateUser { get; set; }

    }
}
