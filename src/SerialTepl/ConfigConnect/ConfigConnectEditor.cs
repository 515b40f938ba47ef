/*
 * Supplies the property list that property grids and ConfigConnect.ToString show for a
 * ConfigConnect. The list holds the active connector's properties, the active settings properties
 * and the kind selector. Each one is wrapped in PropertyConfig, so it reads and writes its real
 * owner rather than the ConfigConnect passed in. GetProperties rebuilds the list on every call, so
 * changing TypeConnect changes which properties appear. A separate name list sets the display
 * order, and FilterProperties subscribers may change the list before the collection is built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Logging;

namespace SerialTepl.ConfigConnect
{
    public class ConfigConnectEditor : TypeConverter
    {
        public delegate void FilterPropertiesHandler(object sender, List<PropertyDescriptor> collection);

        /// <summary>
        /// Raised in finally with the mutable list, so subscribers also run when building failed
        /// and may then see a partial or empty list.
        /// </summary>
        public event FilterPropertiesHandler FilterProperties;

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Order: TypeConnect first, then the connector properties, each inserted at index 1 and so
        /// reversed, then the settings properties in their own order. Example: connector A, B and
        /// settings X give TypeConnect, B, A, X. Sort puts the listed names first in that order and
        /// the rest alphabetically.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            //список свойств
            List<PropertyDescriptor> ls = new List<PropertyDescriptor>();
            //список сортировки свойств
            List<string> ls1 = new List<string>();
            try
            {
                //get the target object
                ConfigConnect sampleobject = value as ConfigConnect;

                ls1.Add("TypeConnect");

                //Перебираем свойства коннектора и добавляем их в коллекцию
                PropertyDescriptorCollection col = TypeDescriptor.GetConverter(sampleobject.ConnectSerial).GetProperties(context, sampleobject.ConnectSerial, null);
                foreach (PropertyDescriptor pd2 in col)
                {
                    PropertyConfig pdv = new PropertyConfig(pd2, sampleobject.ConnectSerial);
                    ls.Add(pdv);
                    ls1.Insert(1, pdv.Name);
                }

                //Перебираем свойства настроек и добавляем их в коллекцию
                PropertyDescriptorCollection colName;
                // Uses the settings converter's own property list when it supports one, otherwise
                // the reflected properties; both are limited to browsable ones.
                if (TypeDescriptor.GetConverter(sampleobject.ConnectInfo).GetPropertiesSupported())
                {
                    colName = TypeDescriptor.GetConverter(sampleobject.ConnectInfo).GetProperties(
                        context,
                        sampleobject.ConnectInfo,
                        new Attribute[] { new BrowsableAttribute(true) });
                }
                else
                {
                    colName = TypeDescriptor.GetProperties(
                        sampleobject.ConnectInfo,
                        new Attribute[] { new BrowsableAttribute(true) });
                }
                foreach (PropertyDescriptor var in colName)
                {
                    PropertyConfig ppv = new PropertyConfig(var, sampleobject.ConnectInfo);
                    //удаляем ненужные свойства
                    if (var.Name == "ServerMode")
                    {
                        if(sampleobject.TypeConnect == EnTypeConnect.TFTPVzliot || sampleobject.TypeConnect == EnTypeConnect.UDP)
                            continue;

                        ppv.AddValueChanged(sampleobject, sampleobject.TypeConnectChange);
                    }

                    ls.Add(ppv);
                    ls1.Add(ppv.Name);
                }

                // Finds the TypeConnect property by its display-name attribute and gives it a
                // converter over the enum, so the grid shows a drop-down of the members'
                // description names.
                PropertyDescriptorCollection col3 = TypeDescriptor.GetProperties(sampleobject,new Attribute[] {new LocalizedTepl.LocalizedDisplayNameAttribute("TypeConnectName", typeof(ConfigConnect))});
                ListStringConvertor ls2 = new ListStringConvertor(typeof(EnTypeConnect));
                PropertyDescriptor pds = (PropertyDescriptor)col3[0];
                PropertyConfig ppvn = new PropertyConfig(pds, sampleobject);
                ppvn.SetConvertor(ls2);

                ls.Add(ppvn);
            }
            catch (Exception err)
            {
                Logger.AddMessage(err.Message);
                Logger.AddMessage(err.StackTrace);
            }
            finally
            {
                if (FilterProperties != null)
                    FilterProperties(this, ls);
            }

            PropertyDescriptorCollection pdcol = new PropertyDescriptorCollection(ls.ToArray());
            pdcol = pdcol.Sort(ls1.ToArray());

            return pdcol;
        }

        /// <summary>
        /// Redirects GetValue and SetValue to a fixed owner object and ignores the component the
        /// grid passes in. Category, display name, description and read-only state are copied once
        /// from the wrapped descriptor.
        /// </summary>
        protected class PropertyConfig : SimplePropertyDescriptor
        {
            private Object OwnerComponent;

            private PropertyDescriptor pd;
            
            private TypeConverter typeconvert;

            private string category;

            private string displayname;

            private string discription;

            private bool _readonly;
            
            private EventHandler eventhendls;

            public PropertyConfig(Type componentType, string name, Type propertyType) : base(componentType, name, propertyType) { }

            public PropertyConfig(PropertyDescriptor pd_, Object own_component) : this(pd_.ComponentType, pd_.Name, pd_.PropertyType)
            {
                pd = pd_;
                typeconvert = pd.Converter;
                OwnerComponent = own_component;
                category = pd.Category;
                displayname = pd.DisplayName;
                discription = pd.Description;
                _readonly = pd.IsReadOnly;
            }

            public override void SetValue(object component, object value)
            {
                pd.SetValue(OwnerComponent, value);

                if (eventhendls != null)
                {
                    try
                    {
                        // Handlers receive the component the grid passed, not the owner, and their
                        // exceptions are swallowed after the value is already set.
                        eventhendls(component, new EventArgs());
                    }
                    catch { };
                }
            }

            public override object GetValue(object component)
            {
                object val = pd.GetValue(OwnerComponent);

                return val;
            }

            public void SetConvertor(TypeConverter tc)
            {
                // Replaces the converter copied from the wrapped descriptor.
                typeconvert = tc;
            }

            public override TypeConverter Converter
            {
                get
                {
                    return typeconvert;
                }
            }

            public override string Category
            {
                get
                {
                    return category;
                }
            }

            public override string DisplayName
            {
                get
                {
                    return displayname;
                }
            }

            public override bool IsReadOnly
            {
                get
                {
                    return _readonly;
                }
            }

            public override string Description
            {
                get
                {
                    return discription;
                }
            }

            /// <summary>
            /// Handlers fire only through this descriptor's SetValue, not when the owner's value
            /// changes some other way.
            /// </summary>
            public override void AddValueChanged(object component, EventHandler handler)
            {
                eventhendls += handler;
            }
           
        }
    }
}
