using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    /// <summary>
    /// 批次 - 重新提取批次(模拟核算批次)
    /// </summary>
    [Table("per_againallot")]
    public class per_againallot
    {
        /// <summary>
        /// 编号
        /// </summary>
        [Key]
        public int ID { get; set; }

        /// <summary>
        /// 批次编号
        /// </summary>
        public int? AllotID { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public int? CreateUser { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? CreateDateTime { get; set; }

        /// <summary>
        /// 上传时间
        /// </summary>
        public DateTime? UploadDateTime { get; set; }

        /// <summary>
        /// 科室
        /// </summary>
        public string Department { get; set; }

        /// <summary>
        /// 存储路径
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// 批次状态
        /// </summary>
        public int? States { get; set; }

        /// <summary>
        /// 备注说明
        /// </summary>
        public string Remark { get; set; }
    }
}
