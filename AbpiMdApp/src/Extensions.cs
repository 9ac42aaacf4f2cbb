using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace AbpiMdApp
{
    public static class Extensions
    {
        /// <summary>
        /// Seconds since 1970-01-01 UTC, as local time.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTimeStamp).ToLocalTime();
        }

        /// <summary>
        /// A copy of each item, made by its own Clone.
        /// </summary>
        public static IEnumerable<T> Clone<T>(this IEnumerable<T> source) where T : ICloneable
        {
            return source.Select(item => (T)item.Clone()).ToList();
        }

        public static class EntityHelper<TSource, TTarget>
        {
            /// <summary>
            /// Copies every readable public property of the source onto the target's writable public property of the
            /// same name and a compatible type; get-only properties are skipped.
            /// </summary>
            public static void Copy(TSource source, TTarget target)
            {
                if (source == null || target == null)
                {
                    return;
                }
                foreach (PropertyInfo from in typeof(TSource).GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!from.CanRead || from.GetIndexParameters().Length > 0)
                    {
                        continue;
                    }
                    PropertyInfo to = typeof(TTarget).GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p =>
                        p.Name == from.Name && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0 && p.PropertyType.IsAssignableFrom(from.PropertyType));
                    to?.SetValue(target, from.GetValue(source, null), null);
                }
            }
        }
    }
}
