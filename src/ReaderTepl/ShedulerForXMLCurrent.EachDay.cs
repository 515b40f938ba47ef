/*
 * Enumerates the days between two dates for ShedulerForXMLCurrent.
 */
using BDConfigTepl;
using DeviceWork;
using Pulsar.LoraRpc;
using PulsarWork;
using System;
using System.Collections.Generic;

namespace ReaderTepl
{
  public partial class ShedulerForXMLCurrent
  {
    /// <summary>
    /// Yields nothing when start is after end; otherwise yields start plus whole days while not
    /// past end.
    /// </summary>
    private static IEnumerable<DateTime> EachDay(DateTime start, DateTime end)
    {
      for (DateTime day = start; day <= end; day = day.AddDays(1.0))
      {
        yield return day;
      }
    }
  }
}
