/*
 * Disposable type whose public Dispose calls the virtual Dispose(bool) with true, so subclasses
 * can override cleanup through that single path.
 */
using System;
using System.Runtime.InteropServices;


namespace nDeviceCPPExtract
{
    public class TestMemory : System.IDisposable
    {

        public TestMemory(Int32 l)
        {
            return;
        }

   
        private void KeepAlive()
        {
        }

  
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Finalization is suppressed only after disposal has run.
            GC.SuppressFinalize(this);
        }
    }
}
