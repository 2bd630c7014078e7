/*
 * Helpers for sequences and loosely typed dictionaries. GetValue hands any stored value that is
 * not already T to ConvertHelper.TryChangeType.
 */
using System.Collections.Generic;
using System.Linq;

namespace Performance.Infrastructure
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// 按值去重
        /// </summary>
        public static IEnumerable<T> ToDistinct<T>(this IEnumerable<T> source)
        {
            return source.Distinct();
        }

        /// <summary>
        /// 按键取值并转换，取不到或转换失败时返回默认值
        /// </summary>
        public static T GetValue<T>(this Dictionary<string, object> dict, string key, T defaultValue)
        {
            if (dict == null || !dict.TryGetValue(key, out var value) || value == null)
                return defaultValue;
            if (value is T t)
                return t;
            // For example, a stored "5" read as int? is not already int?, so TryChangeType unwraps
            // the nullable and returns 5. A stored "x" fails that conversion and yields
            // defaultValue.
            return ConvertHelper.TryChangeType(value, typeof(T), out var result) ? (T)result : defaultValue;
        }
    }
}
