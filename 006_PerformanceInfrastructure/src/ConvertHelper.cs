/*
 * Conversions that never throw on bad input. TryInt and TryDecimal parse with the current culture.
 * To<T> and CollectionExtensions.GetValue both go through TryChangeType, which trims strings,
 * converts with the invariant culture and turns any exception into a false result.
 */
using System;
using System.Globalization;

namespace Performance.Infrastructure
{
    public static class ConvertHelper
    {
        public static int TryInt(string value, int defaultValue)
        {
            return int.TryParse(value, out int result) ? result : defaultValue;
        }

        public static decimal TryDecimal(string value, decimal defaultValue)
        {
            return decimal.TryParse(value, out decimal result) ? result : defaultValue;
        }

        /// <summary>
        /// 类型转换，支持可空类型；空值、空白或无法转换时返回 default(T)
        /// </summary>
        public static T To<T>(this object value)
        {
            if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
                return default(T);
            if (value is T t)
                return t;
            // For To<int?>("12") the target becomes int, and the boxed 12 that comes back unboxes
            // cleanly as int?.
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return TryChangeType(value, type, out var result) ? (T)result : default(T);
        }

        internal static bool TryChangeType(object value, Type type, out object result)
        {
            // Every exception is caught here, so To<int>("12.5") and To<int>("abc") both end as 0
            // instead of throwing.
            try
            {
                var input = value is string s ? s.Trim() : value;
                result = Convert.ChangeType(input, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
                return true;
            }
            catch
            {
                result = null;
                return false;
            }
        }
    }
}
