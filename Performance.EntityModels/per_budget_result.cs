/*
 * Maps one row of the per_budget_result table through data annotations, holding a hospital's plan
 * for a year and month: grant and adjustment amounts, a block of target amounts, a block of
 * matching ratios, non-performance spending with its share, and state and creator fields; the
 * class computes none of these values.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    /// <summary>
    /// 计划指标 - 医院计划
    /// </summary>
    [Table("per_budget_result")]
    public class per_budget_result
    {
        /// <summary>
        /// 编号
        /// </summary>
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// 组织
        /// </summary>
        public int HospitalId { get; set; }

        /// <summary>
        /// 年份
        /// </summary>
        public int Year { get; set; }

        /// <summary>
        /// 月份
        /// </summary>
        public int Month { get; set; }

        // 绩效盈余
        public decimal? Grant { get; set; }
        /// <summary>
        /// Adjust sits under the same grouping comment as Grant, and like every decimal here it is
        /// nullable, so an unset value reads as null rather than zero.
        /// </summary>
        public decimal? Adjust { get; set; }


        // 目标值
        public decimal? MedicalIncome { get; set; }
        /// <summary>
        /// Each target after MedicalIncome has a ratio partner below with a shortened name, for
        /// example PersonnelExpenditure with PersonExpendRatio.
        /// </summary>
        public decimal? PersonnelExpenditure { get; set; }
        public decimal? TheNewPerformance { get; set; }
        public decimal? MedicineProportion { get; set; }
        public decimal? MaterialCosts { get; set; }
        public decimal? TotalMedicine { get; set; }
        public decimal? DepreOfFixedAssets { get; set; }
        public decimal? OtherExpenses { get; set; }
        public decimal? TheCostInTotal { get; set; }
        public decimal? TheCostCombined { get; set; }

        // 比率值
        public decimal? PersonExpendRatio { get; set; }
        /// <summary>
        /// The nine ratios follow the same order as the targets above, skipping MedicalIncome.
        /// </summary>
        public decimal? NewPerformanceRatio { get; set; }
        public decimal? MedicinePropRatio { get; set; }
        public decimal? MaterialCostsRatio { get; set; }
        public decimal? TotalMedicineRatio { get; set; }
        public decimal? DepreOfFixedAssetsRatio { get; set; }
        public decimal? OtherExpensesRatio { get; set; }
        public decimal? TheCostInTotalRatio { get; set; }
        public decimal? TheCostCombinedRatio { get; set; }

        /// <summary>
        /// 非绩效支出
        /// </summary>
        public decimal? NoPerformanceExpenditure { get; set; }

        /// <summary>
        /// 非绩效支出占比
        /// </summary>
        public decimal? NoPerformanceExpenditureRatio { get; set; }

        /// <summary>
        /// 操作状态
        /// </summary>
        public int States { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime? CreateDate { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        public int? CreateUser { get; set; }

    }
}
