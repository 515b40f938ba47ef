using System;

namespace Obbelix.Helpers
{
	/// <summary>
	/// делегат метода инициализации обработчиков
	/// </summary>
	public delegate object TypeInitializeProc( Type type );
}
