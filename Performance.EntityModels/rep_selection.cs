using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Performance.EntityModels
{    /// <summary>
     /// 方案 - 方案详细
     /// </summary>
    [Table("rep_selection")]
    public class rep_selection
    {
        /// <summary>
        /// 编号
        /// </summary>
        [Key]
        public int ID { get; set; }


        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        ///排序号 
        /// </summary>
        public decimal? Sort { get; set; }

        /// <summary>
        /// 备注说明
        /// </summary>
        public string Content { get; set; }


        /// <summary>
        /// 计算方式
        /// </summary>
        public int Type { get; set; }


        /// <summary>
        /// 元素ID
        /// </summary>

        public string InputName { get; set; }

        /// <summary>
        ///  元素类型
        /// </summary>
        public string InputType { get; set; }

        /// <summary>
        /// 是否必须
        /// </summary>
        public int? Required { get; set; }

        /// <summary>
        /// 数据联动
        /// </summary>
        public int LoadType { get; set; }

        /// <summary>
        /// 联动元素ID
        /// </summary>
        public string LoadParent { get; set; }

        /// <summary>
        /// 默认值
        /// </summary>
        public int? DefaultType { get; set; }

        /// <summary>
        /// 默认值
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// SQL连接符
        /// </summary>
        public string Joint { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public int? State { get; set; }


        /// <summary>
        /// Nullable, unlike Type and LoadType. Those are non-nullable ints that read 0 when never
        /// set, while a missing AddTitle reads as null.
        /// </summary>
        public int? AddTitle { get; set; }
    }
}
