// Stand-in for the WinForms part of the Coderr client: only the members that Expand.Logging calls.
using Coderr.Client.ContextProviders;
using Coderr.Client.Contracts;
using Coderr.Client.Reporters;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace Coderr.Client.WinForms
{
    public static class WinFormsExtensions
    {
        /// <summary>
        /// Reports each exception that reaches Application.ThreadException, then asks the user for
        /// what UserInteraction asks for and sends it as feedback on that report.
        /// </summary>
        public static void CatchWinFormsExceptions(this CoderrConfiguration configuration)
        {
            Application.ThreadException += (sender, e) =>
            {
                string reportId = Err.Report(e.Exception);
                var interaction = configuration.UserInteraction;
                if (!interaction.AskUserForDetails && !interaction.AskForEmailAddress)
                {
                    return;
                }
                var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
                TextBox details = Ask(panel, "What were you doing when the error occurred?", interaction.AskUserForDetails);
                TextBox email = Ask(panel, "Your email address", interaction.AskForEmailAddress);
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                panel.Controls.Add(ok);
                using (var dialog = new Form { Text = "An error was reported", AutoSize = true, AcceptButton = ok })
                {
                    dialog.Controls.Add(panel);
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        Err.LeaveFeedback(reportId, new UserSuppliedInformation(details.Text, email.Text));
                    }
                }
            };
        }

        public static void TakeScreenshots(this CoderrConfiguration configuration)
        {
            configuration.ContextProviders.Add(new ScreenshotProvider());
        }

        private static TextBox Ask(Control panel, string question, bool asked)
        {
            var box = new TextBox { Width = 300 };
            if (asked)
            {
                panel.Controls.Add(new Label { Text = question, AutoSize = true });
                panel.Controls.Add(box);
            }
            return box;
        }
    }

    /// <summary>
    /// A "Screenshots" collection with a PNG, as base64, of each open form.
    /// </summary>
    internal class ScreenshotProvider : IContextInfoProvider
    {
        public ContextCollectionDTO Collect(IErrorReporterContext context)
        {
            var collection = new ContextCollectionDTO("Screenshots");
            foreach (Form form in Application.OpenForms)
            {
                using (var bitmap = new Bitmap(form.Width, form.Height))
                using (var stream = new MemoryStream())
                {
                    form.DrawToBitmap(bitmap, new Rectangle(Point.Empty, form.Size));
                    bitmap.Save(stream, ImageFormat.Png);
                    collection.Properties[collection.Properties.Count + " " + form.Text] = Convert.ToBase64String(stream.ToArray());
                }
            }
            return collection;
        }
    }
}
