using System;
using System.Reflection;

namespace Obbelix.Helpers {
    public static class ReflectionHelper {
        /// <summary>
        /// Первый атрибут типа T у члена или типа, null если его нет.
        /// </summary>
        public static T GetAttribute<T>(MemberInfo member) where T : Attribute {
            return (T)Attribute.GetCustomAttribute(member, typeof(T));
        }
    }
}
