using System;

namespace Obbelix.Helpers.Windows
{
	/// <summary>
	/// Прерывание фонового процесса по запросу.
	/// </summary>
	public class InterruptProcessException : Exception
	{
		public InterruptProcessException( string message ) : base( message )
		{
		}
	}
}
