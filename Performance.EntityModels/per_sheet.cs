using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{    /// <summary>
     /// 批次 - 表格
     /// </summary>
    [Table("per_sheet")]
    public class per_sheet
    {
        /// <summary>
        /// 表格编号
        /// </summary>
        [Key]
        public int ID { get; set; }

        /// <summary>
        /// 批次ID
        /// </summary>
        public int? AllotID { get; set; }

        /// <summary>
        /// 表名
        /// </summary>
        public string SheetName { get; set; }

        /// <summary>
        /// 表格类型
        /// </summary>
        public int? SheetType { get; set; }


        /// <summary>
        /// 数据源
        /// </summary>
        public int? Source { get; set; }
    }
}
