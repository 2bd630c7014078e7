using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{    /// <summary>
     /// 事项字典
     /// </summary>
    [Table("mod_dic")]
    public class mod_dic
    {
        /// <summary>
        /// 编号
        /// </summary>
        [Key]
        public int Id { get; set; }

        /// <summary>
        /// 组织机构编号
        /// </summary>
        public int? HospitalId { get; set; }

        /// <summary>
        /// 字典类型
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// 字典名称
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 配置方案
        /// </summary>
        public int? ConfigId { get; set; }

        /// <summary>
        /// 备注说明
        /// </summary>
        public string Remark { get; set; }


    }
}
