/*
 * Holds a two-integer key and keeps a readable text form of it, which is rebuilt each time either
 * property is set. Custom serialization stores both integers and that text, and reads them back
 * directly.
 */
using System;
using System.Data;
using System.Runtime.Serialization;
using Npgsql;

namespace Fensavo
{
	[Serializable]
	public class PG1Key : ISerializable
	{
		private Int32 _prp_id;
		private Int32 _typ_arh;

		/// <summary>
		/// Builds the text from both fields, so prp_id 5 and typ_arh 2 give "prp_id=5;typ_arh=2";
		/// the info argument is not used.
		/// </summary>
		public void SetDisplayKey(String info)
		{
			DisplayKey = "prp_id=" + _prp_id.ToString() + ";typ_arh=" + _typ_arh.ToString();
		} // SetDisplayKey

		private String DisplayKey;

		private string _info = "";

		public PG1Key()
		{
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.SetType(typeof(Fensavo.PG1Key));

			info.AddValue("prp_id", _prp_id);
			info.AddValue("typ_arh", _typ_arh);
			info.AddValue("DisplayKey", DisplayKey);
		}
		/// <summary>
		/// Restores the stored DisplayKey as it was written, without calling SetDisplayKey.
		/// </summary>
		private PG1Key(SerializationInfo info, StreamingContext context)
		{
			_prp_id = (Int32)info.GetValue("prp_id", typeof(Int32));
			_typ_arh = (Int32)info.GetValue("typ_arh", typeof(Int32));
			DisplayKey = (String)info.GetValue("DisplayKey", typeof(String));
		}

		public Int32 prp_id
		{
			get { return this._prp_id; }
			set
			{
				this._prp_id = value;
				SetDisplayKey(_info);
			}
		}

		public Int32 typ_arh
		{
			get { return this._typ_arh; }
			set
			{
				this._typ_arh = value;
				SetDisplayKey(_info);
			}
		}

		/// <summary>
		/// Returns null for a key made with the parameterless constructor until a property is
		/// assigned.
		/// </summary>
		public override string ToString()
		{
			return DisplayKey;
		} // ToString
	} // PG1Key
}
