/*
 * Filters incoming parameter values for one metering point, so that each archive slot counts only
 * once. Each value's timestamp is turned into a slot index from a start date and the archive type:
 * 30 minutes for type 4, hours for type 1, days for type 2, months for type 3. A BitArray records
 * which slots have been seen. Values that hit an already-set bit are removed from the caller's
 * array. The bit array grows toward a 1024-slot ceiling when an index passes the used length.
 * Every member locks on the instance, and the nested calls re-enter the same monitor.
 */
using System;
using System.Collections;
using System.Text;
using DeviceWork;
using Logging;

namespace ReaderTepl
{
    /// <summary>
    /// Пополняемая память принятых данных по одной точке учета
    /// </summary>
    public class DataRecievedMemory
    {
        private BitArray recievedData;
        private DateTime currentStartDate;
        private ushort currentRecievedDataLength = 0;
        /// <summary>
        /// Stays -1 unless the constructor gets a type from 1 to 4. At -1, duplicate removal does
        /// nothing.
        /// </summary>
        private int typeArh = -1;
        private TimeSpan lengthIndexIntervalHour = new TimeSpan();
        /// <summary>
        /// Current tracked slot count, starting at 77. It is raised whenever the array grows.
        /// </summary>
        private ushort RecievedDataUsedLength = 77;
        private ushort MaxRecievedDataLength = 1024;
        private int pointID = -1;

        public DataRecievedMemory(DateTime startDate, int typeArh, int point)
        {
            this.currentStartDate = startDate;
            pointID = point;
            // Any other type leaves typeArh at -1. Type 3 gets no TimeSpan, because its slots are
            // counted in calendar months.
            if (2 == typeArh || 1 == typeArh || 3 == typeArh || 4 == typeArh) this.typeArh = typeArh;
            switch (this.typeArh)
            {
                case 4:
                    lengthIndexIntervalHour = new TimeSpan(0, 30, 0);
                    break;
                case 1:
                    lengthIndexIntervalHour = new TimeSpan(1, 0, 0);
                    break;
                case 2:
                    lengthIndexIntervalHour = new TimeSpan(1, 0, 0, 0);
                    break;
            }
            recievedData = new BitArray((int)RecievedDataUsedLength, false);
        }

