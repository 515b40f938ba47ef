/*
 * Enumerates archive periods (hour, day, month, half-hour), each value carrying a Description
 * attribute for display.
 */
using System.ComponentModel;

namespace Obbelix.Helpers
{
	/// <summary>
	/// Тип архива.
	/// </summary>
	public enum ArchiveType
	{
		[Description( "Часовой" )]
		Hour = 1,
		[Description( "Суточный" )]
		Day = 2,
		[Description( "Месячный" )]
		Month = 3,
		[Description( "Получасовой" )]
		HalfHour = 4,
	}
}
