using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    /// <summary>
    /// 医院数据库连接配置
    /// </summary>
    [Table("sys_hospitalconfig")]
    public class sys_hospitalconfig
    {
        /// <summary>
        /// ID
        /// </summary>
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// 医院ID
        /// </summary>
        public int? HospitalId { get; set; }

        /// <summary>
        /// 数据库地址
        /// </summary>
        public string DbSource { get; set; }

        /// <summary>
        /// 数据库名称
        /// </summary>
        public string DbName { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string DbUser { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string DbPassword { get; set; }

        /// <summary>
        /// 数据库类型
        /// </summary>
        public int DataBaseType { get; set; }
    }
}
