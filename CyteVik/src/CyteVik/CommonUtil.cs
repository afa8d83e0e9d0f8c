/*
 * Two small helpers: a reflection copy of properties between two values of the same type, and a
 * chained dictionary replacement on a string.
 */
using System.Collections.Generic;
using System.Reflection;

namespace CyteVik
{
    public static class CommonUtil
    {
        /// <summary>
        /// 通过反射把源对象的公共可读写属性复制到目标对象
        /// </summary>
        public static void DeepCopyByReflect<T>(T source, ref T dest)
        {
            object target = dest; // 值类型只装箱一次，写入同一个副本
            foreach (PropertyInfo pi in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // Indexers and properties that are read-only or write-only are skipped. Values are
                // assigned as they are, so reference-type properties end up shared.
                if (pi.CanRead && pi.CanWrite && pi.GetIndexParameters().Length == 0)
                    pi.SetValue(target, pi.GetValue(source));
            }
            // Writes the boxed copy back; for a struct, dest would otherwise keep its old value.
            dest = (T)target;
        }

        /// <summary>
        /// 按字典批量替换字符串
        /// </summary>
        public static string ReplaceMultiple(string str, Dictionary<string, string> replacements)
        {
            // Replacements run in dictionary order over the text already changed, so a later key
            // can match text put in by an earlier value.
            foreach (var pair in replacements)
                str = str.Replace(pair.Key, pair.Value);
            return str;
        }
    }
}
