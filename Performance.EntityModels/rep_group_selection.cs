using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    /// <summary>
    /// 方案 - 方案类型
    /// </summary>
    [Table("rep_group_selection")]
    public class rep_group_selection
    {
        /// <summary>
        /// 编号
        /// </summary>
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// 方案编号
        /// </summary>
        public int? GroupId { get; set; }

        /// <summary>
        /// 方案类型
        /// </summary>
        public int? SelectionId { get; set; }


    }
}
