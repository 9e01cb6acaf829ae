/*
 * Carries one report's id to BeforeSend handlers and brings back their changes, which the
 * preprocessor in BmsErrorReport applies to that report.
 */
using System;
using System.Collections.Generic;

namespace Expand.Logging
{
    public class BmsErrorReportBeforeSendArgs
    {
        private string _ReportId;
        private Dictionary<string, string> _QuickFacts;
        private Dictionary<string, string> _HighlightedProperties;
        private string _Environment;

        public BmsErrorReportBeforeSendArgs(String reportId)
        {
            _ReportId = reportId;
        }

        public string ReportId
        {
            get
            {
                return _ReportId;
            }
        }

        /// <summary>
        /// Null unless a handler sets it, and a non-null value replaces the report's environment
        /// name.
        /// </summary>
        public string Environment
        {
            get
            {
                return _Environment;
            }

            set
            {
                _Environment = value;
            }
        }

        /// <summary>
        /// Starts null, so a handler must assign a dictionary before adding entries. Each entry is
        /// added to the report as a quick fact.
        /// </summary>
        public Dictionary<string, string> QuickFacts
        {
            get
            {
                return _QuickFacts;
            }

            set
            {
                _QuickFacts = value;
            }
        }

        public Dictionary<string, string> HighlightedProperties
        {
            get
            {
                return _HighlightedProperties;
            }

            set
            {
                _HighlightedProperties = value;
            }
        }
    }
}
