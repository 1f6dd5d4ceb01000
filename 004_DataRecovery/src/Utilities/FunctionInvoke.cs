/*
 * Runs a caller's action in one of three places: synchronously on the WPF application dispatcher,
 * as a task after an optional delay, or on a new dedicated thread. Each wrapper catches any
 * exception from the action, writes its stack trace to the console and its stack trace and message
 * to LogMessager, and does not rethrow, so callers never see the failure directly.
 */
using System;
using System.Threading;
using ToolsBag.SysLog;
using System.Threading.Tasks;
using System.Windows;

namespace DataRecovery.Utilities
{
    public static class FunctionInvoke
    {
        /// <summary>
        /// Blocks the calling thread until the dispatcher has run the action; if there is no
        /// current Application, the action is dropped without running.
        /// </summary>
        public static void InvokeByMainThread(Action action)
        {
            if (action == null)
            {
                return;
            }

            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Exception StackTrace: " + ex.StackTrace);
                        LogMessager.WriteInfo("Invoke main thread StackTrace: " + ex.StackTrace);
                        LogMessager.WriteInfo("Invoke main thread exception: " + ex.Message);
                    }
                });
            }
        }

        public static void InvokeByTaskFactory(Action action, int sleepTime = 0, TaskCreationOptions creationOptions = TaskCreationOptions.None)
        {
            if (action == null)
            {
                return;
            }

            // Fire and forget: the task is not returned, so callers cannot await it. sleepTime is
            // a delay in milliseconds, taken on the task's own thread before the action runs.
            Task.Factory.StartNew(() =>
            {
                if (sleepTime != 0)
                {
                    Thread.Sleep(sleepTime);
                }

                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception StackTrace: " + ex.StackTrace);
                    LogMessager.WriteInfo("Invoke factory StackTrace: " + ex.StackTrace);
                    LogMessager.WriteInfo("Invoke factory exception: " + ex.Message);
                }
            }, creationOptions);
        }

        public static void InvokeByThread(Action action, string threadName = null, bool isBackground=true, Action ErrorEvent=null)
        {
            Thread thd = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception StackTrace: " + ex.StackTrace);
                    LogMessager.WriteInfo("Invoke thread StackTrace: " + ex.StackTrace);
                    LogMessager.WriteInfo("Invoke thread exception: " + ex.Message);
                    // Runs on the new thread after logging, and only when the action threw.
                    ErrorEvent?.Invoke();
                }
            });

            if (!string.IsNullOrEmpty(threadName))
            {
                thd.Name = threadName;
            }

            // A background thread does not keep the process alive once the foreground threads end.
            thd.IsBackground = isBackground;
            thd.Start();
        }
    }
}
