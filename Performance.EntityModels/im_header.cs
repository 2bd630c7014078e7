using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    /// <summary>
    /// 基础数据-表头数据
    /// </summary>
    [Table("im_header")]
    public class im_header
    {
        /// <summary>
        /// 表格ID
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
        /// 父级ID
        /// </summary>
        public int? ParentID { get; set; }

        /// <summary>
        /// 标记行
        /// </summary>
        public int? PointRow { get; set; }

        /// <summary>
        /// 标记列
        /// </summary>
        public int? PointCell { get; set; }

        /// <summary>
        /// 是否合并
        /// </summary>
        public int? IsMerge { get; set; }

        /// <summary>
        /// 合并行
        /// </summary>
        public int? MergeRow { get; set; }


        /// <summary>
        /// 合并列
        /// </summary>
        public int? MergeCell { get; set; }

        /// <summary>
        /// 单元格数值
        /// </summary>
        public string CellValue { get; set; }

        /// <summary>
        /// 数字签名
        /// </summary>
        public string SignID { get; set; }

        /// <summary>
        /// 是否是合计
        /// </summary>
        public int? IsTotal { get; set; }
    }
}
