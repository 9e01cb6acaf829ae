/*
 * Trace filter that sorts trace events by whether their first data object's type comes from
 * DevExpress. A listener can use it to keep only those events, drop them, or pass everything.
 */
using System.Diagnostics;

namespace Expand.Logging
{
    public class TraceFilterEx : TraceFilter
    {
        #region Fields

        public TraceFilterExEnum Filter;

        #endregion Fields

        #region Constructors

        public TraceFilterEx(TraceFilterExEnum Filter) : base()
        {
            this.Filter = Filter;
        }

        #endregion Constructors

        #region Methods

        public override bool ShouldTrace(TraceEventCache cache, string source, TraceEventType eventType, int id, string formatOrMessage, object[] args, object data1, object[] data)
        {
            // A null data1 counts as non-DevExpress, so NonXpo passes the event and XpoOnly drops
            // it.
            bool IsXpoEvent = data1 != null && data1.GetType().FullName.StartsWith("DevExpress");
            switch (Filter)
            {
                case TraceFilterExEnum.XpoOnly:
                    return IsXpoEvent;

                case TraceFilterExEnum.NonXpo:
                    return !IsXpoEvent;

                case TraceFilterExEnum.All:
                    return true;

                // Any other enum value passes everything, like All.
                default:
                    return true;
            }
        }

        #endregion Methods
    }

    public enum TraceFilterExEnum
    {
        XpoOnly,
        NonXpo,
        All
    }
}
