/*
 * Finds the concrete classes in one assembly through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Performance.Infrastructure
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// 程序集中可赋值给 T 的非抽象类（不含接口）
        /// </summary>
        public static List<Type> GetClassType<T>(Assembly assembly)
        {
            // The result includes T itself when T is a concrete class. GetTypes throws
            // ReflectionTypeLoadException if any type in the assembly fails to load.
            return assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(T).IsAssignableFrom(t))
                .ToList();
        }
    }
}
