/*
 * Reflection-driven XML persistence for object graphs, exposed as extension methods. Save and load
 * walk a value through a fixed chain: primitive (enum, number, bool, string), then struct, then
 * class. Classes and structs go through a proxy or their own members, and classes can also be
 * IList collections, so nested values recurse through the same chain. Members of nested objects
 * are written only when they carry XmlElement, XmlAttribute or XmlArray attributes, and loading
 * fills existing instances in place rather than constructing them. Listener objects are notified
 * around their own content, bracketed by Push and Pop on the shared args.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Obbelix.Helpers
{
    /// <summary>
    /// Each public method runs CheckArguments first, so every private helper below can rely on a
    /// non-null args.
    /// </summary>
    public static class XmlStorage
    {
        /// <summary> Folyamatosan bővülő típus lista a saját alosztályokkal </summary>
        static readonly System.Type[] KNOWN_PROXIES = new System.Type[] { typeof(ColorProxy), typeof(RectangleProxy), typeof(FontProxy), typeof(PointProxy) };

        /// <summary> Alapértelmezett gyüjteményelem név. </summary>
        const string CL_ARRAY_ELEMENT_NAME = @"Item";

        /// <summary> Attributum név, ahol eltároljuk a beszúrt objektum típusát. </summary>
        const string CL_VALUE_ATTRIBUTE_TYPE = @"Type";

        /// <summary>
        /// Nested member walks use these flags, so private fields and properties are visited as
        /// well. The public *Members entry points call GetProperties() and GetFields() without
        /// flags and see only public members.
        /// </summary>
        const BindingFlags BINDING_FLAGS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Ha egy típus alosztálya az ismetelt proxy alosztályoknak, akkor egy példányt készít
        /// az őshöz, ami képes arra, hogy a típust és a leszármazott objektumot is átkonvertálja
        /// egymásba.
        /// </summary>
        /// <param name="valueType"> Típus, amit proxy típusként meg lehet csinálni. </param>
        /// <returns> Példányosított osztály, vagy null </returns>
        static CustomTypeProxy CreateProxy(System.Type valueType)
        {
            // Only an exact type match counts: a proxy for Color is picked for Color but not for a
            // type derived from it.
            System.Type proxyType = KNOWN_PROXIES.FirstOrDefault(t => 
            {
                // For ColorProxy the base type is CustomTypeProxy<Color>, so proxyOf is
                // typeof(Color).
                System.Type proxyOf = t.BaseType.GetGenericArguments()[0];
                return proxyOf == valueType;
            });
            if (proxyType == null)
            {
                return null;
            }
            // A new proxy instance is made per call, so proxy fields never carry state between
            // values.
            return (CustomTypeProxy)System.Activator.CreateInstance(proxyType);
        }

        static string FilterAttributeName(MemberInfo info, string name = null)
        {
            // Blank attribute names fall back to the member name; for example, a bare [XmlElement]
            // on a property named Size produces an element named Size.
            return string.IsNullOrWhiteSpace(name) ? info.Name : name;
        }

        static string GetRootElementName(object obj)
        {
            // The root name comes from the runtime type, so SaveToXmlDocument and
            // LoadFromXmlDocument must be given objects of the same type for the name check to
            // pass.
            return obj.GetType().GetPrefferedXmlName();
        }

        static void SafeClear(object obj)
        {
            
        }

        private static bool IsPropertySerializable(PropertyInfo info)
        {
            // A property needs a getter and either a setter or a class type, since a get-only
            // class-typed property can still be loaded in place. Indexers are excluded because
            // they cannot be read without arguments.
            return info.CanRead && (info.CanWrite || info.PropertyType.IsClass) && info.GetIndexParameters().Length <= 0;
        }

        private static bool IsFieldSerializable(FieldInfo info)
        {
            // Every field passes here; what is actually written is decided later by the XML
            // attributes or by the caller's filter.
            return true;
        }

        /// <summary>
        /// Returns the item type T, not the interface itself. For example, List&lt;int&gt; gives
        /// int and string[] gives string.
        /// </summary>
        private static System.Type GetIListInterface(System.Type type)
        {
            if (type.IsClass)
            {
                // For a class, the first implemented IList<T> decides the item type.
                var interfaceList = type.GetInterfaces().FirstOrDefault(t => t.IsGenericType && (t.GetGenericTypeDefinition() == typeof(IList<>)));
                return (interfaceList == null) ? null : interfaceList.GetGenericArguments()[0];
            }
            // An interface counts only when it is IList<T> itself; other interfaces and all value
            // types give null.
            return (type.IsInterface && type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(IList<>))) ? type.GetGenericArguments()[0] : null;
        }

        private static void SerializeError()
        {
            throw new System.InvalidOperationException(@"invalid value or type");
        }

        private static void SerializeClassMembers(System.Type type, object value, XmlElement dest, XmlSerializationArgs args)
        {
            // Properties are written before fields, and load walks them in the same order.
            foreach (PropertyInfo info in type.GetProperties(BINDING_FLAGS))
            {
                if (IsPropertySerializable(info))
                {
                    // SerializeMember skips members that carry none of the XmlElement,
                    // XmlAttribute or XmlArray attributes, so passing this check alone does not
                    // write anything.
                    SerializeMember(info, info.PropertyType, info.GetValue(value, null), dest, args);
                }
            }
            foreach (FieldInfo info in type.GetFields(BINDING_FLAGS))
            {
                if (IsFieldSerializable(info))
                {
                    SerializeMember(info, info.FieldType, info.GetValue(value), dest, args);
                }
            }
        }

        /// <summary>
        /// dest is an XmlNode so the same code fills either an element's or an attribute's text.
        /// </summary>
        private static bool SerializePrimitive(object value, XmlNode dest, XmlSerializationArgs args, string itemName = null, System.Type type = null)
        {
            System.Action<string> serializeString = (v) =>
            {
                if (!string.IsNullOrWhiteSpace(v))
                {
                    // Blank values write no text at all, so a null or whitespace string saves as
                    // an empty node and later loads back as an empty string.
                    dest.InnerText = v;
                }
            };
            // A requested item name means the caller expects a collection, so primitives decline
            // and the chain moves on.
            if (itemName != null)
            {
                return false;
            }
            if (type == null)
            {
                type = value.GetType();
            }
            if (type.IsEnum)
            {
                // Enums are stored by member name, not by number.
                serializeString(System.Enum.GetName(type, value));
            }
            else if (type.IsPrimitive)
            {
                // The invariant culture keeps the text independent of the machine's settings; for
                // example, 1.5 is always written as "1.5", never "1,5".
                serializeString(System.Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (type == typeof(string))
            {
                serializeString((string)value);
            }
            else
            {
                return false;
            }
            return true;
        }

        private static bool SerializeProxy(System.Type type, object value, XmlElement dest, XmlSerializationArgs args, string itemName)
        {
            CustomTypeProxy proxy = CreateProxy(type);
            if (proxy == null)
            {
                return false;
            }
            // With a non-null argument Convert copies the value into the proxy's fields and
            // returns null; the proxy object itself is what gets written.
            proxy.Convert(value);
            // The proxy's fields are XmlAttribute members, so a Color of red 255, green 0, blue 0
            // becomes R="255" G="0" B="0" on dest. The proxy's runtime type is passed along, so no
            // Type attribute is added.
            SerializeMemberToElement(proxy, dest, args, itemName);
            return true;
        }

        private static bool SerializeClass(System.Type type, object value, XmlElement dest, XmlSerializationArgs args, string itemName)
        {
            IXmlStorageListener listener;

            // A null reference cannot be walked, so it falls through as unhandled and the caller
            // raises the error.
            if (!type.IsClass || (value == null))
            {
                return false;
            }
            // Proxies run before listeners and collections, so a proxied type is written only
            // through its proxy.
            if (SerializeProxy(type, value, dest, args, itemName))
            {
                return true;
            }
            listener = value as IXmlStorageListener;
            if (listener != null)
            {
                // Push runs before the notification and the matching Pop runs in the finally
                // block, so args stays balanced even when serializing the content throws.
                args.Push();
                listener.SaveToXmlElementNotify(dest, args);
            }
            try
            {
                // A collection still has its own attributed members written after its items, so a
                // list subclass can store extra settings next to them.
                bool handled = SerializeCollection(type, value, dest, args, itemName);
                if (!handled && (itemName != null))
                {
                    // An XmlArrayItem name is only meaningful for lists, so a class that is not a
                    // handled list makes this an error.
                    SerializeError();
                }
                SerializeClassMembers(type, value, dest, args);
            }
            finally
            {
                if (listener != null)
                {
                    args.Pop();
                }
            }
            return true;
        }

        private static bool SerializeCollection(System.Type type, object value, XmlElement dest, XmlSerializationArgs args, string itemName)
        {
            // XmlIgnoreCollection on the type makes a list be saved as a plain class, by its
            // members only.
            XmlIgnoreCollectionAttribute ign = ReflectionHelper.GetAttribute<XmlIgnoreCollectionAttribute>(type);
            if (ign != null)
            {
                return false;
            }
            System.Type itemType = GetIListInterface(type);
            if (itemType == null)
            {
                return false;
            }
            // The cast requires the object to implement the non-generic IList as well; List<T> and
            // arrays do.
            IList valueList = (IList)value;
            IList<XmlElement> fixedSizeHelper = null;
            if (valueList.IsFixedSize)
            {
                fixedSizeHelper = new List<XmlElement>();
            }
            //--
            foreach (var item in valueList)
            {
                // Each item gets its own child element; the typed XmlArrayItem name wins over the
                // default Item.
                XmlElement itemElem = dest.CreateChildElement(itemName ?? CL_ARRAY_ELEMENT_NAME);
                // This overload uses the item's own runtime type, so it never adds a Type
                // attribute itself; the collection writes it below instead.
                SerializeMemberToElement(item, itemElem, args, null);
                if (fixedSizeHelper != null)
                {
                    // Fix-méretű gyűjteményeknél nem tudunk elemeket törölni,
                    // ezért egy listában eltároljuk az elemeket
                    // és a végén kiszedjük az üresen maradtakat
                    fixedSizeHelper.Add(itemElem);
                }
                else
                {
                    // Attributum a képhez, hogy mit tettünk bele
                    System.Type itemRealType = item.GetType();
                    // The Type attribute is added only when the item is a subtype of the list's
                    // item type, so load can create the right class. For example, an object list
                    // holding 5 gets Type="System.Int32".
                    if (itemType != itemRealType)
                    {
                        itemElem.CreateChildAttribute(CL_VALUE_ATTRIBUTE_TYPE).InnerText = itemRealType.FullName;
                    }
                }
            }
            //--
            if (fixedSizeHelper != null)
            {// Fő-méretű gyűjteményeknél visszafele nézünk, hogy üresek-e, ha igen kivesszük
                // Walking backwards lets elements be removed without disturbing the indices still
                // to be visited. Only trailing empty item elements are removed.
                for (int i = fixedSizeHelper.Count-1; i >= 0; i--)
                {
                    // Removal stops at the first non-empty element from the end, so empty elements
                    // in the middle stay; load fills fixed-size lists by position and needs those
                    // gaps kept.
                    if (fixedSizeHelper[i].IsEmpty())
                    {
                        dest.RemoveChild(fixedSizeHelper[i]);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return true;
        }   

        private static bool SerializeStruct(System.Type type, object value, XmlElement dest, XmlSerializationArgs args, string itemName)
        {
            // Primitives are left to SerializePrimitive; enums also count as non-primitive value
            // types here but were already handled earlier in the chain.
            if (!type.IsValueType || type.IsPrimitive || itemName != null || value == null)
            {
                return false;
            }
            // Point and Rectangle are structs that reach their proxies through this path.
            if (SerializeProxy(type, value, dest, args, itemName))
            {
                return true;
            }
            // Any other struct is written member by member, exactly like a class.
            SerializeClassMembers(type, value, dest, args);
            return true;
        }

        private static bool SerializeMemberToElement(System.Type type, object value, XmlElement dest, XmlSerializationArgs args, string itemName)
        {
            if (value != null)
            {
                // When the runtime type differs from the declared one, the value is written as its
                // real type and the Type attribute records it. For example, an object-typed member
                // holding 3 gets Type="System.Int32" and text "3".
                System.Type realType = value.GetType();
                if (type != realType)
                {
                    type = realType;
                    dest.CreateChildAttribute(CL_VALUE_ATTRIBUTE_TYPE).InnerText = realType.FullName;
                }
            }
            // Order matters: string is a class but must be written as text, so primitives are
            // tried first, then structs, then classes.
            return  SerializePrimitive(value, dest, args, itemName, type) || 
                    SerializeStruct(type, value, dest, args, itemName) ||
                    SerializeClass(type, value, dest, args, itemName);
        }

        private static void SerializeMemberToElement(object value, XmlElement dest, XmlSerializationArgs args, string itemName)
        {
            // The value's own type is used, so value must not be null and no Type attribute is
            // written for it.
            if (!SerializeMemberToElement(value.GetType(), value, dest, args, itemName))
            {
                SerializeError();
            }
        }

        private static bool SerializeMemberToAttribute(System.Type type, object value, XmlAttribute dest, XmlSerializationArgs args, string itemName)
        {
            // Attributes hold only text, so only enums, primitives and strings can be stored this
            // way; anything else makes the caller throw.
            return SerializePrimitive(value, dest, args, itemName, type);
        }

        private static bool SerializeMemberToArray(System.Type type, object value, XmlElement dest, XmlSerializationArgs args, string itemName)
        {
            // XmlArray members write only the items, with no Type attribute, listener call or
            // class members for the list object itself.
            return SerializeCollection(type, value, dest, args, itemName);
        }

        private static void SerializeMember(MemberInfo info, System.Type type, object value, XmlElement dest, XmlSerializationArgs args)
        {
            bool serializeError = false;
            XmlArrayItemAttribute arrItem = ReflectionHelper.GetAttribute<XmlArrayItemAttribute>(info);
            // The XmlArrayItem name is handed down the chain and selects the collection path in
            // every handler it reaches.
            string itemName = (arrItem != null) ? arrItem.ElementName : null;
            if (value == null)
            {
                // XmlAllowNull lets a null member be skipped without writing any node. Without it,
                // a null string still writes an empty element, while a null class makes
                // SerializeClass decline and this method throw.
                if (ReflectionHelper.GetAttribute<XmlAllowNullAttribute>(info) != null)
                {
                    return;
                }
            }
            XmlElementAttribute xElem = ReflectionHelper.GetAttribute<XmlElementAttribute>(info);
            // Precedence is XmlElement, then XmlAttribute, then XmlArray; a member with none of
            // them is silently left out.
            if (xElem != null)
            {
                // The child node is created before the value is tried, and a failure throws rather
                // than removing it.
                serializeError = !SerializeMemberToElement(type, value, dest.CreateChildElement(FilterAttributeName(info, xElem.ElementName)), args, itemName);
            }
            else
            {
                XmlAttributeAttribute xAttr = ReflectionHelper.GetAttribute<XmlAttributeAttribute>(info);
                if (xAttr != null)
                {
                    serializeError = !SerializeMemberToAttribute(type, value, dest.CreateChildAttribute(FilterAttributeName(info, xAttr.AttributeName)), args, itemName);
                }
                else
                {
                    XmlArrayAttribute xArr = ReflectionHelper.GetAttribute<XmlArrayAttribute>(info);
                    if (xArr != null)
                    {
                        serializeError = !SerializeMemberToArray(type, value, dest.CreateChildElement(FilterAttributeName(info, xArr.ElementName)), args, itemName);
                    }
                }
            }
            if (serializeError)
            {
                SerializeError();
            }
        }

        private static void DeserializeError()
        {
            throw new System.InvalidOperationException(@"invalid value or type");
        }

        /// <summary>
        /// Values arrive by ref so a boxed struct can be updated through reflection; SetValue
        /// changes the box that the caller then keeps.
        /// </summary>
        private static void DeserializeClassMembers(System.Type type, ref object value, XmlElement source, XmlSerializationArgs args)
        {
            foreach (PropertyInfo info in type.GetProperties(BINDING_FLAGS))
            {
                if (IsPropertySerializable(info))
                {
                    // The current value is read first so existing objects, such as a get-only list
                    // property, are filled in place.
                    object subValue = info.GetValue(value, null);
                    // The setter runs only when a matching node was found and read; a missing node
                    // leaves the member unchanged.
                    if (DeserializeMember(info, info.PropertyType, source, ref subValue, args) && info.CanWrite)
                    {
                        info.SetValue(value, subValue, null);
                    }
                }
            }
            foreach (FieldInfo info in type.GetFields(BINDING_FLAGS))
            {
                if (IsFieldSerializable(info))
                {
                    object subValue = info.GetValue(value);
                    if (DeserializeMember(info, info.FieldType, source, ref subValue, args))
                    {
                        info.SetValue(value, subValue);
                    }
                }
            }
        }

        private static bool DeserializePrimitive(ref object value, XmlNode source, XmlSerializationArgs args, string itemName = null, System.Type type = null)
        {
            // A requested item name means a collection is expected, mirroring SerializePrimitive.
            if ((source == null) || (itemName != null))
            {
                return false;
            }
            if (type == null)
            {
                // Every caller here passes an explicit type, so value may be null when reading
                // into a fresh primitive.
                type = value.GetType();
            }
            if (type.IsEnum)
            {
                string v = source.InnerText;
                string[] names = System.Enum.GetNames(type);
                if (!string.IsNullOrEmpty(v))
                {
                    for (int i = 0; i < names.Length; ++i)
                    {
                        if (v == names[i])
                        {
                            // GetNames and GetValues return members in the same order, so index i
                            // maps a name to its value. Matching is exact and case-sensitive.
                            value = System.Enum.GetValues(type).GetValue(i);
                            return true;
                        }
                    }
                }
                // An empty or unknown enum name is an error rather than a fallback to a default.
                DeserializeError();
            }
            if (type.IsPrimitive)
            {
                string v = source.InnerText;
                if (string.IsNullOrEmpty(v))
                {
                    DeserializeError();
                }
                try
                {
                    // Parsing uses the invariant culture, matching the save side; "1.5" gives 1.5
                    // for a double.
                    value = System.Convert.ChangeType(v, type, CultureInfo.InvariantCulture);
                }
                catch
                {
                    // Unparsable text such as "abc" for an int returns false, and the calling
                    // chain turns that into an error.
                    return false;
                }
                return true;
            }
            if (type == typeof(string))
            {
                // Strings always succeed, including empty text, which gives an empty string.
                value = source.InnerText;
                return true;
            }
            return false;
        }

        private static bool DeserializeProxy(System.Type type, ref object value, XmlElement source, XmlSerializationArgs args, string itemName)
        {
            CustomTypeProxy proxy = CreateProxy(type);
            if (proxy == null)
            {
                return false;
            }
            object xmlValue = proxy;
            // The proxy object is read like any other class: its attribute fields are filled from
            // source.
            DeserializeMemberFromElement(ref xmlValue, source, args, itemName);
            // Convert with null builds the real value from the proxy fields, replacing value. For
            // colors, R, G and B only are stored, so FromArgb with three components gives a fully
            // opaque color.
            value = proxy.Convert(null);
            return true;
        }

        private static bool DeserializeClass(System.Type type, ref object value, XmlElement source, XmlSerializationArgs args, string itemName)
        {
            // Classes are never constructed here; value must already hold an instance, which is
            // then filled in place or replaced by a proxy result.
            if ((source == null) || (value == null) || !type.IsClass)
            {
                return false;
            }
            SafeClear(value);
            if (DeserializeProxy(type, ref value, source, args, itemName))
            {
                return true;
            }
            IXmlStorageListener listener = value as IXmlStorageListener;
            if (listener != null)
            {
                // The listener is notified before its content is loaded, inside the same Push and
                // Pop bracket used when saving.
                args.Push();
                listener.LoadFromXmlElementNotify(source, args);
            }

            try
            {
                bool handled = DeserializeCollection(type, ref value, source, args, itemName);
                if (!handled && (itemName != null))
                {
                    DeserializeError();
                }
                // Attributed members of a collection class are loaded after its items, in the same
                // order as save.
                DeserializeClassMembers(type, ref value, source, args);
            }
            finally
            {
                if (listener != null)
                {
                    args.Pop();
                }
            }
            return true;
        }

        private static bool DeserializeCollection(System.Type type, ref object value, XmlElement source, XmlSerializationArgs args, string itemName)
        {
            if (ReflectionHelper.GetAttribute<XmlIgnoreCollectionAttribute>(type) != null)
            {
                return false;
            }
            System.Type itemType = GetIListInterface(type);
            if ((source == null) || (itemType == null))
            {
                return false;
            }
            IList valueList = (IList)value;

            // Fix size esetén nem tudjuk törölni
            if (!valueList.IsFixedSize)
            {
                // Growable lists are emptied so the loaded items replace the old ones; fixed-size
                // lists keep their slots and are overwritten by position.
                valueList.Clear();
            }
            //--
            int fixedSizeListCounter = 0;
            foreach (XmlElement itemElem in source.GetChildElements(itemName ?? CL_ARRAY_ELEMENT_NAME))
            {
                if (valueList.IsFixedSize)
                {
                    // Checked before touching any slot so a zero-length array reads nothing; for
                    // example, with length 0 the loop breaks on the first element.
                    if (fixedSizeListCounter >= valueList.Count)
                    {
                        break;
                    }
                }
                // Megnézzük, hogy van-e típusmegadás, ha van azt használjuk
                System.Type objTypeUsed = itemType;
                // Type attributes are honoured only for growable lists; fixed-size slots reuse the
                // objects already there.
                if (!valueList.IsFixedSize)
                {
                    XmlAttribute objTypeAttr = itemElem.FindChildAttribute(CL_VALUE_ATTRIBUTE_TYPE);
                    if (objTypeAttr != null)
                    {
                        objTypeUsed = objTypeAttr.InnerText.FindType();
                        // The named type must resolve and fit the list's item type; otherwise
                        // loading fails instead of inserting an incompatible object.
                        if ((objTypeUsed == null) || !itemType.IsAssignableFrom(objTypeUsed))
                        {
                            DeserializeError();
                        }
                    }
                }

                object collItem = null;
                try
                {
                    /*
                     * Függvény, ahol lehetséges megmondani, hogy mi legyen a belerakott objektum.
                     * */
                    if (args.CollectionItemInitializer != null)
                    {
                        // args.CollectionItemInitializer may supply the new item for a type;
                        // returning null falls back to the default creation below.
                        collItem = args.CollectionItemInitializer(objTypeUsed);
                    }

                    if (collItem == null)
                    {
                        // Fixed-size lists reuse the existing slot value; strings start as an
                        // empty string because string has no parameterless constructor; any other
                        // type is created with Activator.
                        collItem = valueList.IsFixedSize ? valueList[fixedSizeListCounter] :
                                                           ((objTypeUsed == typeof(string)) ? string.Empty : System.Activator.CreateInstance(objTypeUsed));
                    }
                }
                catch
                {
                    // An item that cannot be created is skipped, and loading continues with the
                    // next element.
                    continue;
                }
                DeserializeMemberFromElement(ref collItem, itemElem, args, null);
                if (valueList.IsFixedSize)
                {
                    // Read-only fixed-size lists get their existing items filled in place but no
                    // slot is assigned; the counter still advances.
                    if (!valueList.IsReadOnly)
                    {
                        valueList[fixedSizeListCounter] = collItem;
                    }
                    fixedSizeListCounter++;
                    // Elements beyond the list's length are ignored; with fewer elements than
                    // slots, the later slots keep their old values.
                    if (fixedSizeListCounter >= valueList.Count)
                    {
                        break;
                    }
                }
                else
                {
                    // IList.Add returns the new index, so a negative result means the item was
                    // refused and the loop stops.
                    if (valueList.Add(collItem) < 0)
                    {// Nem sikerült hozzátenni - elkezd dobálni exceptionömket a listából, így ne folytassuk tovább!
                        break;
                    }
                }
            }
            return true;
        }

        private static bool DeserializeStruct(System.Type type, ref object value, XmlElement source, XmlSerializationArgs args, string itemName)
        {
            // Like classes, structs need an existing boxed value to fill member by member.
            if ((source == null) || (value == null) || (itemName != null) || !type.IsValueType || type.IsPrimitive)
            {
                return false;
            }
            if (DeserializeProxy(type, ref value, source, args, itemName))
            {
                return true;
            }
            DeserializeClassMembers(type, ref value, source, args);
            return true;
        }

        private static bool DeserializeMemberFromElement(System.Type type, ref object value, XmlElement source, XmlSerializationArgs args, string itemName)
        {
            XmlAttribute objTypeAttr = source.FindChildAttribute(CL_VALUE_ATTRIBUTE_TYPE);
            if (objTypeAttr != null)
            {
                // An unresolvable type name is an error.
                System.Type objTypeUsed = objTypeAttr.InnerText.FindType();
                if (objTypeUsed == null)
                {
                    DeserializeError();
                }
                // The recorded type replaces the declared one only when it is assignable; an
                // unrelated type name is ignored and the declared type is used.
                if (type.IsAssignableFrom(objTypeUsed))
                {
                    type = objTypeUsed; // Részosztály
                }
            }
            // Same order as saving: primitives, then structs, then classes.
            return DeserializePrimitive(ref value, source, args, itemName, type) ||
                   DeserializeStruct(type, ref value, source, args, itemName) ||
                   DeserializeClass(type, ref value, source, args, itemName);
        }

        private static void DeserializeMemberFromElement(ref object value, XmlElement source, XmlSerializationArgs args, string itemName)
        {
            // The value's runtime type drives the read, so value must be non-null.
            if (!DeserializeMemberFromElement(value.GetType(), ref value, source, args, itemName))
            {
                DeserializeError();
            }
        }

        private static bool DeserializeMemberFromAttribute(System.Type type, ref object value, XmlAttribute source, XmlSerializationArgs args, string itemName)
        {
            // Attributes can hold only primitives, enums or strings, mirroring
            // SerializeMemberToAttribute.
            return DeserializePrimitive(ref value, source, args, itemName, type);
        }

        private static bool DeserializeMemberFromArray(System.Type type, ref object value, XmlElement source, XmlSerializationArgs args, string itemName)
        {
            return DeserializeCollection(type, ref value, source, args, itemName);
        }

        private static bool DeserializeMember(MemberInfo info, System.Type type, XmlElement source, ref object value, XmlSerializationArgs args)
        {
            // Three states: null means no matching node was found, false means it was read
            // successfully, true means reading failed.
            bool? deSerializeError = null;
            string itemName;

            if (value == null)
            {
                if (ReflectionHelper.GetAttribute<XmlAllowNullAttribute>(info) != null)
                {
                    // A null member marked XmlAllowNull reports success and stays null.
                    return true; // Exceptiont ne dobjon
                }
            }
            XmlArrayItemAttribute arrItem = ReflectionHelper.GetAttribute<XmlArrayItemAttribute>(info);
            itemName = (arrItem != null) ? arrItem.ElementName : null;
            XmlElementAttribute xElem = ReflectionHelper.GetAttribute<XmlElementAttribute>(info);
            XmlElement xElemDst;
            // Lookup order is XmlElement, then XmlArray, then XmlAttribute.
            if (xElem != null)
            {
                xElemDst = source.FindChildElement(FilterAttributeName(info, xElem.ElementName), 0);
                if (xElemDst != null)
                {
                    deSerializeError = !DeserializeMemberFromElement(type, ref value, xElemDst, args, itemName);
                }
            }
            else
            {
                XmlArrayAttribute xArr = ReflectionHelper.GetAttribute<XmlArrayAttribute>(info);
                if (xArr != null)
                {
                    xElemDst = source.FindChildElement(FilterAttributeName(info, xArr.ElementName), 0);
                    if (xElemDst != null)
                    {
                        deSerializeError = !DeserializeMemberFromArray(type, ref value, xElemDst, args, itemName);
                    }
                }
                else
                {
                    XmlAttributeAttribute xAttr = ReflectionHelper.GetAttribute<XmlAttributeAttribute>(info);
                    if (xAttr != null)
                    {
                        XmlAttribute xAtrDst = source.FindChildAttribute(FilterAttributeName(info, xAttr.AttributeName));
                        if (xAtrDst != null)
                        {
                            deSerializeError = !DeserializeMemberFromAttribute(type, ref value, xAtrDst, args, itemName);
                        }
                    }
                }
            }
            if (deSerializeError.HasValue && deSerializeError.Value)
            {
                DeserializeError();
            }
            // True only when a node was found and read; the caller uses that to decide whether to
            // write the value back.
            return deSerializeError.HasValue;
        }

        private static void CheckArguments(object obj, XmlNode element, ref XmlSerializationArgs args)
        {
            if (obj == null)
            {
                throw new System.ArgumentNullException(@"obj");
            }
            if (element == null)
            {
                throw new System.ArgumentNullException(@"element");
            }
            if (args == null)
            {
                // A missing args is replaced by defaults through ref, so the caller passes the new
                // instance down the chain.
                args = new XmlSerializationArgs();
            }
        }

        static bool DefaultmemberFilter(MemberInfo info)
        {
            // Accepts every member, so without a caller filter all serializable public members are
            // processed.
            return true;
        }

        /// <summary> Visszaadja egy XML elemen, hogy mennyi gyűjteményelem van benne. </summary>
        public static int GetCollectionItemCount(this XmlElement element, string itemName = null)
        {
            // Counts the same child name that SerializeCollection writes, or the given
            // XmlArrayItem-style name.
            return element.GetChildElements(itemName ?? CL_ARRAY_ELEMENT_NAME).Count;
        }

        public static string GetPrefferedXmlItemName(this System.Type type)
        {
            var xRoot = ReflectionHelper.GetAttribute<XmlRootAttribute>(type);
            // The XmlRoot element name is used when the type has that attribute; otherwise the
            // default item name is returned.
            return (xRoot == null) ? CL_ARRAY_ELEMENT_NAME : xRoot.ElementName;
        }

        /// <summary> 
        /// Kiírja egy XML elemnek az összes mezőjét. 
        /// </summary>
        /// <param name="filter"> Visszatérhet false, akkor ne szerializáljon. </param>
        /// <param name="args"> Beállítások. Config node Save metódusa importálja. </param>
        public static void SaveToXmlElementMembers(this object obj, XmlElement element, System.Func<MemberInfo, bool> filter = null, XmlSerializationArgs args = null)
        {
            // Unlike nested members, public members here need no XML attribute: each one passing
            // the filter becomes a child element named after the member.
            CheckArguments(obj, element, ref args);
            if (filter == null)
            {
                filter = DefaultmemberFilter;
            }
            System.Type type = obj.GetType();
            foreach (PropertyInfo info in type.GetProperties())
            {
                if ((!IsPropertySerializable(info)) || (!filter(info)))
                {
                    continue;
                }
                object value = info.GetValue(obj, null);
                // The filter can skip members; for example, a filter returning info.Name !=
                // "Cache" leaves the Cache property out.
                bool serializeError = !SerializeMemberToElement(info.PropertyType, value, element.CreateChildElement(FilterAttributeName(info)), args, null);
                if (serializeError)
                {
                    SerializeError();
                }
            }
            foreach (FieldInfo info in type.GetFields())
            {
                if ((!IsFieldSerializable(info)) || (!filter(info)))
                {
                    continue;
                }
                object value = info.GetValue(obj);
                bool serializeError = !SerializeMemberToElement(info.FieldType, value, element.CreateChildElement(FilterAttributeName(info)), args, null);
                if (serializeError)
                {
                    SerializeError();
                }
            }
        }

        public static void SaveToXmlElement(this object obj, XmlElement element, XmlSerializationArgs args = null, string itemName = null)
        {
            CheckArguments(obj, element, ref args);
            // The object is written with its runtime type, so the element itself gets no Type
            // attribute.
            SerializeMemberToElement(obj, element, args, itemName);
        }

        public static object LoadFromXmlElement(this object obj, XmlElement element, XmlSerializationArgs args = null, string itemName = null)
        {
            CheckArguments(obj, element, ref args);
            // Primitives, structs and proxied types come back as new values, so callers must use
            // the returned object. For example, a boxed 0 loaded from an element with text 42
            // returns a boxed 42.
            DeserializeMemberFromElement(ref obj, element, args, itemName);
            return obj;
        }

        /// <summary> 
        /// Kiolvassa egy XML elemből egy adott obj tagjait. 
        /// </summary>
        /// <param name="filter"> Visszatérhet false, akkor ne szerializáljon. </param>
        /// <param name="args"> Beállítások. Config node Save metódusa importálja. </param>
        public static void LoadFromXmlElementMembers(this object obj, XmlElement element, System.Func<MemberInfo, bool> filter = null, XmlSerializationArgs args = null)
        {            
            CheckArguments(obj, element, ref args);
            if (filter == null)
            {
                filter = DefaultmemberFilter;
            }
            System.Type type = obj.GetType();
            foreach (var property in type.GetProperties())
            {
                if ((!IsPropertySerializable(property)) || (!filter(property)))
                {
                    continue;
                }
                // Members with no matching child element keep their current value.
                XmlElement valueElem = element.FindChildElement(FilterAttributeName(property), 0);
                if (valueElem == null)
                {
                    continue;
                }
                var value = property.GetValue(obj, null);
                if (!DeserializeMemberFromElement(property.PropertyType, ref value, valueElem, args, null))
                {
                    DeserializeError();
                    continue;
                }
                // Get-only properties are still loaded in place when they hold class instances;
                // only the setter call is skipped.
                if (property.CanWrite)
                {
                    property.SetValue(obj, value, null);
                }
            }
            foreach (var field in type.GetFields())
            {
                if ((!IsFieldSerializable(field)) || (!filter(field)))
                {
                    continue;
                }
                XmlElement valueElem = element.FindChildElement(FilterAttributeName(field), 0);
                if (valueElem == null)
                {
                    continue;
                }
                var value = field.GetValue(obj);
                if (!DeserializeMemberFromElement(field.FieldType, ref value, valueElem, args, null))
                {
                    DeserializeError();
                    continue;
                }
                field.SetValue(obj, value);
            }
        }

        /// <summary> 
        /// Betölti egy objektum tartalmát egy xml dokumentumból. 
        /// </summary>
        /// <param name="args"> Beállítások. Config node Save metódusa importálja. </param>
        /// <returns> A betöltött objektum, vagy null. </returns>
        public static object LoadFromXmlDocument(this object obj, XmlDocument document, XmlSerializationArgs args = null)
        {
            CheckArguments(obj, document, ref args);
            SafeClear(obj);
            XmlElement rootElement = document.DocumentElement;
            // A document whose root name does not match the object's type is rejected with null,
            // and the object is not read.
            if (!XmlHelper.ElementNameEquals(rootElement, GetRootElementName(obj)))
            {
                return null;
            }
            // The result may be a new object, for example for proxied or value types, so callers
            // should use it.
            return obj.LoadFromXmlElement(rootElement, args);
        }

        /// <summary> Tartalom elmentése obj objektumból dokumentumba. </summary>
        public static void SaveToXmlDocument(this object obj, XmlDocument document, XmlSerializationArgs args = null)
        {
            CheckArguments(obj, document, ref args);
            XmlElement rootElement = document.DocumentElement;
            if (rootElement != null)
            {
                // An XmlDocument holds only one root element, so the old root must be removed
                // before a new one is appended.
                document.RemoveChild(rootElement);
            }
            rootElement = document.CreateElement(GetRootElementName(obj));
            document.AppendChild(rootElement);
            obj.SaveToXmlElement(rootElement, args);
        }

        static void CheckArguments2(object obj, string fileName)
        {
            if (obj == null)
            {
                throw new System.ArgumentNullException(@"obj");
            }
            if (string.IsNullOrWhiteSpace(fileName))
            {
                // Whitespace-only paths are rejected as well as null and empty ones.
                throw new System.ArgumentNullException(@"fileName");
            }
        }

        /// <summary> 
        /// Betölti egy objektum tartalmát egy xml fileból. 
        /// </summary>
        /// <param name="args"> Beállítások. Config node Save metódusa importálja. </param>
        /// <returns> A betöltött objektum, vagy null. </returns>
        public static object LoadFromXmlFile(this object obj, string fileName, XmlSerializationArgs args = null)
        {
            CheckArguments2(obj, fileName);
            XmlDocument document = new XmlDocument();
            // With no resolver, loading does not fetch external resources such as DTDs referenced
            // by the file.
            document.XmlResolver = null;
            try
            {
                // Only errors while reading or parsing the file give null; errors while mapping
                // the XML onto the object still throw.
                document.Load(fileName);
            }
            catch
            {
                SafeClear(obj);
                return null;
            }
            return LoadFromXmlDocument(obj, document, args);
        }

        /// <summary> Objektum tartalmának xml fileba mentése. </summary>
        public static bool SaveToXmlFile(this object obj, string fileName, XmlSerializationArgs args = null)
        {
            CheckArguments2(obj, fileName);
            XmlDocument document = new XmlDocument();
            // Serialization errors throw here, before the try; only a failure to write the file
            // returns false.
            obj.SaveToXmlDocument(document, args);
            try
            {
                document.Save(fileName);
                return true;
            }
            catch {}
            return false;
        }

        /// <summary> Proxy object to keep generic serialization.</summary>
        private abstract class CustomTypeProxy
        {
            /// <summary> Convert the value between the proxy type and its original type.</summary>
            /// <param name="value"> Value to be converted, expected either an instance of the proxy type or an instance of the original type.</param>
            /// <returns> Object with the converted data. If value is an instance of the proxy type, an instance of the original type is returned and viceversa.</returns>
            public abstract object Convert(object value);
        }

        /// <summary>
        /// Carries no members; its type argument is what CreateProxy matches against the value's
        /// type.
        /// </summary>
        private abstract class CustomTypeProxy<T> : CustomTypeProxy
        {
        }

        private sealed class ColorProxy : CustomTypeProxy<Color>
        {
            [XmlAttribute]
            public int R;
            [XmlAttribute]
            public int G;
            [XmlAttribute]
            public int B;

            /// <summary>
            /// A non-null argument is copied into R, G and B and null is returned; a null argument
            /// builds the Color from those fields.
            /// </summary>
            public override object Convert(object value)
            {
                if (value == null)
                {
                    return Color.FromArgb(this.R, this.G, this.B);
                }
                Color colValue = (Color)value;
                this.R = colValue.R;
                this.G = colValue.G;
                this.B = colValue.B;
                return null;
            }
        }

        private sealed class RectangleProxy : CustomTypeProxy<Rectangle>
        {
            [XmlAttribute]
            public int Left;
            [XmlAttribute]
            public int Top;
            [XmlAttribute]
            public int Width;
            [XmlAttribute]
            public int Height;

            /// <summary>
            /// Left and Top map to the rectangle's X and Y, so Rectangle(10, 20, 30, 40) stores
            /// Left="10" Top="20" Width="30" Height="40".
            /// </summary>
            public override object Convert(object value)
            {
                if (value == null)
                {
                    return new Rectangle(this.Left, this.Top, this.Width, this.Height);
                }
                Rectangle rectValue = (Rectangle)value;
                this.Left = rectValue.Left;
                this.Top = rectValue.Top;
                this.Width = rectValue.Width;
                this.Height = rectValue.Height;
                return null;
            }
        }

        private sealed class FontProxy : CustomTypeProxy<Font>
        {
            [XmlAttribute]
            public string Name;
            [XmlAttribute]
            public float EmSize;
            [XmlAttribute]
            public FontStyle Style;
            [XmlAttribute]
            public GraphicsUnit Unit;
            [XmlAttribute]
            public byte CharSet;
            [XmlAttribute]
            public bool Vertical;

            /// <summary>
            /// Rebuilds the font from the name, size, style, unit, GDI character set and vertical
            /// flag read back from the attributes; the size is written in invariant form, such as
            /// "8.25".
            /// </summary>
            public override object Convert(object value)
            {
                if (value == null)
                {
                    return new Font(this.Name, this.EmSize, this.Style, this.Unit, this.CharSet, this.Vertical);
                }
                Font fontValue = (Font)value;
                this.Name = fontValue.Name;
                this.Style = fontValue.Style;
                this.EmSize = fontValue.Size;
                this.Unit = fontValue.Unit;
                this.CharSet = fontValue.GdiCharSet;
                this.Vertical = fontValue.GdiVerticalFont;
                return null;
            }
        }

        private sealed class PointProxy : CustomTypeProxy<Point>
        {
            [XmlAttribute]
            public int X;
            [XmlAttribute]
            public int Y;

            /// <summary>
            /// Same two-way contract as the other proxies: non-null input is copied into X and Y,
            /// null input builds a Point from them.
            /// </summary>
            public override object Convert(object value)
            {
                if (value == null)
                {
                    return new Point(X, Y);
                }
                Point pointValue = (Point)value;
                X = pointValue.X;
                Y = pointValue.Y;
                return null;
            }
        }

    }
}
