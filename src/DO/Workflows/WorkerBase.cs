/*
 * Defines the abstract contract for a workflow worker. The host fills in the instruction, job
 * ticket and names, subscribes to the three events, then calls DoWork. DoWork hands control to the
 * subclass's StartWork, and the subclass supplies the instruction storage, result and event
 * plumbing.
 */
namespace DO.Workflows
{
    using System;

    /// <summary>
    /// A workflow worker. The host sets its instruction, job ticket and names, listens to its
    /// events and calls DoWork.
    /// </summary>
    public abstract class WorkerBase
    {
        #region Properties

        public abstract InstructionBase Instruction { get; set; }
        public abstract ResultBase Output { get; }
        public abstract Type ComponentType { get; }
        public abstract Type InstructionType { get; }

        /// <summary>
        /// Holds Guid.Empty until the host assigns a ticket.
        /// </summary>
        private Guid _JobTicket;
        public Guid JobTicket
        {
            get { return _JobTicket; }
            set { _JobTicket = value; }
        }

        private string _WorkflowName;
        public string WorkflowName
        {
            get { return _WorkflowName; }
            set { _WorkflowName = value; }
        }

        private string _ComponentName;
        public string ComponentName
        {
            get { return _ComponentName; }
            set { _ComponentName = value; }
        }

        #endregion

        #region Events
        /// <summary>
        /// These are abstract, so each subclass provides its own backing storage and decides when
        /// to raise them.
        /// </summary>
        public abstract event WorkerFinished WorkerFinishedEvent;
        public abstract event WorkerHasError WorkerErredEvent;
        public abstract event WorkerStatusChanged WorkerStatusChangedEvent;
        #endregion

        /// <summary>
        /// Runs the worker's job.
        /// </summary>
        public void DoWork()
        {
            // This only forwards to StartWork, so whether the job finishes before DoWork returns
            // depends on the subclass.
            StartWork();
        }

        protected abstract void StartWork();
    }
}
