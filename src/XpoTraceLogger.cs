/*
 * Sets the level of ConnectionProviderSql's static xpoSwitch. The constructor always throws, so
 * only the static method can be used.
 */
using DevExpress.Xpo.DB;
using System;

namespace Expand.Logging
{
    public abstract class XpoTraceLogger : ConnectionProviderSql
    {
        #region Constructors

        public XpoTraceLogger() : base(null, AutoCreateOption.SchemaAlreadyExists)
        {
            throw new InvalidOperationException("No need to instance this class");
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Level is a System.Diagnostics.TraceLevel, which ranges from Off to Verbose.
        /// </summary>
        public static void SetXpoTraceLevel(System.Diagnostics.TraceLevel Level)
        {
            ConnectionProviderSql.xpoSwitch.Level = Level;
        }

        #endregion Methods
    }
}
