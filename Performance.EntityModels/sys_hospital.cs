using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{
    /// <summary>
    /// 医院信息
    /// </summary>
    [Table("sys_hospital")]
    public class sys_hospital
    {
        /// <summary>
        /// ID
        /// </summary>
        [Key]
        public int ID { get; set; }

        /// <summary>
        /// 医院名称
        /// </summary>
        public string HosName { get; set; }

        /// <summary>
        /// 简称
        /// </summary>
        public string ShortName { get; set; }

        /// <summary>
        /// 医院等级
        /// </summary>
        public string HosLevel { get; set; }

        /// <summary>
        /// 医院类型
        /// </summary>
        public string HosType { get; set; }

        /// <summary>
        /// 医院区域编码
        /// </summary>
        public string AreaCode { get; set; }

        /// <summary>
        /// 状态 1 启用 2 禁用
        /// </summary>
        public int? States { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime? CreateDate { get; set; }

        /// <summary>
        /// 创建人
        /// </summary>
        public int? CreateUser { get; set; }

        /// <summary>
        /// 是否开启药占比
        /// </summary>
        public int? IsOpenDrugprop { get; set; }

        /// <summary>
        /// 是否开启科主任系数
        /// </summary>
        public int? IsOpenDirector { get; set; }

        /// <summary>
        /// 是否开启收入系数
        /// </summary>
        public int? IsOpenIncome { get; set; }

        /// <summary>
        /// 是否开启工龄系数
        /// </summary>
        public int? IsOpenWorkYear { get; set; }
    }
}
