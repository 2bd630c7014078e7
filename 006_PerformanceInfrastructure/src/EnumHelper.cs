/*
 * Lists an enum's members for display and looks up their [Description] text. GetItems builds one
 * EnumItem per distinct value and gets its text from GetDescription, which scans the enum's public
 * static fields for every member that shares that value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Performance.Infrastructure
{
    /// <summary>
    /// When no single field carries a value, as with a combined flags value, GetDescription falls
    /// back to ToString.
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// 枚举成员列表（名称、值、描述），同值的别名只取首个成员
        /// </summary>
        public static List<EnumItem> GetItems<T>() where T : Enum
        {
            // Convert.ToInt32 throws OverflowException for a member value outside the int range,
            // as a large long- or uint-based member would.
            return Enum.GetValues(typeof(T)).Cast<Enum>().Distinct().Select(t => new EnumItem
            {
                Name = t.ToString(),
                Value = Convert.ToInt32(t),
                Description = t.GetDescription()
            }).ToList();
        }

        /// <summary>
        /// [Description] 描述，无描述时返回名称
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            // 同值的别名中取带 [Description] 的成员
            return value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static).Where(t => t.GetValue(null).Equals(value))
                .Select(t => t.GetCustomAttribute<DescriptionAttribute>()?.Description).FirstOrDefault(t => t != null) ?? value.ToString();
        }
    }

    /// <summary>
    /// 枚举成员
    /// </summary>
    public class EnumItem
    {
        public string Name { get; set; }
        /// <summary>
        /// Holds Convert.ToInt32 of the member, so the enum's values must fit in int.
        /// </summary>
        public int Value { get; set; }
        public string Description { get; set; }
    }
}
