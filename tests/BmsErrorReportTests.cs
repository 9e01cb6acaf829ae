using Coderr.Client.Contracts;
using DevExpress.Xpo.DB;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Expand.Logging.Tests
{
    /// <summary>
    /// Each job as a program calls it, read back from what the server stand-in received.
    /// </summary>
    public class BmsErrorReportTests : IClassFixture<ServerFixture>
    {
        #region Fields

        private readonly ServerFixture server;

        #endregion Fields

        #region Constructors

        public BmsErrorReportTests(ServerFixture server)
        {
            this.server = server;
        }

        #endregion Constructors

        #region Tests

        /// <summary>
        /// OnThreadException raises ThreadException at once, so the error is reported and then the
        /// modal dialog is shown. The timer ticks inside that dialog's message loop, fills the
        /// boxes and closes the dialog with OK, so the call returns only after the feedback is
        /// sent. Both questions must be asked, because a box that is not asked is never added to
        /// the dialog, and its empty text would fail the feedback checks.
        /// </summary>
        [Fact]
        public void InitialiseWinFormsReportsUnhandledExceptionsWithScreenshotAndFeedback()
        {
            using (var window = new Form { Text = "Main" })
            {
                // The report is built before the dialog opens, so this window is the only open
                // form and gives the single screenshot.
                window.Show();
                var timer = new Timer { Interval = 200 };
                timer.Tick += (sender, e) =>
                {
                    timer.Stop();
                    // The dialog is the form opened last, and its first control is the panel that
                    // holds the questions.
                    Form dialog = Application.OpenForms.Cast<Form>().Last();
                    foreach (TextBox box in dialog.Controls[0].Controls.OfType<TextBox>())
                    {
                        box.Text = "typed";
                    }
                    dialog.DialogResult = DialogResult.OK;
                };
                timer.Start();
                Application.OnThreadException(new InvalidOperationException("unhandled"));
            }
            var report = server.Next();
            Assert.Equal(("report", "YOUR_CLIENT_APP_KEY"), (report.Kind, report.AppKey));
            Assert.Equal("Client", (string)report.Body["EnvironmentName"]);
            Assert.Equal(typeof(BmsErrorReport).Assembly.GetName().Version.ToString(), (string)report.Body["AssemblyVersion"]);
            Assert.Equal("unhandled", (string)report.Body["Exception"]["Message"]);
            // A PNG in base64 starts with these letters.
            Assert.StartsWith("iVBORw0KGgo", (string)Collection(report.Body, "Screenshots").Children<JProperty>().Single().Value);
            var feedback = server.Next();
            Assert.Equal("feedback", feedback.Kind);
            Assert.Equal((string)report.Body["ReportId"], (string)feedback.Body["ReportId"]);
            Assert.Equal("typed", (string)feedback.Body["Description"]);
            Assert.Equal("typed", (string)feedback.Body["EmailAddress"]);
        }

        [Fact]
        public void InitialiseAspNetUsesTheMyBmsKeyAndRetriesAfterAFailure()
        {
            // This runs in a new domain because the fixture has already initialised this one.
            // Without the MyBMS key, InitialiseAspNet throws and leaves the library uninitialised.
            // After the key is put back, a second call must succeed. Changing AppKeys there leaves
            // this domain's copy untouched.
            InFreshDomain(() =>
            {
                BmsErrorReport.AppKeyData keyData = BmsErrorReport.AppKeys[BmsErrorReport.AppTypeEnum.MyBMS];
                BmsErrorReport.AppKeys.Remove(BmsErrorReport.AppTypeEnum.MyBMS);
                Assert.Throws<KeyNotFoundException>(() => BmsErrorReport.InitialiseAspNet());
                Assert.False(BmsErrorReport.IsInitialised);
                BmsErrorReport.AppKeys.Add(BmsErrorReport.AppTypeEnum.MyBMS, keyData);
                BmsErrorReport.InitialiseAspNet();
                BmsErrorReport.Report(new Exception("x"));
            });
            var report = server.Next();
            Assert.Equal(("report", "YOUR_MYBMS_APP_KEY"), (report.Kind, report.AppKey));
            // Unlike the Client set-up, the ASP.NET set-up leaves the environment name unset.
            Assert.Null((string)report.Body["EnvironmentName"]);
            // The sent message carries the caller's member name, which inside the lambda is still
            // this test's name.
            Assert.Contains(nameof(InitialiseAspNetUsesTheMyBmsKeyAndRetriesAfterAFailure), (string)report.Body["Exception"]["Message"]);
        }

        [Fact]
        public void ReportTracesAnErrorAndSendsTheCallerWithTheExceptionInside()
        {
            // Captures what Report traces, using the same NonXpo filter as the example program.
            var log = new StringWriter();
            var listener = new TextWriterTraceListener(log) { Filter = new TraceFilterEx(TraceFilterExEnum.NonXpo) };
            Trace.Listeners.Add(listener);
            BmsErrorReport.Report(new Exception("inner"), "Saving failed");
            // The listener is removed before flushing so that traces from later tests stay out of
            // this log; Flush pushes any buffered text to the writer.
            Trace.Listeners.Remove(listener);
            listener.Flush();
            JToken exception = server.Next().Body["Exception"];
            // The traced line and the message of the sent exception each carry the given text,
            // plus the source file name followed by the calling member.
            foreach (string text in new[] { (string)exception["Message"], log.ToString() })
            {
                Assert.Contains("Saving failed: ", text);
                Assert.Contains("BmsErrorReportTests.cs " + nameof(ReportTracesAnErrorAndSendsTheCallerWithTheExceptionInside), text);
            }
            Assert.Contains("inner", log.ToString());
            Assert.Equal("inner", (string)exception["InnerException"]["Message"]);
            // Report with no exception still sends a report, but that report's exception has no
            // inner exception.
            BmsErrorReport.Report(null);
            Assert.Null((string)server.Next().Body["Exception"]["InnerException"]);
        }

        [Fact]
        public void ReportWithObjectsSendsEachObjectAsACollection()
        {
            // Each pair becomes a collection named by its key, with every public property of the
            // value turned into a string, so Id 7 arrives as "7".
            BmsErrorReport.ReportWithObjects(new Exception("objects"), new KeyValuePair<string, object>("Order", new { Id = 7, Customer = "Ann" }));
            JToken order = Collection(server.Next().Body, "Order");
            Assert.Equal("7", (string)order["Id"]);
            Assert.Equal("Ann", (string)order["Customer"]);
        }

        [Fact]
        public void ReportWithContextInitialisesAsClientAndSendsOnlyTheGivenCollections()
        {
            // Runs uninitialised in a new domain, so ReportWithContext sets itself up as a Client.
            // Every report starts with BmsSession. A null array and no arguments both add nothing
            // after it, and one given collection follows it.
            InFreshDomain(() =>
            {
                BmsErrorReport.ReportWithContext(new Exception("null"), null);
                BmsErrorReport.ReportWithContext(new Exception("empty"));
                BmsErrorReport.ReportWithContext(new Exception("one"), new ContextCollectionDTO("Extra"));
            });
            foreach (string expected in new[] { "BmsSession", "BmsSession", "BmsSession Extra" })
            {
                var report = server.Next();
                Assert.Equal("YOUR_CLIENT_APP_KEY", report.AppKey);
                Assert.Equal("Client", (string)report.Body["EnvironmentName"]);
                Assert.Equal(expected, String.Join(" ", report.Body["ContextCollections"].Select(c => (string)c["Name"])));
            }
        }

        [Fact]
        public void BeforeSendSetsWhatGoesOnTheReportAndGivesTheIdThatLeaveFeedbackSendsWordsFor()
        {
            string reportId = null;
            // The handler sees the report's id before the report is sent, and what it sets is what
            // the report carries.
            BmsErrorReport.BmsErrorReportBeforeSendHandler handler = (sender, e) =>
            {
                reportId = e.ReportId;
                e.Environment = "Night";
                e.QuickFacts = new Dictionary<string, string> { ["Till"] = "3" };
                e.HighlightedProperties = new Dictionary<string, string> { ["Order"] = "7" };
            };
            BmsErrorReport.BeforeSend += handler;
            BmsErrorReport.Report(new Exception("before send"));
            // The handler is unsubscribed so that later reports from the shared fixture keep their
            // own values.
            BmsErrorReport.BeforeSend -= handler;
            JObject report = server.Next().Body;
            Assert.Equal(reportId, (string)report["ReportId"]);
            Assert.Equal("Night", (string)report["EnvironmentName"]);
            Assert.Equal("3", (string)report["QuickFacts"]["Till"]);
            Assert.Equal("7", (string)report["HighlightedProperties"]["Order"]);
            BmsErrorReport.LeaveFeedback(reportId, "It froze", "ann@example.com");
            var feedback = server.Next();
            Assert.Equal(("feedback", "YOUR_CLIENT_APP_KEY"), (feedback.Kind, feedback.AppKey));
            Assert.Equal((reportId, "It froze", "ann@example.com"), ((string)feedback.Body["ReportId"], (string)feedback.Body["Description"], (string)feedback.Body["EmailAddress"]));
        }

        [Fact]
        public void ContextProviderSendsTheSessionAndQuickFactsReadAtReportTime()
        {
            string shift = "early";
            // The value is a function read when the report is sent, so changing shift after adding
            // it gives "late".
            BmsErrorContextProvider.AdditionalData.Add("Shift", () => shift);
            BmsErrorContextProvider.QuickFacts.Add("User", () => "ann");
            shift = "late";
            BmsErrorReport.Report(new Exception("context"));
            // These entries are removed again so that later reports from the fixture do not carry
            // them.
            BmsErrorContextProvider.AdditionalData.Remove("Shift");
            BmsErrorContextProvider.QuickFacts.Remove("User");
            JObject report = server.Next().Body;
            JToken session = Collection(report, "BmsSession");
            Assert.Equal(typeof(BmsErrorReport).Assembly.GetName().Version.ToString(), (string)session["BMS Version (Expand.Logging)"]);
            Assert.Equal("late", (string)session["Shift"]);
            Assert.Contains("BmsSession", report["HighlightedCollections"].Values<string>());
            Assert.Equal("ann", (string)report["QuickFacts"]["User"]);
        }

        [Fact]
        public void TraceFilterExKeepsXpoEventsNonXpoEventsOrAll()
        {
            // An enum value from the XPO namespace is event data that counts as XPO; only the data
            // argument differs between the calls.
            object xpoData = AutoCreateOption.SchemaAlreadyExists;
            bool Keeps(TraceFilterExEnum filter, object data) => new TraceFilterEx(filter).ShouldTrace(null, "XPO", TraceEventType.Information, 0, null, null, data, null);
            Assert.True(Keeps(TraceFilterExEnum.XpoOnly, xpoData));
            Assert.False(Keeps(TraceFilterExEnum.XpoOnly, "select 1"));
            Assert.False(Keeps(TraceFilterExEnum.NonXpo, xpoData));
            Assert.True(Keeps(TraceFilterExEnum.NonXpo, null));
            Assert.True(Keeps(TraceFilterExEnum.All, xpoData));
        }

        [Fact]
        public void SetXpoTraceLevelSetsTheSqlTraceSwitch()
        {
            // The switch is static and so shared by all XPO connection providers in the process;
            // it stays at Verbose after this test.
            XpoTraceLogger.SetXpoTraceLevel(TraceLevel.Verbose);
            Assert.Equal(TraceLevel.Verbose, XpoSwitch.Level);
        }

        #endregion Tests

        #region Methods

        private static JToken Collection(JObject report, string name)
        {
            return report["ContextCollections"].Single(c => (string)c["Name"] == name)["Properties"];
        }

        /// <summary>
        /// The library initialises once per process, so a job that needs its own set-up runs in a
        /// new AppDomain, which has statics of its own.
        /// </summary>
        private static void InFreshDomain(CrossAppDomainDelegate job)
        {
            AppDomain domain = AppDomain.CreateDomain("fresh", null, AppDomain.CurrentDomain.SetupInformation);
            // Statics are per domain, so the fixture's ReportingUri is copied across through
            // domain data before the job runs.
            domain.SetData("ReportingUri", BmsErrorReport.ReportingUri);
            domain.DoCallBack(() => BmsErrorReport.ReportingUri = (Uri)AppDomain.CurrentDomain.GetData("ReportingUri"));
            domain.DoCallBack(job);
            // Unloading discards the domain's statics. Its reports were already posted to the same
            // server, so server.Next reads them afterwards.
            AppDomain.Unload(domain);
        }

        #endregion Methods

        /// <summary>
        /// Reads the switch that SetXpoTraceLevel sets; never instanced.
        /// </summary>
        private abstract class XpoSwitch : XpoTraceLogger
        {
            /// <summary>
            /// Deriving from XpoTraceLogger gives access to the protected static switch, which the
            /// test class could not read otherwise.
            /// </summary>
            public static TraceLevel Level => xpoSwitch.Level;
        }
    }
}
