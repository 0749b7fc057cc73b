namespace DO.Workflows
{
    using System;

    /// <summary>
    /// Raised when a worker has finished its job.
    /// </summary>
    public delegate void WorkerFinished(Guid ticket, Type workerType, InstructionBase instruction, ResultBase output);

    /// <summary>
    /// Raised when a worker meets an error; isFatal tells whether the run ended.
    /// </summary>
    public delegate void WorkerHasError(Guid ticket, Type workerType, InstructionBase instruction, string error, bool isFatal);

    /// <summary>
    /// Raised when a worker reports progress.
    /// </summary>
    public delegate void WorkerStatusChanged(Guid ticket, Type workerType, InstructionBase instruction, string workflowName, string componentName, string message, int percent);
}
