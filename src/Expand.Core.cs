using System;
using System.Diagnostics;

namespace Expand.Core
{
    public static class CommonModule
    {
        #region Methods

        /// <summary>
        /// The version of the assembly that holds T.
        /// </summary>
        public static string GetVersionString<T>()
        {
            return typeof(T).Assembly.GetName().Version.ToString();
        }

        #endregion Methods
    }

    public static class ExpandModule
    {
        #region Methods

        /// <summary>
        /// Writes an error entry through Trace, so the program's trace listeners receive it.
        /// </summary>
        public static void xError(String message, String file, String member, int line)
        {
            Trace.TraceError("{0}({1}) {2}: {3}", file, line, member, message);
        }

        #endregion Methods
    }
}
