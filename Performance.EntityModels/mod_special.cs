using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{    /// <summary>
     /// 专项指标提成
     /// </summary>
    [Table("mod_special")]
    public class mod_special
    {
        /// <summary>
        /// 编号
        /// </summary>
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// 组织
        /// </summary>
        public int? HospitalId { get; set; }

        /// <summary>
        /// 科室
        /// </summary>
        public string Department { get; set; }

        /// <summary>
        /// 目标
        /// </summary>
        public string Target { get; set; }

        /// <summary>
        /// 目标系数
        /// </summary>
        public decimal? TargetFactor { get; set; }

        /// <summary>
        /// 调节系数
        /// </summary>
        public decimal? AdjustFactor { get; set; }

        /// <summary>
        /// 公式编号
        /// </summary>
        public int? ExtractId { get; set; }

        /// <summary>
        /// 方案编号
        /// </summary>
        public int? ConfigId { get; set; }


    }
}
