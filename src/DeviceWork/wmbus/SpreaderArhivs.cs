using System;
using System.Collections.Generic;

namespace DeviceWork.wmbus
{
  /// <summary>
  /// Distributor readings over a period: address -> consumption from DateStart to DateEnd
  /// </summary>
  public class SpreaderArhivs
  {
    public DateTime DateStart;
    public DateTime DateEnd;
    public Dictionary<string, double> arhivs = new Dictionary<string, double>();
  }
}
