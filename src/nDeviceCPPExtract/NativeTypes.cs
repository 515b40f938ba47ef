using System.Runtime.InteropServices;

namespace nDeviceCPPExtract
{
	// Структуры нативной библиотеки драйверов DeviceCPPExtract. Управляемый код держит только
	// указатели на них; поля описаны в нативной библиотеке, которой в репозитории нет.
	[StructLayout(LayoutKind.Sequential)]
	public struct PORT { }

	[StructLayout(LayoutKind.Sequential)]
	public struct DEVICE { }

	[StructLayout(LayoutKind.Sequential)]
	public struct rs232_params_t { }
}

/// <summary>
/// Точки входа нативной библиотеки DeviceCPPExtract (остальная часть - Module1.cs, вне сборки).
/// </summary>
internal partial class Module1
{
	[DllImport("DeviceCPPExtract", CallingConvention = CallingConvention.Cdecl)]
	internal static extern void osalTerm();
}
