using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{    /// <summary>
     /// 批次 - 提取批次
     /// </summary>
    [Table("per_allot")]
    public class per_allot
    {
        /// <summary>
        /// 批次ID
        /// </summary>
        [Key]
        public int ID { get; set; }

        /// <summary>
        /// 组织ID
        /// </summary>
        public int HospitalId { get; set; }

        /// <summary>
        /// 创建用户
        /// </summary>
        public int? CreateUser { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? CreateDate { get; set; }

        /// <summary>
        /// 年份
        /// </summary>
        public int Year { get; set; }

        /// <summary>
        /// 月份
        /// </summary>
        public int Month { get; set; }

        /// <summary>
        /// 可分配奖金
        /// </summary>
        public decimal? AllotFee { get; set; }

        /// <summary>
        /// 批次文件存储路径
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// 上传时间
        /// </summary>
        public DateTime? UploadDate { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public int States { get; set; }

        /// <summary>
        /// 备注说明
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 公式ExtractPath
        /// </summary>
        public string ExtractPath { get; set; }

        /// <summary>
        /// 是否正在提取数据
        /// </summary>
        public int? IsExtracting { get; set; }
    }
}
