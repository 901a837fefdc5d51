// Stand-in for Sitecore.Kernel (host): background jobs, job messages and install post steps.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Threading;
using Sitecore.Diagnostics;
using Sitecore.Jobs;

namespace Sitecore.Abstractions
{
    public abstract class BaseJob
    {
        protected BaseJob(JobOptions options) { Options = options; }
        public JobOptions Options { get; }
        public string Name => Options.JobName;
        public JobStatus Status { get; } = new JobStatus();
        public bool IsDone => Status.State == JobState.Finished;
    }
}

namespace Sitecore.Jobs
{
    public enum JobState { Unknown, Initializing, Queued, Running, Finished }

    public class JobStatus
    {
        public JobState State { get; set; } = JobState.Queued;
        public bool Failed { get; set; }
        public List<Exception> Exceptions { get; } = new List<Exception>();
        public List<string> Messages { get; } = new List<string>();
    }

    public class JobOptions
    {
        public JobOptions(string jobName, string category, string siteName, object obj, string methodName, object[] parameters = null)
        {
            JobName = jobName;
            Category = category;
            SiteName = siteName;
            Object = obj;
            MethodName = methodName;
            Parameters = parameters ?? new object[0];
        }
        public string JobName { get; }
        public string Category { get; }
        public string SiteName { get; }
        public object Object { get; }
        public string MethodName { get; }
        public object[] Parameters { get; }
        public object CustomData { get; set; }
    }

    public class Job : Abstractions.BaseJob
    {
        internal Job(JobOptions options) : base(options) { }
    }

    public static class JobManager
    {
        private static readonly List<Job> jobs = new List<Job>();
        [ThreadStatic] private static Job current;

        internal static Job Current => current;

        /// <summary>Runs options.Object's MethodName(Parameters) on a background thread; an exception marks the job Failed.</summary>
        public static Job Start(JobOptions options)
        {
            Assert.ArgumentNotNull(options, nameof(options));
            var job = new Job(options);
            lock (jobs) jobs.Add(job);
            // Each job gets its own new background thread and starts at once, unlike Sitecore,
            // which queues jobs to a managed thread pool with a limited number of threads.
            new Thread(() =>
            {
                current = job;
                job.Status.State = JobState.Running;
                try
                {
                    MethodInfo method = options.Object.GetType().GetMethod(options.MethodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                        ?? throw new MissingMethodException(options.Object.GetType().FullName, options.MethodName);
                    method.Invoke(method.IsStatic ? null : options.Object, options.Parameters);
                }
                catch (Exception ex)
                {
                    Exception cause = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                    lock (job.Status.Exceptions) job.Status.Exceptions.Add(cause);
                    job.Status.Failed = true;
                    Log.Error("Job " + options.JobName + " failed.", cause, typeof(JobManager));
                }
                finally
                {
                    job.Status.State = JobState.Finished;
                    current = null;
                }
            }) { IsBackground = true, Name = options.JobName }.Start();
            return job;
        }

        /// <summary>The last started job with this name, or null.</summary>
        public static Job GetJob(string name)
        {
            // Nothing is ever removed from this list, so a finished job stays findable here for
            // good, whereas Sitecore drops finished jobs once their after-life period has passed.
            lock (jobs) return jobs.LastOrDefault(j => j.Name == name);
        }
    }
}

namespace Sitecore.Jobs.AsyncUI
{
    public static class JobContext
    {
        private static readonly List<string> messages = new List<string>();

        /// <summary>Every message sent, oldest first.</summary>
        public static string[] Messages { get { lock (messages) return messages.ToArray(); } }

        /// <summary>Records the message here and, when called inside a job, in that job's Status.Messages.</summary>
        public static void SendMessage(string message)
        {
            lock (messages) messages.Add(message);
            Job job = JobManager.Current;
            if (job != null) lock (job.Status.Messages) job.Status.Messages.Add(message);
            Log.Info("Job message: " + message, typeof(JobContext));
        }
    }
}

namespace Sitecore.Install.Framework
{
    public interface ITaskOutput
    {
    }

    public interface IPostStep
    {
        void Run(ITaskOutput output, NameValueCollection metaData);
    }
}
