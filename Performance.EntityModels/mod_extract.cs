using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    /// <summary>
    /// 提取体系 - 提取公式
    /// </summary>
    [Table("mod_extract")]
    public class mod_extract
    {
        /// <summary>
        /// 编号
        /// </summary>
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// 组织机构
        /// </summary>
        public int? HospitalId { get; set; }

        /// <summary>
        /// 实际表名
        /// </summary>
        public string EName { get; set; }

        /// <summary>
        /// 脚本内容
        /// </summary>
        public string ExecuteScript { get; set; }

        /// <summary>
        /// 数据表来源（收入、工作量、绩效、 方案项目、 系数、其它）
        /// </summary>
        public int? ExecuteType { get; set; }

        /// <summary>
        /// 数据表性质（本期、全勤）
        /// </summary>
        public int? SourceType { get; set; }

        /// <summary>
        /// 说明
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 是否启用
        /// </summary>
        public int? IsEnable { get; set; }


    }
}
