/*
 * Four history event kinds, numbered 0 to 3 in declared order.
 */
namespace ReaderTepl
{
    public enum HistoryEventType : int
    {
        Debug,
        Info,
        Warning,
        Error
    }
}
