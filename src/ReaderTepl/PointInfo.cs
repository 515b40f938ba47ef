using System;
using BDConfigTepl;

namespace ReaderTepl
{
    /// <summary>
    /// Регистрационная информация точки учета для подсистемы опроса
    /// </summary>
    public class PointInfo : IReadInfo
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="node">Узел точки учета</param>
        /// <param name="onKoff">Пересчет по полиному включен</param>
        /// <param name="a">Коэффициент при квадрате</param>
        /// <param name="b">Коэффициент при значении</param>
        /// <param name="c">Свободный член</param>
        /// <param name="delim">Смещение показаний (Differential_2 датчика)</param>
        public PointInfo(PointNode node, bool onKoff, float a, float b, float c, float delim)
        {
            Node = node;
            OnKof = onKoff;
            A = a;
            B = b;
            C = c;
            Shift = delim;
        }

        /// <summary>
        /// Узел точки учета
        /// </summary>
        public PointNode Node { get; }

        /// <summary>
        /// Прибор точки
        /// </summary>
        public DeviceNode Device { get { return Node.Deviceparametr.Device; } }

        public int id { get { return Node.id; } }

        /// <summary>
        /// id параметра ресурса (точки учета)
        /// </summary>
        public int prp_id { get { return Node.ResourceParameter.id; } }

        public int dev_id { get { return Device.id; } }

        public int typ_dev { get { return Device.TypDev; } }

        public string NumbeDev { get { return Device.Numbe; } }

        /// <summary>
        /// Имя параметра прибора
        /// </summary>
        public string ParametrRead { get { return Node.Deviceparametr.DisplayName; } }

        public bool OnKof { get; }
        public float A { get; }
        public float B { get; }
        public float C { get; }

        /// <summary>
        /// Смещение, прибавляемое к показаниям
        /// </summary>
        public double Shift { get; }

        /// <summary>
        /// Конец интервала чтения архива точки - текущее время
        /// </summary>
        public DateTime Date_End { get { return DateTime.Now; } }
    }

    /// <summary>
    /// Вид вскрытия (магнит) для проверки архивов; младший байт маски задания
    /// </summary>
    public enum TypeSabotag
    {
        No
    }

    /// <summary>
    /// Тип архива, сдвинутый на единицу от типа архива задания (0 произвольный, 1 часовой, 2 суточный, 3 месячный, 4 получасовой, 5 минутный)
    /// </summary>
    public enum enTypeArch
    {
        Custom = 1,
        Hour,
        Day,
        Month,
        HalfHour,
        Minute,
        FirstHalfHour
    }

    /// <summary>
    /// Тип архива задания для виртуальной суммы
    /// </summary>
    public enum ArchivesMeaning
    {
        HOURS = 1,
        DAYS,
        MONTHS
    }
}
