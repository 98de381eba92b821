// Stand-in for Android.App.Job: the system's job scheduler with its pending jobs, and the JobService a job runs in.
// A job stays scheduled (it is periodic) until cancelled; the phone's `jobs` command starts the due ones.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.App.Job
{
    public sealed class JobInfo : Java.Lang.Object
    {
        public int Id { get; private set; }
        public ComponentName Service { get; private set; }
        public PersistableBundle Extras { get; private set; } = new PersistableBundle();
        public long IntervalMillis { get; private set; }
        public bool IsPersisted { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly JobInfo job = new JobInfo();

            public Builder(int jobId, ComponentName jobService)
            {
                job.Id = jobId;
                job.Service = jobService;
            }

            public Builder SetExtras(PersistableBundle extras)
            {
                job.Extras = extras;
                return this;
            }

            public Builder SetPersisted(bool isPersisted)
            {
                job.IsPersisted = isPersisted;
                return this;
            }

            public Builder SetPeriodic(long intervalMillis)
            {
                job.IntervalMillis = intervalMillis;
                return this;
            }

            public JobInfo Build() => job;
        }
    }

    public sealed class JobParameters : Java.Lang.Object
    {
        public int JobId { get; }
        public PersistableBundle Extras { get; }

        internal JobParameters(JobInfo job)
        {
            JobId = job.Id;
            Extras = job.Extras;
        }
    }

    public abstract class JobService : Service
    {
        public abstract bool OnStartJob(JobParameters @params);

        public abstract bool OnStopJob(JobParameters @params);

        public void JobFinished(JobParameters @params, bool wantsReschedule)
        {
            JobScheduler.Instance.Finished(@params);
        }
    }

    public sealed class JobScheduler : Java.Lang.Object
    {
        public const int ResultSuccess = 1;

        internal static readonly JobScheduler Instance = new JobScheduler();

        // Touched on the main thread only.
        readonly List<JobInfo> pending = new List<JobInfo>();
        readonly Dictionary<int, (JobService Service, JobParameters Params)> running = new Dictionary<int, (JobService, JobParameters)>();

        public IList<JobInfo> AllPendingJobs => pending.ToList();

        public int Schedule(JobInfo job)
        {
            Cancel(job.Id);
            pending.Add(job);
            return ResultSuccess;
        }

        public void Cancel(int jobId)
        {
            pending.RemoveAll(j => j.Id == jobId);
            if (running.TryGetValue(jobId, out var run))
            {
                running.Remove(jobId);
                run.Service.OnStopJob(run.Params);
            }
        }

        // Not an Android API: the system starting the due jobs (the phone's `jobs` command). Each pending job that is
        // not running gets a new instance of its service, OnCreate, then OnStartJob with its extras, on the main thread.
        public static void RunPendingJobs()
        {
            Application.Post(() =>
            {
                foreach (var job in Instance.pending.Where(j => !Instance.running.ContainsKey(j.Id)).ToList())
                {
                    var service = (JobService)Activator.CreateInstance(job.Service.Class.Type);
                    var @params = new JobParameters(job);
                    Instance.running[job.Id] = (service, @params);
                    service.OnCreate();
                    if (!service.OnStartJob(@params))
                        Instance.Finished(@params);
                }
            });
        }

        internal void Finished(JobParameters @params)
        {
            Application.Post(() =>
            {
                if (running.TryGetValue(@params.JobId, out var run) && run.Params == @params)
                    running.Remove(@params.JobId);
            });
        }
    }
}
