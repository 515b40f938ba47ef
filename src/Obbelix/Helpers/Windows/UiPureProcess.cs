/*
 * Passes every constructor argument straight to the base process and seals the before-run and
 * after-run hooks so that derived classes keep the base behaviour.
 */
namespace Obbelix.Helpers.Windows
{
    using System;

    public class UiPureProcess : UiBaseProcess
    {
        protected UiPureProcess(string name, bool useTasks)
            : base(name, useTasks)
        { }

        protected UiPureProcess(string name, bool useTasks, Action executeProc, Action beforeRunProc, Action<bool> afterRunProc)
            : base(name, useTasks, executeProc, beforeRunProc, afterRunProc)
        { }

        /// <summary>
        /// Only the execute action is required; the before-run and after-run actions and the thread
        /// name default to null, and tasks default to off.
        /// </summary>
        public UiPureProcess(Action executeProc, Action beforeRunProc = null, Action<bool> afterRunProc = null, string threadName = null, bool useTasks = false)
            : base(executeProc, beforeRunProc, afterRunProc, threadName, useTasks)
        { }

        protected sealed override void DoBeforeRun()
        {
            base.DoBeforeRun();
        }

        protected sealed override void DoAfterRun(bool complete)
        {
            base.DoAfterRun(complete);
        }
    }
}
