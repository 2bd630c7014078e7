using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    /// <summary>
    /// 短信记录
    /// </summary>
    [Table("sys_sms")]
    public class sys_sms
    {
        /// <summary>
        /// ID
        /// </summary>
        [Key]
        public int ID { get; set; }
    }
}
