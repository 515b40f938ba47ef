using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Obbelix.Helpers.Windows
{
	/// <summary>
	/// Runs executeProc on a background thread or a Task, with before and after steps around it.
	/// Subclasses can override Run, BeforeRun and AfterRun instead of passing delegates.
	/// </summary>
	public class UiBaseProcess
	{
		/// <summary>
		/// Шаг ожидания завершения процесса.
		/// </summary>
		private const int JOIN_STEP_TIME = 100;

		/// <summary>
		/// Фоновая нить процесса.
		/// </summary>
		private Thread worker;

		/// <summary>
		/// Задача процесса.
		/// </summary>
		private readonly Task task;

		/// <summary>
		/// Действие после работы процесса.
		/// </summary>
		private Action<bool> afterRunProc;

		/// <summary>
		/// Действие процесса.
		/// </summary>
		private Action executeProc;

		/// <summary>
		/// Действие перед работой процесса.
		/// </summary>
		private Action beforeRunProc;

		protected UiBaseProcess( string name, bool useTasks )
		{
			if ( useTasks ) {
				// In task mode, worker stays null until the task body starts, so IsAlive is false
				// until then.
				task = new Task( ThreadWrapper );
			} else {
				worker = new Thread( ThreadWrapper );
				// A background thread does not keep the application alive once the window closes.
				worker.IsBackground = true;
				worker.Priority = ThreadPriority.BelowNormal;
			}
		}

		protected UiBaseProcess( string name, bool useTasks, Action executeProc, Action beforeRunProc, Action<bool> afterRunProc ) : this( name, useTasks )
		{
			if ( executeProc == null ) {
				throw new ArgumentNullException( "executeProc not assigned" );
			}

			this.executeProc = executeProc;
			this.afterRunProc = afterRunProc;
			this.beforeRunProc = beforeRunProc;
		}

		protected UiBaseProcess( Action executeProc, Action beforeRunProc, Action<bool> afterRunProc, string threadName, bool useTasks ) : this( threadName, useTasks, executeProc, beforeRunProc, afterRunProc )
		{
			// This constructor starts the work immediately, so callers get an already running
			// process.
			Start();
		}

		/// <summary>
		/// Выполняется ли процесс.
		/// </summary>
		public bool IsAlive
		{
			get { return worker != null && worker.IsAlive && ( task == null || !task.IsCompleted ); }
		}

		/// <summary>
		/// Сообщение об ошибке процесса.
		/// </summary>
		public string ErrorMessage
		{
			get;
			private set;
		}

		/// <summary>
		/// Начать обработку.
		/// </summary>
		protected virtual void Run()
		{
			if ( executeProc != null ) {
                executeProc();
			} else {
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Перед запросом остановки.
		/// </summary>
		/// <returns>yes - остановка разрешена.</returns>
		protected virtual bool BeforeStopRequest()
		{
			return true; //default is true;
		}

		protected virtual void BeforeRun() { }

		protected virtual void AfterRun( bool complete ) { }

		protected virtual void DoBeforeRun()
		{
			if ( beforeRunProc != null ) {
                beforeRunProc();
			} else {
				BeforeRun();
			}
		}

		protected virtual void DoAfterRun( bool complete )
		{
			if ( afterRunProc != null ) {
                afterRunProc( complete );
			} else {
				AfterRun( complete );
			}
		}

		private void ThreadWrapper()
		{
			// Records the pool thread that runs the task, so IsAlive, Stop and AbortSelf can work
			// in task mode too.
			if ( task != null ) {
				worker = Thread.CurrentThread;
			}

			DoBeforeRun();

			// interrupted is cleared only when Run returns normally. DoAfterRun receives the
			// inverse, so it gets true only when Run returned normally.
			bool interrupted = true;

			try {
				Run();
				interrupted = false;
			} catch ( ThreadAbortException ) {
				interrupted = true;
			} catch ( InterruptProcessException ex ) {
				ErrorMessage = ex.Message;
				interrupted = true;
			} finally {
				DoAfterRun( !interrupted );
			}
		}

		/// <summary>
		/// underThisThread runs the whole cycle synchronously on the caller's thread and skips the
		/// IsAlive check.
		/// </summary>
		protected void Start( bool underThisThread = false )
		{
			if ( underThisThread ) {
				ThreadWrapper();
			} else {
				if ( IsAlive ) {
					return;
				}

				if ( task != null ) {
					task.Start();
				} else {
					worker.Start();
				}
			}
		}

		protected void AbortSelf( string message = null )
		{
			// Only the worker itself may call this. The exception unwinds Run and reaches
			// DoAfterRun with false.
			if ( worker == null || worker.ManagedThreadId != Thread.CurrentThread.ManagedThreadId ) {
				throw new InvalidOperationException( "outside call" );
			}

			throw new InterruptProcessException( message );
		}

		/// <summary>
		/// Остановить обработку.
		/// </summary>
		/// <param name="wait">
		/// <value>true</value> - блокировать текущий поток выполнения до остановки фонового потока.
		/// <value>false</value> - продолжить выполнение независимо от состояния фонового потока.
		/// </param>
		public void Stop( bool wait = false )
		{
			if ( !IsAlive ) {
				return;
			}

			if ( !BeforeStopRequest() ) {
				return;
			}

			// While a message loop runs, the abort is issued from a separate task, so the UI
			// thread is not held by Thread.Abort.
			if ( Application.MessageLoop ) {
				UiBaseProcess utilityThread = new UiPureProcess( () => { worker.Abort(); }, null, null, "BkgThreadAbort", true );

				if ( wait ) {
					utilityThread.Join();
					Join();
				}
			} else {
				worker.Abort();

				if ( wait ) {
					Join();
				}
			}
		}

		public void Join()
		{
			// A started task is waited for even before its body has set worker.
			if ( task != null ? task.Status == TaskStatus.Created || task.IsCompleted : !IsAlive ) {
				return;
			}

			if ( Application.MessageLoop ) {
				// Waits in 100 ms steps and pumps messages between them. A worker blocked in
				// Control.Invoke back to this UI thread can still finish.
				while (task != null ? !task.Wait(JOIN_STEP_TIME) : !worker.Join( JOIN_STEP_TIME )) {
					Application.DoEvents();
				}
			} else {
				if ( task != null ) {
					task.Wait();
				} else {
					worker.Join();
				}
			}
		}

		public static void Sleep( int ms )
		{
			Thread.Sleep( ms );
		}
	}
}
