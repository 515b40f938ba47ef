/*
 * Declares the reader contract: start, stop, pause and close, connection, structure and dictionary
 * queries, contingency comments, and queuing of read and write tasks that hand back ICancel
 * objects. Each task names its points through ITaskIdent, which carries a point id, an owner
 * object and a SendDataProc. The current lifecycle is exposed through StateReador.
 */
using BDConfigTepl;
using BDConfigTepl.Dictionary;
using DeviceWork;
using Pulsar;
using static PulsarWork.PulsarRadiolink;
using Fensavo;
using System;
using System.Collections.Generic;
using System.Xml;

namespace ReaderTepl
{
  public interface ICancel
  {
    void Cancel();
  }

  public interface ICancelEx : ICancel
  {
    /// <summary>
    /// Adds subscription on top of Cancel, using plain EventHandler delegates.
    /// </summary>
    void AddCancelHandler(EventHandler handler);

    void RemoveCancelHandler(EventHandler handler);
  }

  public interface IProvidReador
  {
    bool Start();

    void Stop();

    void Pause();

    void Close();

    bool Connect(object startInf);

    NodeConfig LoadStruct();

    XmlDocument GetStructure(int plc_id, string filtr);

    XmlDocument GetFullStructure(string filtr);

    void AddContingencyComment(int pointId, DateTime remote_time, string oper, string comment, string description);

    XmlDocument GetContingencyCommentsXML(int[] pointIds);

    XmlDocument GetPatternsContingency();

    void CancelAll();

    /// <summary>
    /// Every Add method takes an array of task identities and returns an array of ICancel handles
    /// for the queued work.
    /// </summary>
    ICancel[] AddWrite(ITaskIdent[] points, ParametrValue[] NewVal);

    /// <summary>Чтение параметров массива</summary>
    DSParamValMany GetArhivs(int[] parameterIds, int archiveType, DateTime startDate, DateTime endDate);

    ICancel[] AddReadArh(ITaskIdent[] points, int TypeArh, DateTime DateStart, DateTime DateEnd);

    /// <summary>
    /// Unlike AddReadArh, only a start date is given; no end date is passed.
    /// </summary>
    ICancel[] AddReadArhLacking(ITaskIdent[] points, int TypeArh, DateTime DateStart);

    ICancel[] AddReadCurrent(ITaskIdent[] points, int Period);

    ICancel[] AddReadJournal(ITaskIdent[] points, DateTime DateStart);

    StateReador State { get; }

    DictionariesNode Dictionaries { get; }

    Tasker TaskControl { get; set; }

    /// <summary>Чтение серверссой составляющей пропусков архивов</summary>
    bool ForceArchiveLackingRead(int[] prpList);
  }

  public interface IReadInfo
  {
    string NumbeDev { get; }

    string ParametrRead { get; }

    int typ_dev { get; }
  }

  public interface ITaskIdent
  {
    int idPoint { get; }

    object ownner { get; }

    SendDataProc SendData { get; }
  }

  public enum StateReador
  {
    Stating,
    Started,
    Stoping,
    Stoped,
    Occupied,
    Paused,
    Unknown,
  }

  /// <summary>
  /// Archive gap reads are split by period: hour, day, month, half hour and variant.
  /// </summary>
  public enum TaskType
  {
    ReadCurrent,
    ReadCurrentPeriod,
    ReadHourArhLacking,
    ReadDayArhLacking,
    ReadMonthArhLacking,
    ReadHalfHourArhLacking,
    ReadVariantArhLacking,
    ReadJournal,
    WriteCurrent,
  }

  /// <summary>
  /// Callback that receives a list of Marker objects.
  /// </summary>
  public delegate void ProcessMarkersHandler(List<Marker> markers);
}
