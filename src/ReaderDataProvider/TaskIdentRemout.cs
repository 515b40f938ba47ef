/*
 * Carries a task's point id to a remote side, together with a new GUID string per instance, the
 * client GUID and an optional period. It serialises these five values by name through
 * ISerializable.
 */
using System;
using System.Runtime.Serialization;

namespace ReaderDataProvider
{
	[Serializable]
	public class TaskIdentRemout :ISerializable
	{
		private int pointid;
		private int period;
		private int Ownerid;
		private string SendDataid;
		private string clientGuid;
		public TaskIdentRemout(ReaderTepl.ITaskIdent taskid, Guid guid)
		{
			pointid = taskid.idPoint;
			// OwnerID is this wrapper's own hash code, not the task owner's; deserialisation
			// restores the stored number instead of recomputing it.
			Ownerid= this.GetHashCode();
			SendDataid=Guid.NewGuid().ToString();
			clientGuid=guid.ToString();
		}

		public int pointID
		{ get { return pointid; }}

		public int Period
		{
			set {period=value;}
			get { return period; }
		}



		public int OwnerID
		{ get { return Ownerid; } }

		public string SendDataID
		{ get{ return SendDataid;}}
		public string ClientGuid
		{ get{ return clientGuid;}}
		#region ISerializable Members

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("pointid",pointID);
			info.AddValue("Ownerid",OwnerID);
			info.AddValue("SendDataid",SendDataID);
			info.AddValue("clientGuid",clientGuid);
			info.AddValue("period",period);
		}
		/// <summary>
		/// These keys must match the ones written in GetObjectData.
		/// </summary>
		private TaskIdentRemout(SerializationInfo info, StreamingContext context)
		{
			pointid = info.GetInt32("pointid");
			Ownerid = info.GetInt32("Ownerid");
			SendDataid = info.GetString("SendDataid");
			clientGuid = info.GetString("clientGuid");
			period = info.GetInt32("period");
		}
		#endregion
	}
}
