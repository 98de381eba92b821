/*
 * Schedules, checks and cancels a persisted periodic job through the Android JobScheduler,
 * registered for the Xamarin.Forms DependencyService. The job targets the ExampleBackGround
 * component every 900000 ms (15 minutes), survives reboots, and carries the threshold under the
 * key "Threshold". StartService and StopService call IsJobServiceOn first, which also fetches
 * _jobScheduler, so the field is set before they use it.
 */
using Android.App.Job;
using Android.OS;

using GarviVel.Helper;
using Xamarin.Forms;

[assembly: Dependency(typeof(GarviVel.Droid.InfrastructureJobService))]
namespace GarviVel.Droid
{
    public class InfrastructureJobService : IJobService
    {
        public JobScheduler _jobScheduler;
        public bool IsJobServiceOn(int id)
        {
            _jobScheduler = (JobScheduler)global::Android.App.Application.Context.GetSystemService(global::Android.Content.Context.JobSchedulerService);
            foreach (var jobinfo in _jobScheduler.AllPendingJobs)
                if (jobinfo.Id == id)
                    return true;
            return false;
        }

        public bool StartService(int id, int threshold)
        {
            // If a job with this id is already pending, nothing is rescheduled and false is
            // returned.
            if (IsJobServiceOn(id))
                return false;

            long timeInMillisec = 900000L;

            PersistableBundle bundle = new PersistableBundle();
            bundle.PutInt("Threshold", threshold);
            JobInfo jobInfo = new JobInfo.Builder(
                id
                , new Android.Content.ComponentName(global::Android.App.Application.Context, global::Java.Lang.Class.FromType(typeof(ExampleBackGround)))
                )
                .SetExtras(bundle)
                .SetPersisted(true)
                .SetPeriodic(timeInMillisec)
                .Build();

            if (_jobScheduler.Schedule(jobInfo) == JobScheduler.ResultSuccess)
                return true;
            else
                return false;
        }

        public bool StopService(int id)
        {
            if (!IsJobServiceOn(id))
                return false;
            _jobScheduler.Cancel(id);
            return true;
        }
    }
}
