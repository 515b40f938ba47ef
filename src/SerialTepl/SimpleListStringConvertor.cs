/*
 * Gives a PropertyGrid property a drop-down list. GetStandardValuesSupported always returns true,
 * GetStandardValuesExclusive passes Exclusive through, and GetStandardValues turns Values into the
 * list, so a subclass only supplies those two properties.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SerialTepl
{
    /// <summary>
    /// Выпадающий список значений для PropertyGrid; Exclusive - можно ли ввести значение не из списка.
    /// </summary>
    public abstract class SimpleListStringConvertor<T> : TypeConverter
    {
        protected abstract bool Exclusive { get; }

        protected abstract IEnumerable<T> Values { get; }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return Exclusive;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Values is enumerated again and copied to an array on every call, so a subclass may
            // return a sequence that changes between openings of the drop-down.
            return new StandardValuesCollection(Values.ToArray());
        }
    }
}
