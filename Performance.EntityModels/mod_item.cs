using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{    /// <summary>
     /// 操作项设置
     /// </summary>
    [Table("mod_item")]
    public class mod_item
    {
        /// <summary>
        /// 编号
        /// </summary>
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// 模块ID
        /// </summary>
        public int? ModuleId { get; set; }

        /// <summary>
        /// 项名称
        /// </summary>
        public string ItemName { get; set; }

        /// <summary>
        /// 及格因子
        /// </summary>
        public decimal? FactorValue1 { get; set; }

        /// <summary>
        /// 全额因子
        /// </summary>
        public decimal? FactorValue2 { get; set; }

        /// <summary>
        /// 优秀因子
        /// </summary>
        public decimal? FactorValue3 { get; set; }

        /// <summary>
        /// 公式编号
        /// </summary>
        public int? ExtractId { get; set; }

        /// <summary>
        /// 方案编号
        /// </summary>
        public int? ConfigId { get; set; }

        /// <summary>
        /// 字典范围
        /// </summary>
        public string SelectionRange { get; set; }

        /// <summary>
        /// 只读
        /// </summary>
        public int? ReadOnly { get; set; }


    }
}
