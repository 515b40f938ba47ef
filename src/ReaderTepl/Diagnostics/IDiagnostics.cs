/*
 * Contracts exposing diagnostic messages, each with an info string.
 */
namespace ReaderTepl.Diagnostics
{
  public interface IDiagnosticMessage
  {
    string Info { get; }
  }

  public interface IDiagnostics
  {
    IDiagnosticMessage[] DiagnosticMessages { get; }
  }
}
