/*
 * Plain data holders for device readings: event records with raw bytes, timestamped values
 * carrying a quality code, archive result lists grouped by archive type, named parameter wrappers,
 * and journal read requests with their read and remaining counts.
 */
using System;
using System.Collections.Generic;


namespace DeviceWork {
  public class ParamValueEvent
  {
    /// <summary>
    /// Upper bound for EventDataUsed; EventData below is allocated with the same 64 bytes.
    /// </summary>
    public const int EVENT_BYTES = 64;
    public DateTime TimeStart = DateTime.MinValue;
    public DateTime TimeEnd = DateTime.MinValue;
    public byte[] EventData = new byte[64];

    private int _EventDataUsed = 0;
    public int EventDataUsed
    {
      get { return _EventDataUsed; }
      set
      {
        // Clamps into 0..64, so 70 becomes 64 and -3 becomes 0, keeping ToString's loop inside a
        // 64-byte EventData.
        if (value > EVENT_BYTES)
          _EventDataUsed = EVENT_BYTES;
        else if (value < 0)
          _EventDataUsed = 0;
        else
          _EventDataUsed = value;
      }
    }
    /// <summary>
    /// Renders only the used bytes as uppercase two-digit hex, e.g. bytes 0x0A, 0xFF with 2 used
    /// give "0AFF"; zero used gives "EMPTY".
    /// </summary>
    public override string ToString()
    {
      string s = "";
      if (this.EventDataUsed > 0)
      {
        for (int i = 0; i < EventDataUsed; i++)
          s += EventData[i].ToString("X2");
      }
      else
        s = "EMPTY";
      return s;
    }

  }
  public class ParameterValue<T>
  {
    public T Value;
    /// <summary>
    /// Stamped with the local time at construction, not when Value is assigned.
    /// </summary>
    public DateTime Time = DateTime.Now;
    public int Qualit = (int)0xC0;
  }
  public class ParametrValueArhivContingency
  {

    public DateTime time_start;
    public DateTime time_end;
    public int codeNS; // код нештатных ситуаций
    public string stringNS; // код нештатных ситуаций

    public int double_param; // сами данные
    public string string_param; // сами данные

  }
  public class ParametrValueArhivs
  {
    public string ParametrRead = string.Empty;
    public List<ParametrValue> Arhivs;
    /// <summary>
    /// Defaults to -1, outside the 1..5 codes defined in TypeArhiv.
    /// </summary>
    public int typearh = -1;
  }
  public class ParametrsValuesRecieved
  {
    /// <summary>
    /// Zero ticks, the same as DateTime.MinValue.
    /// </summary>
    public DateTime DeviceDate =new DateTime(0);
    public bool ParsingError=false;
    public string NetAdress = string.Empty;
    public int TypeDevice=0;
    public int FirmwareVersion=0;
    public List<ParametrValueArhivs> ArhivList;
  }
  public class TypeArhiv
  {
    public const int HourArhiv = 1;
    public const int DayArhiv = 2;
    public const int MonthArhiv = 3;
    public const int HalfHourArhiv = 4;
    public const int VariantArhiv = 5;
  }
  public class ParamVal
  {
    public string NameP1 = string.Empty;
    public ParametrValue val;
    public string NameP2 = string.Empty;
    public string NameP3 = string.Empty;
    public string NameP4 = string.Empty;
    public string NameP5 = string.Empty;
  }
  public class ParamValArh
  {
    public string NameP1 = string.Empty;
    public DateTime DateStart;
    public DateTime DateEnd;
    /// <summary>
    /// Typed as object, so it can hold any value shape.
    /// </summary>
    public object vals;
    public string NameP2 = string.Empty;
    public string NameP3 = string.Empty;
    public string NameP4 = string.Empty;
    public string NameP5 = string.Empty;
  }
  public class JournalDataResultsArh
  {

    public ushort Qualit;
    public int ReadedEvents = 0;
    public int RemainedEvents = 0;
  }
  public class JournalDataParamsArh
  {
    public string NameP1;
    public int JID;
    public DateTime TimeStart;
    public ParamValueEvent[] PVE;
    public int PVE_Size;
    /// <summary>
    /// Created up front, so counts and quality can be written without a null check.
    /// </summary>
    public JournalDataResultsArh result = new JournalDataResultsArh();
  }

}
