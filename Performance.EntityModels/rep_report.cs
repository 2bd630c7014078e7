using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{    /// <summary>
     /// 指标项明细
     /// </summary>
    [Table("rep_report")]
    public class rep_report
    {
        /// <summary>
        /// 编号
        /// </summary>
        [Key]
        public int ID { get; set; }

        /// <summary>
        /// 图类型
        /// </summary>
        public int? ChartType { get; set; }

        /// <summary>
        /// 显示排序
        /// </summary>
        public int? Sort { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// X轴或等于主标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// X轴名称
        /// </summary>
        public string XTitle { get; set; }


        /// <summary>
        /// X轴单位
        /// </summary>
        public string XUnit { get; set; }

        /// <summary>
        /// y轴名称,或等于副标题
        /// </summary>
        public string YTitle { get; set; }

        /// <summary>
        /// y轴单位
        /// </summary>
        public string YUnit { get; set; }

        /// <summary>
        /// 强制项名称
        /// </summary>
        public string VTitle { get; set; }

        /// <summary>
        /// 强制项单位
        /// </summary>
        public string VUnit { get; set; }

        /// <summary>
        /// 显示项名称
        /// </summary>
        public string NTitle { get; set; }

        /// <summary>
        /// 显示项单位
        /// </summary>
        public string NUnit { get; set; }

        /// <summary>
        /// 计算公式
        /// </summary>
        public string Formula { get; set; }


        /// <summary>
        /// 计算方式
        /// </summary>
        public int? DataType { get; set; }

        /// <summary>
        /// 筛选值
        /// </summary>
        public decimal? FilterValue { get; set; }


    }
}
