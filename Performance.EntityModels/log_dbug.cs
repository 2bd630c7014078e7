using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    /// <summary>
    /// 系统日志
    /// </summary>
    [Table("log_dbug")]
    public class log_dbug
    {
        /// <summary>
        /// 编号
        /// </summary>
        [Key]
        public int ID { get; set; }


        /// <summary>
        /// 批次
        /// </summary>
        public int? AllotID { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? CreateTime { get; set; }

        /// <summary>
        /// 日志标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 日志内容
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 日志级别
        /// </summary>
        public int? Level { get; set; }

    }
}
