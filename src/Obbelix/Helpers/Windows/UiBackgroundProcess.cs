/*
 * Runs a background process whose before-run and after-run steps are marshalled onto the UI thread
 * of a given control, while the main work stays on the worker thread or task. The public
 * constructor checks the control and starts the process at once. DelayExecute builds a
 * sleep-then-run process that calls the action after the delay, through the control when one is
 * given and through UiPureProcess otherwise.
 */
using System;
using System.Windows.Forms;

namespace Obbelix.Helpers.Windows
{
	public class UiBackgroundProcess : UiBaseProcess
	{
		protected Control invokeContext;

		protected UiBackgroundProcess( Control invokeContext, string name, bool useTasks ) : base( name, useTasks )
		{
			CheckContext( invokeContext );
		}

		public UiBackgroundProcess( Control invokeContext, Action executeProc, Action beforeRunProc = null, Action<bool> afterRunProc = null, string threadName = null, bool useTasks = false ) : base( threadName, useTasks, executeProc, beforeRunProc, afterRunProc )
		{
			CheckContext( invokeContext );
			Start();
		}

		/// <summary>
		/// Sealed so subclasses cannot skip the marshalling; the base still picks beforeRunProc or
		/// BeforeRun.
		/// </summary>
		protected sealed override void DoBeforeRun()
		{
			Invoke( base.DoBeforeRun );
		}

		protected sealed override void DoAfterRun( bool complete )
		{
			Invoke( () => base.DoAfterRun( complete ) );
		}

		private void CheckContext( Control invokeContext )
		{
			if ( invokeContext == null ) {
				throw new ArgumentNullException( "invokeContext not assigned" );
			}

			this.invokeContext = invokeContext;
		}

		public void Invoke( Action fn )
		{
			// Control.Invoke needs a window handle, so this polls every 100 ms until the control
			// has created it or has been disposed.
			while ( !invokeContext.IsHandleCreated && !invokeContext.IsDisposed ) {
				Sleep( 100 );
			}

			// A disposed control cannot marshal, so the action runs directly on the calling
			// thread, as it does when Invoke races with disposal below.
			if ( invokeContext.IsDisposed ) {
				fn();
				return;
			}

			try {
				invokeContext.Invoke( fn );
			} catch ( ObjectDisposedException ) {
				fn();
			}
		}

		public static UiBaseProcess DelayExecute( Control invokeContext, Action executeProc, int delay = 10 )
		{
			string name = string.Format( "DelayExecute {0}ms", delay );

			if ( invokeContext != null ) {
				// The sleep is the execute step and executeProc runs in the after-run callback, so
				// it runs on the UI thread whether or not the sleep completed.
				return new UiBackgroundProcess( invokeContext, () => Sleep( delay ), null, c => executeProc(), name, true );
			} else {
				return new UiPureProcess( () => Sleep( delay ), null, c => executeProc(), name, true );
			}
		}
	}
}
