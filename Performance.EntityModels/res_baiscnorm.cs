using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    /// <summary>
    /// 结果-基础人员主号
    /// </summary>
    [Table("res_baiscnorm")]
    public class res_baiscnorm
    {
        /// <summary>
        /// 编号
        /// </summary>
        [Key]
        public int ID { get; set; }

        /// <summary>
        /// 批次
        /// </summary>
        public int? AllotID { get; set; }

        /// <summary>
        /// 表格
        /// </summary>
        public int? SheetID { get; set; }

        /// <summary>
        /// 职位名称
        /// </summary>
        public string PositionName { get; set; }

        /// <summary>
        /// 总金额
        /// </summary>
		public decimal? TotelValue { get; set; }

        /// <summary>
        /// 平均值
        /// </summary>
        public decimal? AvgValue { get; set; }

        /// <summary>
        /// 总人数
        /// </summary>
        public decimal? TotelNumber { get; set; }


    }
}
