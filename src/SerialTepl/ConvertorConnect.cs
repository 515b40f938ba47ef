/*
 * Type converter that exposes only the browsable properties of a SerialPortBase; AttributesConnect
 * is an empty attribute class with no members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SerialTepl
{
    class AttributesConnect : Attribute
    {
        
    }

    class ConvertorSerialBase : TypeConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context) => true;
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context,
                                                                   object value, Attribute[] attributes)
        {
            SerialPortBase gsminfo = value as SerialPortBase;

            // Properties are read without the caller's attribute filter, so browsability is the
            // only test applied.
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(gsminfo, false);
            List<PropertyDescriptor> resultCollection = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor descriptor in pdc)
            {
                // A property without BrowsableAttribute gets the default, which is browsable, so
                // only properties marked false are dropped.
                var atr = descriptor.Attributes[typeof(BrowsableAttribute)] as BrowsableAttribute;
                if (atr.Browsable)
                    resultCollection.Add(descriptor);
            }
            var res = new PropertyDescriptorCollection(resultCollection.ToArray());
            return res;
        }
    }
}
