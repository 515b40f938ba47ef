using System;
using System.Collections;

namespace DeviceWork
{
    /// <summary>
    /// Демонстрационный прибор (модель 156): отвечает без обмена по порту. Текущее значение любого
    /// параметра - нарастающий счётчик (0,1 на каждый час от 01.01.2000), архив - тот же счётчик на
    /// начало каждого часа, суток или месяца (NameP3 - код TypeArhiv) в запрошенном интервале.
    /// </summary>
    public class DemoDevice : DeviceBase
    {
        private static readonly DateTime Origin = new DateTime(2000, 1, 1);

        public DemoDevice()
        {
            Model = 156;
        }

        private static ParametrValue Value(DateTime time)
        {
            return new ParametrValue { Time = time, Value = Math.Round((time - Origin).TotalHours / 10, 3), Qualit = 192 };
        }

        public override ParametrValue GetCurrPar(string NameP1, string NameP2, string NameP3, string NameP4, string NameP5)
        {
            return Value(DateTime.Now);
        }

        public override void GetArhPars(ParamValArh[] PVs)
        {
            foreach (ParamValArh d in PVs)
            {
                int.TryParse(d.NameP3, out int type);
                Func<DateTime, DateTime> next;
                DateTime t = d.DateStart;
                switch (type)
                {
                    case TypeArhiv.DayArhiv: t = t.Date; next = x => x.AddDays(1); break;
                    case TypeArhiv.MonthArhiv: t = new DateTime(t.Year, t.Month, 1); next = x => x.AddMonths(1); break;
                    case TypeArhiv.HalfHourArhiv: t = t.Date.AddMinutes(30 * Math.Floor(t.TimeOfDay.TotalMinutes / 30)); next = x => x.AddMinutes(30); break;
                    default: t = t.Date.AddHours(t.Hour); next = x => x.AddHours(1); break;
                }
                var list = new ArrayList();
                for (; t <= d.DateEnd && t <= DateTime.Now; t = next(t))
                    if (t >= d.DateStart) list.Add(Value(t));
                d.vals = list;
            }
        }
    }
}
