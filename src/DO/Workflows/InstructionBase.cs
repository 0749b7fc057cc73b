namespace DO.Workflows
{
    using System;

    /// <summary>
    /// What a workflow component hands its worker.
    /// </summary>
    public abstract class InstructionBase
    {
        #region Properties

        private Guid _ComponentID;
        public Guid ComponentID
        {
            get { return _ComponentID; }
            set { _ComponentID = value; }
        }

        #endregion
    }
}
