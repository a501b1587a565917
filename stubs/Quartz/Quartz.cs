// Stand-in for the Quartz.NET 2.x scheduler library, which NuGet no longer serves in a form whose
// IJob.Execute returns void. It holds only the members this program uses.
using System;

namespace Quartz
{
    /// <summary>
    /// A unit of work that the scheduler runs.
    /// </summary>
    public interface IJob
    {
        void Execute(IJobExecutionContext context);
    }

    /// <summary>
    /// What the scheduler hands to a running job.
    /// </summary>
    public interface IJobExecutionContext
    {
    }

    /// <summary>
    /// Marks a job class whose runs must not overlap: the scheduler skips a firing while the
    /// previous run of the same job is still going.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class DisallowConcurrentExecutionAttribute : Attribute
    {
    }
}
