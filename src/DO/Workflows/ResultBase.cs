namespace DO.Workflows
{
    using System;

    /// <summary>
    /// What a worker hands back when it finishes.
    /// </summary>
    public abstract class ResultBase
    {
        #region Properties

        private Guid _ComponentID;
        public Guid ComponentID
        {
            get { return _ComponentID; }
        }

        private Guid _JobTicket;
        public Guid JobTicket
        {
            get { return _JobTicket; }
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        protected ResultBase(Guid componentID, Guid jobTicket)
        {
            _ComponentID = componentID;
            _JobTicket = jobTicket;
        }
    }
}
