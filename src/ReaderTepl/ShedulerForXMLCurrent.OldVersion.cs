/*
 * Chooses the moment a scheduled run should use from record 1 of a device table, and sets
 * DateStart and DateFinish to the day-long window ending at that moment.
 */
using System;
using System.Collections.Generic;
using Storage;

namespace ReaderTepl
{
    public class ShedulerForXMLCurrent
    {
        private TimeSpan _runTime = new TimeSpan(3, 5, 0);
        private DateTime DateStart;
        private DateTime DateFinish;


        public DateTime SelectData()
        {
            DateTime getData = DateTime.Now.Date.Add(_runTime);

            clTableDeviceSimpl tab = new clTableDeviceSimpl();
            tab.find_shUz2(1);
            string addData = tab.shUz2;
            // Any shUz2 value other than this exact marker string takes the offset branch below.
            if (addData == "запуск по умолчанию")
            {
                DateStart = DateTime.Now.Date.AddDays(-1);
                DateFinish = DateTime.Now.Date;

                foreach (DateTime day in EachDay(DateStart, DateFinish))
                {
                    getData = day;
                }
            }
            else
            {
                DateTime getTime = new DateTime();

                tab.find_shUz1(1);
                // For example, an offset of 2 hours in shUz1 gives today at 05:05, and DateStart
                // then becomes yesterday at 05:05.
                getTime = getData.Add(tab.shUz1);

                DateFinish = getTime;
                DateStart = DateFinish.AddDays(-1);
                getData = getTime;
            }

            return getData;
        }

        private IEnumerable<DateTime> EachDay(DateTime from, DateTime thru)
        {
            // Moves forward one day at a time and stops once it passes thru, so both endpoints are
            // yielded.
            for (; from <= thru; from = from.AddDays(1))
                yield return from;
        }

        private DateTime _current = DateTime.MinValue;
    }
}
