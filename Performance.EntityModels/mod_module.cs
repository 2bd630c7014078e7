using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{    /// <summary>
     /// 模块设置
     /// </summary>
    [Table("mod_module")]
    public class mod_module
    {
        /// <summary>
        /// 编号
        /// </summary>
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// 组织ID
        /// </summary>
        public int? HospitalId { get; set; }

        /// <summary>
        /// 报表类型
        /// </summary>
        public int? SheetType { get; set; }

        /// <summary>
        /// 模块名称
        /// </summary>
        public string ModuleName { get; set; }

        /// <summary>
        /// 备注说明
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 提取公式
        /// </summary>
        public int? ExtractId { get; set; }

        /// <summary>
        /// 方案编号
        /// </summary>
        public int? ConfigId { get; set; }


        /// <summary>
        /// 只读报表
        /// </summary>
        public int? ReadOnly { get; set; }

        /// <summary>
        /// 是否生成模块
        /// </summary>
        public int? IsGenerated { get; set; }
    }
}
