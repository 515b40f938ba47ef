using System;

namespace Utils
{
    public static class EnumHelper<T> where T : struct
    {
        /// <summary>
        /// Атрибут TAttr члена перечисления value, или null
        /// </summary>
        public static TAttr GetAttribute<TAttr>(T value) where TAttr : Attribute
        {
            var field = typeof(T).GetField(value.ToString());
            return field == null ? null : (TAttr)Attribute.GetCustomAttribute(field, typeof(TAttr), false);
        }
    }
}
