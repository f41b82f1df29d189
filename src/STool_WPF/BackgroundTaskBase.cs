/*
 * Holds the reader and task type shared by background tasks and writes task info and
 * unsupported-task errors to the console.
 */
using Quabera;
using System;

namespace STool_WPF
{
    abstract class BackgroundTaskBase
    {
        protected Quabera.Reader reader;
        protected TaskType task;

        protected BackgroundTaskBase(Reader reader, TaskType task)
        {
            this.reader = reader;
            this.task = task;
        }

        protected void LogTaskInfo()
        {
            Console.WriteLine("Worker-Info: Task={0}", task.ToString());
        }

        protected static void LogTaskNotSupported()
        {
            Console.WriteLine("Worker-Error: Task-Type not supported!");
        }
    }
}
