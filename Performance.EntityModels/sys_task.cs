using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    /// <summary>
    /// 任务记录
    /// </summary>
    [Table("sys_task")]
    public class sys_task
    {
        /// <summary>
        /// ID
        /// </summary>
        [Key]
        public int ID { get; set; }
    }
}
