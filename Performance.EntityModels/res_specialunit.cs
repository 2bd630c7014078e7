using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    /// <summary>
    /// 核算结果 - 特殊核算单元
    /// </summary>
    [Table("res_specialunit")]
    public class res_specialunit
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
        /// 核算单元
        /// </summary>
        public string AccountingUnit { get; set; }

        /// <summary>
        /// 科室
        /// </summary>
        public string Department { get; set; }

        /// <summary>
        /// 人数
        /// </summary>
        public decimal? Number { get; set; }

        /// <summary>
        /// 量化指标
        /// </summary>
        public string QuantitativeIndicators { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal? Quantity { get; set; }

        /// <summary>
        /// 量化指标绩效分值
        /// </summary>
        public decimal? QuantitativeIndicatorsValue { get; set; }

        /// <summary>
        /// 考核得分率
        /// </summary>
        public decimal? ScoringAverage { get; set; }

        /// <summary>
        /// 其他绩效
        /// </summary>
        public decimal? OtherPerfor { get; set; }

        /// <summary>
        /// 医院奖罚
        /// </summary>
        public decimal? Punishment { get; set; }

        /// <summary>
        /// 调节系数
        /// </summary>
        public decimal? Adjust { get; set; }

        /// <summary>
        /// 应发绩效
        /// </summary>
        public decimal? GiveFee { get; set; }

        /// <summary>
        /// 实发绩效
        /// </summary>
        public decimal? RealGiveFee { get; set; }

        /// <summary>
        /// 人均绩效
        /// </summary>
        public decimal? Avg { get; set; }

        /// <summary>
        /// 绩效合计
        /// </summary>
        public decimal? ResultsTotalFee { get; set; }
    }
}
