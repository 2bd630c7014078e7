using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    /// <summary>
    /// 数据检查日志
    /// </summary>
    [Table("log_check")]
    public class log_check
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
        /// 数据类型
        /// </summary>
        public int? Type { get; set; }

        /// <summary>
        /// 表格层级
        /// </summary>
        public int? Level { get; set; }


        /// <summary>
        /// 标题
        /// </summary>
        public string Titile { get; set; }

        /// <summary>
        /// 内容
        /// </summary>
        public string Message { get; set; }
    }
}
