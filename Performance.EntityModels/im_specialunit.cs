using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    /// <summary>
    /// 基础数据-管理人员
    /// </summary>
    [Table("im_specialunit")]
    public class im_specialunit
    {
		/// <summary>
		/// There is no RowNumber here, unlike the other import tables. Number is decimal, so a
		/// fractional headcount such as 2.5 is storable, whereas im_employee.PeopleNumber is an
		/// int. Quantity and QuantitativeIndicatorsValue are stored separately, and nothing in this
		/// class derives one from the other.
		/// </summary>
		[Key]			
        public int ID { get; set; }

        /// <summary>
        /// 批次ID
        /// </summary>
		public int? AllotID { get; set; }

        /// <summary>
        /// 表格Id
        /// </summary>
        public int? SheetID { get; set; }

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
        /// 专项指标
        /// </summary>
        public string QuantitativeIndicators { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal? Quantity { get; set; }

        /// <summary>
        /// 专项指标数值
        /// </summary>
        public decimal? QuantitativeIndicatorsValue { get; set; }

        /// <summary>
        /// 考核分
        /// </summary>
		public decimal? ScoringAverage { get; set; }

        /// <summary>
        /// 其它绩效
        /// </summary>
		public decimal? OtherPerfor { get; set; }

        /// <summary>
        /// 惩罚
        /// </summary>
		public decimal? Punishment { get; set; }

        /// <summary>
        /// 计算系数
        /// </summary>
		public decimal? Adjust { get; set; }
    }
}
