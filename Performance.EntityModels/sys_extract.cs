using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    /// <summary>
    /// 医院数据提取脚本
    /// </summary>
    [Table("sys_extract")]
    public class sys_extract
    {
        /// <summary>
        /// ID
        /// </summary>
        [Key]
        public int ID { get; set; }

        /// <summary>
        /// 医院ID
        /// </summary>
        public int HospitalId { get; set; }

        /// <summary>
        /// Sheet名称
        /// </summary>
        public string SheetName { get; set; }

        /// <summary>
        /// 提取脚本
        /// </summary>
        public string ExecuteScript { get; set; }

        /// <summary>
        /// 是否启用 1 启用
        /// </summary>
        public int IsEnable { get; set; }
    }
}
