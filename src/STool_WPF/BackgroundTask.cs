/*
 * Runs reader maintenance jobs on a BackgroundWorker, choosing the work from the TaskType fixed at
 * construction. The suspend task parks the worker thread on two process-wide AutoResetEvents. It
 * signals that it is idle and blocks until another thread sets the resume event.
 */
using Quabera;
using System.ComponentModel;
using System.Threading;

namespace STool_WPF
{
    class BackgroundTask : BackgroundTaskBase, IBackgroundTask
    {
        private readonly MainWindow mainWindow;

        /// <summary>
        /// Both events are static and auto-reset, so they are shared by every BackgroundTask, and
        /// each Set releases only one waiter.
        /// </summary>
        public static AutoResetEvent backgroundWorkerIdleEvent = new AutoResetEvent(false);
        public static AutoResetEvent backgroundWorkerCanResumeEvent = new AutoResetEvent(false);

        public BackgroundTask(MainWindow mainWindow, Reader reader, TaskType task) :
            base(reader, task)
        {
            this.mainWindow = mainWindow;
        }

        public void process(BackgroundWorker worker, DoWorkEventArgs e)
        {
            LogTaskInfo();

            switch (task)
            {
                case TaskType.recover_factory_settings:
                    RecoverFactorySettings();
                    break;
                case TaskType.recover_factory_settings_and_freeze_as_current:
                    RecoverFactorySettings();
                    reader.SystemControl.FreezeCurrentSettings();
                    break;
                case TaskType.suspend_worker:
                    SuspendUtilWakedUp();
                    break;
                default:
                    LogTaskNotSupported();
                    break;
            }
        }

        /// <summary>
        /// Sets the idle event first so the waiting side knows the worker is parked. It then blocks
        /// with no timeout until backgroundWorkerCanResumeEvent is set.
        /// </summary>
        private void SuspendUtilWakedUp()
        {
            backgroundWorkerIdleEvent.Set();
            backgroundWorkerCanResumeEvent.WaitOne();
        }

        /// <summary>
        /// SmartRead is suspended before the factory reset. When RSSI display is on, the reader's
        /// restored RSSI filter is copied into the main window's lower bound.
        /// </summary>
        private void RecoverFactorySettings()
        {
            reader.SmartRead.Suspend();
            reader.SystemControl.RecoverFactorySettings();
            if (mainWindow.ShowRSSI)
            {
                mainWindow.RssiFilter.LowerBound = reader.Gen2.GetRssiFilter();
            }
        }
    }
}
