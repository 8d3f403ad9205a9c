using System;
using System.ComponentModel;

namespace Common
{

    /// <summary>
    /// This class is used to attach a custom object to the
    /// worker. Additionally, for exceptionhandling, an error raised by the
    /// worker is rethrown when the work is completed.
    /// </summary>
    public class AshBackgroundWorker : BackgroundWorker
    {
        public object UserData
        {
            get;
            set;
        }

        public AshBackgroundWorker()
            : base()
        { }

        /// <summary>
        /// A failure in the work is rethrown on completion, wrapped with the original error as the
        /// inner exception. Because this throws before base runs, RunWorkerCompleted handlers never
        /// see the failed result.
        /// </summary>
        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            if (e != null)
            {
                if (e.Error != null)
                {
                    throw new Exception("Exception in Backgroundworker", e.Error);
                }
            }

            base.OnRunWorkerCompleted(e);
        }

    }

}
