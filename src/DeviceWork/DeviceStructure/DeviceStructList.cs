/*
 * Keeps a list of devices and moves it to and from XML files, either plain or encrypted by
 * EncryptDecrypt with a fixed key. Loading decrypts into a stream and deserializes it. Saving
 * serializes to a side file with ".dec" appended and then encrypts that file into the target.
 * Every load and save catches all exceptions and reports failure as null or false.
 */
using CSEncryptDecrypt;
using System.Xml.Serialization;
using System;

namespace DeviceWork.DeviceStructure
{
	public class DeviceStructList
	{
		/// <summary>
		/// The same key is passed to both EncryptFile and DecryptFile, so save and load share it.
		/// </summary>
		const string sSecretKey = "CHANGEME";

		System.Collections.ArrayList devices;

		public DeviceStructList()
		{
			devices = new System.Collections.ArrayList();
		}

		#region Public Property
		public DeviceStruct[] Devices {
			get {
				// Copies into a typed array; ArrayList.ToArray throws if any item cannot be cast
				// to DeviceStruct.
				return (DeviceStruct[])devices.ToArray(typeof(DeviceStruct));
			}
		}

		[XmlArray]
		[XmlArrayItem(typeof(DeviceStruct))]
		public System.Collections.IList deviceslist {
			get { return devices; }
		}
		#endregion

		#region Public Method

		public void AddDeviceStruct(DeviceStruct dev)
		{
			devices.Add(dev);
		}

		public static DeviceStructList LoadDeviceStructList(string filedivices)
		{
			try {
				var memstream = EncryptDecrypt.DecryptFile(filedivices, sSecretKey);
				System.Xml.XmlReader tr = new System.Xml.XmlTextReader(memstream);
				(tr as System.Xml.XmlTextReader).XmlResolver = null;
				XmlSerializer mySerializer = new XmlSerializer(typeof(DeviceStructList));
				var ret = mySerializer.Deserialize(tr);
				tr.Close();
				return ret as DeviceStructList;
			} catch (Exception) {
				return null;
			}
		}
		public static DeviceStructList LoadDeviceStructListNotCode(string filedivices)
		{
			try {
				System.Xml.XmlReader tr = new System.Xml.XmlTextReader(filedivices);
				(tr as System.Xml.XmlTextReader).XmlResolver = null;
				XmlSerializer mySerializer = new XmlSerializer(typeof(DeviceStructList));
				var ret = mySerializer.Deserialize(tr);
				tr.Close();
				return ret as DeviceStructList;
			} catch (Exception) {
				return null;
			}
		}

		public static bool SaveDeviceStructure(string filedivices, DeviceStructList devlist)
		{
			try {
				System.Xml.XmlWriter tr = new System.Xml.XmlTextWriter(filedivices + ".dec", System.Text.Encoding.UTF8);
				(tr as System.Xml.XmlTextWriter).Formatting = System.Xml.Formatting.Indented;
				XmlSerializer mySerializer = new XmlSerializer(typeof(DeviceStructList));

				mySerializer.Serialize(tr, devlist);
				// The writer is closed before encrypting so the side file is complete, e.g. saving
				// to devices.dat first writes devices.dat.dec.
				tr.Close();
				EncryptDecrypt.EncryptFile(filedivices + ".dec", filedivices, sSecretKey);
				
				return true;

			} catch (Exception) {
				return false;
			}
		}

		public static bool SaveStructureXml(DeviceStructList devlist, string filename)
		{
			try {
				System.Xml.XmlWriter tr = new System.Xml.XmlTextWriter(filename, System.Text.Encoding.UTF8);
				(tr as System.Xml.XmlTextWriter).Formatting = System.Xml.Formatting.Indented;
				XmlSerializer mySerializer = new XmlSerializer(typeof(DeviceStructList));
				
				mySerializer.Serialize(tr, devlist);
				tr.Close();
				return true;

			} catch (Exception) {
				return false;
			}
		}
		#endregion

	}
}
