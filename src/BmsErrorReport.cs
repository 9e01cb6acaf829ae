/*
 * Configures the Coderr client once per process and routes application errors to it. An Initialise
 * entry point picks an AppTypeEnum, and that type's AppKeys entry supplies the credentials used
 * with ReportingUri. Initialise also registers BmsErrorContextProvider and a report preprocessor
 * that raises BeforeSend, so subscribers can adjust each report. The report methods and
 * LeaveFeedback initialise as Client on first use if nothing has done so yet. All callers share
 * the static state in fIsInitialised, _Apps and BeforeSend.
 */
using Coderr.Client;
using Coderr.Client.ContextCollections;
using Coderr.Client.Contracts;
using Coderr.Client.WinForms;
using DevExpress.XtraEditors;
using Expand.Core;
using Expand.Extensions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace Expand.Logging
{
    public class BmsErrorReport
    {
        /// <summary>
        /// Static and writable, but read only inside Initialise, so a change after the first
        /// initialisation has no effect.
        /// </summary>
        public static Uri ReportingUri = new Uri("https://report.coderr.io/");

        public BmsErrorReport()
        {
        }

        /// <summary>
        /// Initialise runs first so the credentials are set. WinForms exception catching follows,
        /// and every type except Server also takes screenshots and asks the user for an email
        /// address and details.
        /// </summary>
        public static void InitialiseWinForms(AppTypeEnum AppType)
        {
            Initialise(AppType);
            Err.Configuration.CatchWinFormsExceptions(); // Catch unhandled exceptions on winforms
            if (AppType != AppTypeEnum.Server)
            {
                Err.Configuration.TakeScreenshots();
                Err.Configuration.UserInteraction.AskForEmailAddress = true;
                Err.Configuration.UserInteraction.AskUserForDetails = true;
            }
        }

        /// <summary>
        /// Uses the MyBMS credentials and adds no WinForms hooks or user prompts.
        /// </summary>
        public static void InitialiseAspNet()
        {
            Initialise(AppTypeEnum.MyBMS);
        }

        #region Delegates

        public delegate void BmsErrorReportBeforeSendHandler(object sender, BmsErrorReportBeforeSendArgs e);

        #endregion Delegates

        #region Events

        /// <summary>
        /// Raised once per outgoing report from the preprocessor, with a null sender because the
        /// event is static.
        /// </summary>
        public static event BmsErrorReportBeforeSendHandler BeforeSend;

        #endregion Events

        #region Enums

        /// <summary>
        /// Each member has an entry in AppKeys. Server skips the interactive options in
        /// InitialiseWinForms, and MyBMS is the type InitialiseAspNet uses.
        /// </summary>
        public enum AppTypeEnum
        {
            Server,
            Client,
            ClientDebug,
            MyBMS
        }

        #endregion Enums

        #region Fields

        private static bool fIsInitialised = false;
        private static Dictionary<AppTypeEnum, AppKeyData> _Apps;

        #endregion Fields

        #region Methods

        /// <summary>
        /// The body runs only once, and later calls are ignored whatever their type. For Client,
        /// the environment name follows the debugger, but the keys still come from the Client
        /// entry. A debugged Client therefore reports as ClientDebug with Client credentials. Other
        /// types leave the environment name unchanged.
        /// </summary>
        private static void Initialise(AppTypeEnum AppType)
        {
            if (!IsInitialised)
            {
                if (AppType == BmsErrorReport.AppTypeEnum.Client)
                {
                    if (Debugger.IsAttached)
                    {
                        Err.Configuration.EnvironmentName = "ClientDebug";
                    }
                    else
                    {
                        Err.Configuration.EnvironmentName = "Client";
                    }
                }
                AppKeyData KeyData = AppKeys[AppType];
                Err.Configuration.AssignAssemblyVersion(CommonModule.GetVersionString<BmsErrorContextProvider>());
                Err.Configuration.Credentials(ReportingUri, KeyData.AppKey, KeyData.SharedSecret);
                Err.Configuration.ContextProviders.Add(new BmsErrorContextProvider());
                Err.Configuration.ReportPreProcessor = report =>
                {
                    // Handlers see the report's id and may set what goes onto it; null changes nothing.
                    BmsErrorReportBeforeSendArgs Args = new BmsErrorReportBeforeSendArgs(report.ReportId);
                    BeforeSend?.Invoke(null, Args);
                    report.EnvironmentName = Args.Environment ?? report.EnvironmentName;
                    foreach (var Fact in Args.QuickFacts ?? new Dictionary<string, string>())
                    {
                        report.AddQuickFact(Fact.Key, Fact.Value);
                    }
                    foreach (var Property in Args.HighlightedProperties ?? new Dictionary<string, string>())
                    {
                        // The indexer overwrites a highlighted property with the same key instead
                        // of throwing.
                        report.HighlightedProperties[Property.Key] = Property.Value;
                    }
                };
                // Set last, so if any step above throws, the client stays uninitialised and the
                // next call retries.
                fIsInitialised = true;
            }
        }

        public static void Report(Exception ex, String message = "Unexpected Error Occurred", [CallerMemberName] String memberName = "NA", [CallerLineNumber] int lineNumber = -1, [CallerFilePath] String file = "NA")
        {
            if (System.Environment.UserInteractive)
            {
                XtraMessageBox.Show(String.Format("An unexpected error occurred {0} {1} {2}{3} {4}", memberName, lineNumber, file, Environment.NewLine, ex?.ToFullMessage()));
            }
            var AnonEx = new Exception(String.Format("{0}: {1} {2} {3}", message, file, memberName, lineNumber), ex);
            ExpandModule.xError(AnonEx.ToFullMessage(), file, memberName, lineNumber);
            ReportWithContext(AnonEx);
        }

        public static void ReportWithObjects(Exception ex, params KeyValuePair<string, object>[] ErrorContextObjects)
        {
            List<ContextCollectionDTO> Lst = new List<ContextCollectionDTO>();
            foreach (var Obj in ErrorContextObjects)
            {
                // Each value becomes a collection named by its key, through the
                // ToContextCollection extension.
                Lst.Add(Obj.Value.ToContextCollection(Obj.Key));
            }
            ReportWithContext(ex, Lst.ToArray());
        }

        /// <summary>
        /// A null or empty array sends the exception without extra collections.
        /// </summary>
        public static void ReportWithContext(Exception ex, params ContextCollectionDTO[] ErrorContextObjects)
        {
            if (!IsInitialised)
            {
                Initialise(AppTypeEnum.Client);
            }
            if (ErrorContextObjects != null && ErrorContextObjects.Length > 0)
            {
                Err.Report(ex, ErrorContextObjects);
            }
            else
            {
                Err.Report(ex);
            }
        }

        public static void LeaveFeedback(string errorId, String feedback, String email)
        {
            if (!IsInitialised)
            {
                Initialise(AppTypeEnum.Client);
            }
            Err.LeaveFeedback(errorId, new UserSuppliedInformation(feedback, email));
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Built on first read with one entry for each of the four AppTypeEnum members. The
        /// dictionary is public and looked up only in Initialise, so entries replaced before then
        /// take effect.
        /// </summary>
        public static Dictionary<AppTypeEnum, AppKeyData> AppKeys
        {
            get
            {
                if (_Apps == null)
                {
                    _Apps = new Dictionary<AppTypeEnum, AppKeyData>();
                    _Apps.Add(BmsErrorReport.AppTypeEnum.Client, new AppKeyData(@"YOUR_CLIENT_APP_KEY", @"YOUR_CLIENT_SHARED_SECRET"));
                    _Apps.Add(BmsErrorReport.AppTypeEnum.ClientDebug, new AppKeyData(@"YOUR_CLIENT_DEBUG_APP_KEY", @"YOUR_CLIENT_DEBUG_SHARED_SECRET"));
                    _Apps.Add(BmsErrorReport.AppTypeEnum.Server, new AppKeyData(@"YOUR_SERVER_APP_KEY", @"YOUR_SERVER_SHARED_SECRET"));
                    _Apps.Add(BmsErrorReport.AppTypeEnum.MyBMS, new AppKeyData(@"YOUR_MYBMS_APP_KEY", @"YOUR_MYBMS_SHARED_SECRET"));
                }
                return _Apps;
            }
        }

        public static bool IsInitialised
        {
            get
            {
                return fIsInitialised;
            }
        }

        #endregion Properties

        /// <summary>
        /// Holds the app key and shared secret that Initialise passes to
        /// Err.Configuration.Credentials along with ReportingUri.
        /// </summary>
        public class AppKeyData
        {
            #region Fields

            private string _AppKey;
            private string _SharedSecret;

            #endregion Fields

            #region Constructors

            public AppKeyData(string appKey, string sharedSecret)
            {
                AppKey = appKey;
                SharedSecret = sharedSecret;
            }

            #endregion Constructors

            #region Properties

            public string AppKey
            {
                get
                {
                    return _AppKey;
                }

                set
                {
                    _AppKey = value;
                }
            }

            public string SharedSecret
            {
                get
                {
                    return _SharedSecret;
                }

                set
                {
                    _SharedSecret = value;
                }
            }

            #endregion Properties
        }
    }
}
