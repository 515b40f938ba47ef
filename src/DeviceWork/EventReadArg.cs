using System;

namespace DeviceWork
{
  /// <summary>
  /// Событие чтения
  /// </summary>
  public class EventReadArg : EventArgs
    {
    private ParamVal[] _resultcurrent;//Сохраняемый текущий результат чтения
    private ParamValArh[] _resultarhiv;//Сохраняемый результат чтения архива
    private JournalDataParamsArh[] _resultjournals;//Сохраняемый результат чтения журнала
    /// <summary>
    /// Set on the catch path of a reading thread, when the thread was aborted before it finished;
    /// the result arrays may then be only partly filled.
    /// </summary>
    private bool _isaborted;//Признак аварийного завершения потока
    /// <summary>
    /// 0 means the read completed; 1 is set when the thread method caught an exception other than
    /// an abort.
    /// </summary>
    private int errcode;//Код ошибки

    public EventReadArg()
      {
      }
    /// <summary>
    /// Прочитанные текущие параметры устройства
    /// </summary>
    public ParamVal[] resultcurrent
      {
      get { return _resultcurrent; }
      set { _resultcurrent = value; }
      }
    /// <summary>
    /// Прочитанные параметры архива устройства
    /// </summary>
    public ParamValArh[] resultarhiv
      {
      get { return _resultarhiv; }
      set { _resultarhiv = value; }
      }
    /// <summary>
    /// Прочитанные параметры журнала устройства
    /// </summary>
    public JournalDataParamsArh[] resultjournals
      {
      get { return _resultjournals; }
      set { _resultjournals = value; }
      }
    /// <summary>
    /// Признак аварийного завершения
    /// </summary>
    public bool IsAborted
      {
      get { return _isaborted; }
      set { _isaborted = value; }
      }

      public int ErrorCode
      {
          get { return errcode; }
          set { errcode = value; }
      }
    }
}
