// The scheduler part of the Quartz.NET 2.x stand-in: only the members the WebApi host's start
// (003 Global.asax.cs) calls to run its jobs on a fixed interval.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Quartz
{
    /// <summary>
    /// A job class to run, as JobBuilder builds it.
    /// </summary>
    public interface IJobDetail
    {
    }

    /// <summary>
    /// When a job runs, as TriggerBuilder builds it.
    /// </summary>
    public interface ITrigger
    {
    }

    /// <summary>
    /// Runs the scheduled jobs on their triggers once started.
    /// </summary>
    public interface IScheduler
    {
        /// <summary>
        /// Adds the job with its trigger; it first runs when the scheduler has started.
        /// </summary>
        void ScheduleJob(IJobDetail jobDetail, ITrigger trigger);

        /// <summary>
        /// Starts firing the triggers; calling it again changes nothing.
        /// </summary>
        void Start();
    }

    /// <summary>
    /// Builds the detail of a job class.
    /// </summary>
    public class JobBuilder
    {
        private Type _jobType;

        public static JobBuilder Create<T>() where T : IJob
        {
            return new JobBuilder { _jobType = typeof(T) };
        }

        public IJobDetail Build()
        {
            return new JobDetail(_jobType);
        }
    }

    /// <summary>
    /// Builds a trigger that fires now and then on its schedule.
    /// </summary>
    public class TriggerBuilder
    {
        private TimeSpan _interval;

        public static TriggerBuilder Create()
        {
            return new TriggerBuilder();
        }

        public TriggerBuilder WithSchedule(SimpleScheduleBuilder schedule)
        {
            _interval = schedule.Interval;
            return this;
        }

        public ITrigger Build()
        {
            return new IntervalTrigger(_interval);
        }
    }

    /// <summary>
    /// A schedule that repeats at a fixed interval for ever.
    /// </summary>
    public class SimpleScheduleBuilder
    {
        private SimpleScheduleBuilder(TimeSpan interval)
        {
            Interval = interval;
        }

        internal TimeSpan Interval { get; private set; }

        public static SimpleScheduleBuilder RepeatMinutelyForever(int minutes)
        {
            if (minutes < 1)
            {
                throw new ArgumentException("The interval must be at least one minute.", "minutes");
            }
            return new SimpleScheduleBuilder(TimeSpan.FromMinutes(minutes));
        }
    }

    internal sealed class JobDetail : IJobDetail
    {
        public JobDetail(Type jobType)
        {
            JobType = jobType;
        }

        public Type JobType { get; private set; }
    }

    internal sealed class IntervalTrigger : ITrigger
    {
        public IntervalTrigger(TimeSpan interval)
        {
            Interval = interval;
        }

        public TimeSpan Interval { get; private set; }
    }

    internal sealed class JobExecutionContext : IJobExecutionContext
    {
    }

    /// <summary>
    /// The scheduler of this process. Each job has a timer that fires at once when started and
    /// then every interval; every firing runs a new instance of the job class on a pool thread.
    /// A firing of a job marked DisallowConcurrentExecution is skipped while its previous run is
    /// still going. A run that throws is traced and the schedule goes on.
    /// </summary>
    internal sealed class Scheduler : IScheduler
    {
        internal static readonly Scheduler Default = new Scheduler();

        private readonly List<ScheduledJob> _jobs = new List<ScheduledJob>();
        private bool _started;

        public void ScheduleJob(IJobDetail jobDetail, ITrigger trigger)
        {
            ScheduledJob job = new ScheduledJob(((JobDetail)jobDetail).JobType, ((IntervalTrigger)trigger).Interval);
            lock (_jobs)
            {
                _jobs.Add(job);
                if (_started)
                {
                    job.Start();
                }
            }
        }

        public void Start()
        {
            lock (_jobs)
            {
                if (_started)
                {
                    return;
                }
                _started = true;
                _jobs.ForEach(j => j.Start());
            }
        }

        private sealed class ScheduledJob
        {
            private readonly Type _jobType;
            private readonly TimeSpan _interval;
            private readonly bool _disallowConcurrent;
            private Timer _timer;
            private int _running;

            public ScheduledJob(Type jobType, TimeSpan interval)
            {
                _jobType = jobType;
                _interval = interval;
                _disallowConcurrent = jobType.IsDefined(typeof(DisallowConcurrentExecutionAttribute), true);
            }

            public void Start()
            {
                _timer = new Timer(Fire, null, TimeSpan.Zero, _interval);
            }

            private void Fire(object state)
            {
                if (Interlocked.Increment(ref _running) > 1 && _disallowConcurrent)
                {
                    Interlocked.Decrement(ref _running);
                    return;
                }
                try
                {
                    ((IJob)Activator.CreateInstance(_jobType)).Execute(new JobExecutionContext());
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Job {0} failed: {1}", _jobType.FullName, ex);
                }
                finally
                {
                    Interlocked.Decrement(ref _running);
                }
            }
        }
    }
}

namespace Quartz.Impl
{
    /// <summary>
    /// Hands out the scheduler of this process.
    /// </summary>
    public class StdSchedulerFactory
    {
        public static IScheduler GetDefaultScheduler()
        {
            return Scheduler.Default;
        }
    }
}
