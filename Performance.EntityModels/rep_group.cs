using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    /// <summary>
    /// 方案 - 方案明细
    /// </summary>
    [Table("rep_group")]
    public class rep_group
    {
        /// <summary>
        /// 区域编号
        /// </summary>
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// 方案编号
        /// </summary>
        public int? GroupId { get; set; }

        /// <summary>
        /// 指标编号
        /// </summary>
        public int? ReportId { get; set; }

        /// <summary>
        /// 操作组名
        /// </summary>
        public string GroupName { get; set; }


    }
}
