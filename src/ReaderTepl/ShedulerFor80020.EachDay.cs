/*
 * Enumerates the days between two dates for ShedulerFor80020.
 */
using BDConfigTepl;
using DeviceWork;
using Pulsar.LoraRpc;
using PulsarWork;
using System;
using System.Collections.Generic;

namespace ReaderTepl
{
  public partial class ShedulerFor80020
  {
    /// <summary>
    /// Lazy and inclusive, keeping start's time of day: start 10:00, end two days later at 09:00,
    /// yields two values.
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
