using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    /// <summary>
    /// 用户医院关联
    /// </summary>
    [Table("sys_user_hospital")]
    public class sys_user_hospital
    {
        /// <summary>
        /// ID
        /// </summary>
        [Key]
        public int ID { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public int? UserID { get; set; }

        /// <summary>
        /// 医院ID
        /// </summary>
        public int? HospitalID { get; set; }
    }
}
