// STAND-IN for the Windows Task Scheduler (NuGet package TaskScheduler, whose type initializer
// throws off Windows). A scheduled task is a file named after it in the folder that the
// environment variable XB_TASKSCHEDULER names: its first line is the state (Running, Ready,
// Disabled, ...), its second the last run time (yyyy-MM-dd HH:mm:ss).
using System;
using System.Globalization;
using System.IO;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskState { Unknown, Disabled, Queued, Ready, Running }

    public class Task : IDisposable
    {
        public void Dispose() { }

        public bool IsActive { get; internal set; }
        public TaskState State { get; internal set; }
        public DateTime LastRunTime { get; internal set; }
    }

    public class TaskService : IDisposable
    {
        public void Dispose() { }

        private readonly string _folder = Environment.GetEnvironmentVariable("XB_TASKSCHEDULER");

        public bool Connected
        {
            get { return !string.IsNullOrEmpty(_folder) && Directory.Exists(_folder); }
        }

        public Task GetTask(string taskPath)
        {
            string file = Path.Combine(_folder, taskPath.TrimStart('\\'));
            if (!File.Exists(file))
                return null;
            string[] lines = File.ReadAllLines(file);
            TaskState state = (TaskState)Enum.Parse(typeof(TaskState), lines[0].Trim(), true);
            return new Task
            {
                State = state,
                IsActive = state != TaskState.Disabled,
                LastRunTime = DateTime.ParseExact(lines[1].Trim(), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
            };
        }
    }
}
