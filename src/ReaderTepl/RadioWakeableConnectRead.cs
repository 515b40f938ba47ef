namespace ReaderTepl
{
	/// <summary>
	/// Base for connections whose meters can be woken over radio before reading.
	/// </summary>
	public abstract class RadioWakeableConnectRead: ConnectRead
	{
		bool wn;
		protected RadioWakeableConnectRead(DirectReador reador):base(reador) 
		{
		}
		/// <summary>
		/// Будей ли будить приборы учета 
		/// </summary>
		public bool Wakeup
        {
			// Defaults to false, so meters are not woken unless this is set.
			get { return wn; }
			set { wn=value; }
        }
	}
}
