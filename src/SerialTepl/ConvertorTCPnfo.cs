/*
 * Type converter for TCPInfo that hides the IPAdr property while ServerMode is true and passes
 * every other property through unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SerialTepl
{
    class ConvertorTCPnfo : TypeConverter
    {
        public override bool GetPropertiesSupported(ITypeDescriptorContext context) => true;
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context,
                                                                   object value, Attribute[] attributes)
        {
            TCPInfo gsminfo = value as TCPInfo;
            // The caller's attribute filter is applied here, unlike ConvertorSerialBase, which
            // ignores it.
            PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(value, attributes);
            PropertyDescriptor re = pdc.Find("IPAdr", true);

            List<PropertyDescriptor> resultCollection = new List<PropertyDescriptor>();
            foreach (PropertyDescriptor descriptor in pdc)
            {
                // The property is matched by its exact name, so renaming IPAdr in TCPInfo would
                // leave it always shown.
                if (descriptor.Name == "IPAdr")
                {
                    if (!gsminfo.ServerMode)
                        resultCollection.Add(descriptor);
                }
                else
                {
                    resultCollection.Add(descriptor);
                }
            }
            return new PropertyDescriptorCollection(resultCollection.ToArray());
        }
    
    }



}
