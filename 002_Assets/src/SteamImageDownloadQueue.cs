/*
 * Downloads URLs one at a time on a background thread and hands the results back through polling.
 * Callers add jobs, call Start once to launch the worker, then repeatedly call Dispatch to take
 * finished jobs with their bytes. The worker moves the first pending job into currentJob,
 * downloads it outside the lock, then queues it as finished; jobLock guards the pending list, the
 * current job and the finished queue. Failed downloads are dropped.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Threading;

public class SteamImageDownloadQueue
{
    public class DownloadJob
    {
        public int id;
        public string url;

        public DownloadJob(int id, string url)
        {
            this.id = id;
            this.url = url;
        }
    }

    public class DownloadJobEx : DownloadJob
    {
        public byte[] downloadedData;

        public DownloadJobEx(int id, string url) : base(id, url) { }
    }

    Thread workerThread;
    /// <summary>
    /// Checked by the worker on each pass; Stop clears it so the loop ends after its current step.
    /// </summary>
    bool isRunning;

    object jobLock = new object();
    List<DownloadJob> jobs = new List<DownloadJob>();
    Queue<DownloadJobEx> finishedJobs = new Queue<DownloadJobEx>();
    /// <summary>
    /// Job being downloaded, or null when idle; ClearJobs nulls it so an in-flight result is
    /// discarded.
    /// </summary>
    DownloadJobEx currentJob;

    public int JobCount { get { lock (jobLock) return jobs.Count; } }

    public SteamImageDownloadQueue()
    {
        workerThread = new Thread(Run);
    }

    public void Start()
    {
        isRunning = true;
        workerThread.Start();
    }

    public void Stop()
    {
        if (workerThread != null)
            isRunning = false;
    }

    private void Run()
    {
        while (isRunning)
        {
            bool proceed = false;
            lock (jobLock)
            {
                if (currentJob == null && jobs.Count > 0)
                {
                    // Copies the job into the type that can carry the bytes; jobs run in the order
                    // they were added.
                    currentJob = new DownloadJobEx(jobs[0].id, jobs[0].url);
                    jobs.RemoveAt(0);
                    proceed = true;
                }
            }

            if (!proceed)
            {
                // Idle polling interval while nothing is pending.
                Thread.Sleep(100);
                continue;
            }

            string str;
            lock (jobLock)
            {
                str = currentJob.url;
            }

            byte[] data;
            try
            {
                data = new WebClient().DownloadData(str);
            }
            catch (WebException)
            {
                lock (jobLock)
                {
                    currentJob = null;
                }
                continue;
            }

            lock (jobLock)
            {
                // Null here means ClearJobs ran during the download, so the data is thrown away.
                if (currentJob != null)
                {
                    currentJob.downloadedData = data;
                    finishedJobs.Enqueue(currentJob);
                    currentJob = null;
                }
            }
        }
    }

    public void AddJob(DownloadJob job)
    {
        lock (jobLock)
        {
            jobs.Add(job);
        }
    }

    public void ClearJobs()
    {
        lock (jobLock)
        {
            jobs.Clear();
            currentJob = null;
        }
    }

    public DownloadJobEx Dispatch()
    {
        lock (jobLock)
        {
            if (finishedJobs.Count > 0)
                return finishedJobs.Dequeue();
        }

        return null;
    }
}
