using System.Xml;
using System.Runtime.Remoting.Channels;

namespace ReaderDataProvider
{
	public enum DataProviderStatus { Connected, Disconnected };

	public interface IDataReady
	{
		void OnDataReady(double Value);
	}
	public enum AtrParametrValue
	{DateValue,DataValue,TypeValue,QualitValue};

	public interface IDataProvider
	{
		/// <summary>
		/// Connects to the specified channel.
		/// </summary>
		/// <param name="channel">reference channel.</param>
		/// <param name="url">Network address</param>
		/// <returns>Returns true if connection was successful.</returns>
		bool Connect(IChannel channel, string url);

		/// <summary>
		/// Connects to the specified host and port.
		/// </summary>
		/// <param name="host">Hostname</param>
		/// <param name="port">Port</param>
		/// <returns>Returns true if connection was successful.</returns>
		bool Connect(string host, int port);
		void Disconnect();
		/// <summary>
		/// owner keys the request, so responses and cancellation must pass the same owner object.
		/// </summary>
		bool RequestData( XmlDocument request, object owner );
		/// <summary>
		/// Returns false when no response is available yet for that owner.
		/// </summary>
		bool GetResponseData(out XmlDocument response, object owner);
		void CancelTasks(object owner);
		DataProviderStatus Status{get;}
		string ErrorMessage {get;}

	}
}
