/*
 * String helpers for stripping line breaks and for splitting without empty items.
 */
using System;

namespace Performance.Infrastructure
{
    public static class StringExtensions
    {
        /// <summary>
        /// 去除换行符
        /// </summary>
        public static string RemoveLineBreak(this string value)
        {
            // \r and \n are removed separately, so \r\n, lone \n and lone \r breaks all vanish. A
            // null input stays null.
            return value?.Replace("\r", "").Replace("\n", "");
        }

        /// <summary>
        /// 分割并去除空项
        /// </summary>
        public static string[] SplitRemoveEmpty(this string value, string separator)
        {
            if (string.IsNullOrEmpty(value))
                return new string[0];
            // Splitting "a,,b," on "," gives [a, b]. A blank item such as " " is kept, because
            // only zero-length items are dropped.
            return value.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