        public void RemoveRecievedDuplicatePVs(ref ParametrValue[] PVs)
        {
            lock (this)
            {
                // An unsupported archive type leaves the array untouched.
                if (this.typeArh < 0) return;
                int idxMemory;
                try
                {
                    ArrayList aList = new ArrayList();
                    if (PVs != null)
                    {
                        foreach (ParametrValue PV in PVs)
                        {
                            // Counted before the null and date checks, so skipped values also add
                            // to the counter. The counter is compared against the used length
                            // after the loop.
                            currentRecievedDataLength++;
                            // Null values and values before the start date are dropped from the
                            // result, not kept.
                            if (PV == null) continue;
                            if (PV.Time < currentStartDate) continue;
                            idxMemory = getRcIndexByDate(PV.Time);
                            if (idxMemory >= 0)
                                if (idxMemory > RecievedDataUsedLength && idxMemory < MaxRecievedDataLength) redimIfNeed(idxMemory);
                            // An index outside the bit array (at or above the length, or -1) is
                            // kept without being tracked. Such values are never treated as
                            // duplicates.
                            if (idxMemory >= 0 && idxMemory < recievedData.Length)
                            {
                                if (recievedData[idxMemory]) continue;
                                recievedData[idxMemory] = true;
                            }
                            aList.Add(PV);
                        }
                        // Replaces the caller's array with the filtered copy. If an exception
                        // occurs first, the original array stays.
                        PVs = (ParametrValue[])aList.ToArray(typeof(ParametrValue));
                        // Once more values have been counted than there are tracked slots, the
                        // counter restarts at zero.
                        if (currentRecievedDataLength > RecievedDataUsedLength)
                        {
                            currentRecievedDataLength = 0;
                            redimIfNeed();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.AddMessage(ex);
                }
            }
        }

        private void redimIfNeed(int curRcIndex)
        {
            lock (this)
            {
                try
                {
                    // The new length is the index plus half the room left below 1024. For example,
                    // index 100 gives 100 + (1024 - 100) / 2 = 562.
                    ushort curLength = (ushort)curRcIndex;
                    ushort empty_arr = 0;
                    if (MaxRecievedDataLength > curRcIndex) empty_arr = (ushort)((MaxRecievedDataLength - curRcIndex) / 2);
                    ushort new_length = (ushort)(curLength + empty_arr);
                    // Copies the existing bits, then extends the copy. Setting Length pads the new
                    // slots with false, so earlier marks are kept.
                    BitArray ba = new BitArray(recievedData);
                    ba.Length = new_length;
                    recievedData = ba;
                    RecievedDataUsedLength = new_length;
                }
                catch (Exception ex)
                {
                    Logger.AddMessage(ex);
                }
            }
        }

        private void redimIfNeed()
        {
            lock (this)
            {
                try
                {
                    ushort not_empty = 0;
                    // Walks the leading run of set bits from slot 0 and stops at the first clear
                    // one.
                    for (ushort i = 0; i < RecievedDataUsedLength; i++)
                        if (recievedData[i])
                            not_empty = i;
                        else
                            break;
                }
                catch (Exception ex)
                {
                    Logger.AddMessage(ex);
                }
            }
        }

        private DateTime getDateByRcIndex(int index)
        {
            DateTime dateByIndex = this.currentStartDate;
            lock (this)
            {
                try
                {
                    if (index >= 0)
                    {
                        // Reverses the slot mapping: start plus index times the interval, or start
                        // plus index months for type 3. A negative index returns the start date.
                        if (3 != typeArh)
                            dateByIndex = currentStartDate.AddMilliseconds(index * lengthIndexIntervalHour.TotalMilliseconds);
                        else
                            dateByIndex = currentStartDate.AddMonths(index);
                    }

                }
                catch (Exception ex)
                {
                    Logger.AddMessage(ex);
                }
            }
            return dateByIndex;
        }
        private int getRcIndexByDate(DateTime date)
        {
            int result = -1;
            lock (this)
            {
                try
                {
                    TimeSpan subtractSpan = date - currentStartDate;
                    switch (this.typeArh)
                    {
                        case 4:
                            // Partial intervals round down. A span of 1 day 2 h 45 min gives 48 +
                            // 4 + 1 = 53.
                            result = subtractSpan.Days * 48 + subtractSpan.Hours * 2 + (subtractSpan.Minutes < 30 ? 0 : 1);
                            break;
                        case 1:
                            result = subtractSpan.Days * 24 + subtractSpan.Hours;
                            break;
                        case 2:
                            result = subtractSpan.Days;
                            break;
                        case 3://(монт)
                            // Counts calendar months across a year change. A start in month 11 and
                            // a value in month 2 of the next year give 0*12 + (12 - 11) + 2 = 3.
                            if (date.Year > currentStartDate.Year) result = (date.Year - currentStartDate.Year - 1) * 12 + (12 - currentStartDate.Month) + date.Month;
                            else result = date.Month - currentStartDate.Month;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.AddMessage(ex);
                }
            }
            return result;
        }


        public override string ToString()
        {
            lock (this)
            {
                return string.Format("pA({0})={1}", recievedData, this.currentStartDate);
            }
        }

        public string ToString(bool detailed)
        {
            lock (this)
            {
                // The detailed form lists every tracked slot with its date and bit. It then maps
                // that date back to an index and shows the bit there, so a mismatch in the
                // date-to-index mapping shows up in the last two columns.
                if (!detailed) return ToString();
                StringBuilder sB = new StringBuilder();
                sB.AppendFormat("pA({0}) point {1}\n", this.currentStartDate.ToString("dd.MM.yy HH:mm:ss"), pointID);
                sB.AppendLine(" -------------------------  i    -  pA, arh time  -   pV value   -");
                for (int i = 0; i < RecievedDataUsedLength; i++)
                {
                    sB.AppendFormat("            {0,4} {1}    {2,9}   {3,4}     {4,2}|{5,3}\n",
                        i, getDateByRcIndex(i).ToString("dd.MM.yy HH:mm:ss"), recievedData[i], getRcIndexByDate(getDateByRcIndex(i)), recievedData[getRcIndexByDate(getDateByRcIndex(i))]);
                }
                return sB.ToString();
            }
        }
    }
}
