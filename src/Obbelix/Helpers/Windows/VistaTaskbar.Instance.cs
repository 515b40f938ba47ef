using System.Runtime.InteropServices;

namespace Obbelix.Helpers.Windows
{
	public sealed partial class VistaTaskbar
	{
		/// <summary>
		/// COM-класс TaskbarList.
		/// </summary>
		[ComImport]
		[Guid( "56FDF344-FD6D-11d0-958A-006097C9A090" )]
		[ClassInterface( ClassInterfaceType.None )]
		private class TaskbarInstance
		{
		}
	}
}
