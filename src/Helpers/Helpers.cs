using System;
using System.Diagnostics;
using System.Windows;

namespace belreren.Helpers
{
    public static class DispatcherHelper
    {
        /// <summary>Runs the action now on the UI thread, else waits for the UI thread to run it.</summary>
        public static void CheckInvokeOnUI(Action action)
        {
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        /// <summary>Runs the action now on the UI thread, else queues it there.</summary>
        public static void CheckBeginInvokeOnUI(Action action)
        {
            var dispatcher = Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.BeginInvoke(action);
        }
    }

    public class DialogUtil
    {
        public static readonly DialogUtil Instance = new DialogUtil();

        public void ShowMessage(string title, string text) => MessageBox.Show(MainWindow.Instance, text, title);
    }

    public static class BroswerExecuter
    {
        public static void OpenLink(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }

    public static class Sandbox
    {
        /// <summary>The private memory of this process, in bytes.</summary>
        public static long GetCurrentProcessPrivateMemory()
        {
            using var process = Process.GetCurrentProcess();
            return process.PrivateMemorySize64;
        }
    }
}
