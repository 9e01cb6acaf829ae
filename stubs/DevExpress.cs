// Stand-ins for DevExpress's XtraMessageBox and XPO's ConnectionProviderSql, which no registry here
// serves: only the members that Expand.Logging calls.
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;

namespace DevExpress.XtraEditors
{
    public static class XtraMessageBox
    {
        public static DialogResult Show(string text)
        {
            return MessageBox.Show(text);
        }
    }
}

namespace DevExpress.Xpo.DB
{
    public enum AutoCreateOption
    {
        SchemaAlreadyExists
    }

    public abstract class ConnectionProviderSql
    {
        /// <summary>
        /// The switch of the SQL trace that every connection provider in the process shares.
        /// </summary>
        protected static TraceSwitch xpoSwitch = new TraceSwitch("XPO", "XPO SQL trace");

        protected ConnectionProviderSql(IDbConnection connection, AutoCreateOption autoCreateOption)
        {
        }
    }
}
