/*
 * Sets up error reporting for a WinForms client that posts to the server whose URL is the first
 * argument, and adds context to each report. It then shows a form with two buttons that send one
 * report each: an exception that escapes a click handler goes through the WinForms set-up, and a
 * caught one goes through Report.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Expand.Logging.Example
{
    /// <summary>
    /// One form with two buttons: one throws from its click handler, the other catches and reports.
    /// The only argument is the URL of the server stand-in.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // With no argument, args[0] throws before any form is shown.
            BmsErrorReport.ReportingUri = new Uri(args[0]);
            BmsErrorReport.InitialiseWinForms(BmsErrorReport.AppTypeEnum.Client);
            // These entries are stored as functions, so each report reads the value at the time it
            // is sent.
            BmsErrorContextProvider.AdditionalData.Add("Machine", () => Environment.MachineName);
            BmsErrorContextProvider.QuickFacts.Add("User", () => Environment.UserName);
            // Traced errors are printed on the console, and the NonXpo filter drops XPO SQL trace
            // events.
            Trace.Listeners.Add(new ConsoleTraceListener { Filter = new TraceFilterEx(TraceFilterExEnum.NonXpo) });
            var Throws = new Button { Text = "Throw", AutoSize = true };
            Throws.Click += (sender, e) => throw new InvalidOperationException("Thrown from a click");
            var Reports = new Button { Text = "Catch and report", AutoSize = true };
            Reports.Click += (sender, e) =>
            {
                try
                {
                    throw new InvalidOperationException("Caught in a click");
                }
                catch (Exception ex)
                {
                    BmsErrorReport.Report(ex, "The example caught an error");
                }
            };
            var Panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
            Panel.Controls.AddRange(new Control[] { Throws, Reports });
            var Main = new Form { Text = "Expand.Logging example" };
            Main.Controls.Add(Panel);
            Application.Run(Main);
        }
    }
}
