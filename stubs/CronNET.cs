// Replacement for the CronNET library (not served by the package feed): the members
// AutoReportScheduler calls. Cron expressions are parsed by NCrontab (5 fields, or 6 with seconds
// first); a timer checks the jobs every second and runs each due job on the thread pool.
using System;
using System.Collections.Generic;
using System.Threading;
using NCrontab;

namespace CronNET
{
    public class CronDaemon
    {
        private sealed class Job
        {
            public CrontabSchedule Schedule;
            public Action Action;
            public DateTime Next;
        }

        private readonly List<Job> jobs = new List<Job>();
        private Timer timer;

        public void AddJob(string cronExpression, Action action)
        {
            bool seconds = cronExpression.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length == 6;
            var schedule = CrontabSchedule.Parse(cronExpression, new CrontabSchedule.ParseOptions { IncludingSeconds = seconds });
            lock (jobs)
                jobs.Add(new Job { Schedule = schedule, Action = action, Next = schedule.GetNextOccurrence(DateTime.Now) });
        }

        public void Start()
        {
            lock (jobs)
                if (timer == null)
                    timer = new Timer(Tick, null, 1000, 1000);
        }

        public void Stop()
        {
            lock (jobs)
            {
                timer?.Dispose();
                timer = null;
            }
        }

        private void Tick(object state)
        {
            DateTime now = DateTime.Now;
            lock (jobs)
                foreach (var job in jobs)
                {
                    if (now < job.Next)
                        continue;
                    job.Next = job.Schedule.GetNextOccurrence(now);
                    var action = job.Action;
                    ThreadPool.QueueUserWorkItem(_ => action());
                }
        }
    }
}
