// Stand-in for the Coderr client, which no registry here serves: only the members that Expand.Logging
// calls. Err.Report builds a report and POSTs it as JSON to the Uri given to Credentials, with the
// app key in the path; it is synchronous, with no queue and no retry.
using Coderr.Client.ContextProviders;
using Coderr.Client.Contracts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Coderr.Client
{
    public static class Err
    {
        public static CoderrConfiguration Configuration { get; } = new CoderrConfiguration();

        public static string Report(Exception exception)
        {
            return Report(exception, new ContextCollectionDTO[0]);
        }

        /// <summary>
        /// Sends the report and returns its id.
        /// </summary>
        public static string Report(Exception exception, ContextCollectionDTO[] contextCollections)
        {
            var report = new ErrorReportDTO
            {
                EnvironmentName = Configuration.EnvironmentName,
                AssemblyVersion = Configuration.AssemblyVersion,
                Exception = exception
            };
            foreach (var provider in Configuration.ContextProviders)
            {
                report.ContextCollections.Add(provider.Collect(report));
            }
            report.ContextCollections.AddRange(contextCollections);
            Configuration.ReportPreProcessor?.Invoke(report);
            Post("report", report);
            return report.ReportId;
        }

        public static void LeaveFeedback(string errorId, UserSuppliedInformation information)
        {
            Post("feedback", new { ReportId = errorId, information.Description, information.EmailAddress });
        }

        private static void Post(string kind, object body)
        {
            using (var client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                client.UploadString(new Uri(Configuration.Uri, kind + "/" + Configuration.AppKey), JsonConvert.SerializeObject(body));
            }
        }
    }

    public class CoderrConfiguration
    {
        public string EnvironmentName { get; set; }
        public string AssemblyVersion { get; private set; }
        public Uri Uri { get; private set; }
        public string AppKey { get; private set; }
        public List<IContextInfoProvider> ContextProviders { get; } = new List<IContextInfoProvider>();
        public Action<ErrorReportDTO> ReportPreProcessor { get; set; }
        public UserInteractionConfiguration UserInteraction { get; } = new UserInteractionConfiguration();

        public void AssignAssemblyVersion(string version)
        {
            AssemblyVersion = version;
        }

        /// <summary>
        /// The stand-in does not sign its requests, so the shared secret is not kept.
        /// </summary>
        public void Credentials(Uri uri, string appKey, string sharedSecret)
        {
            Uri = uri;
            AppKey = appKey;
        }
    }

    public class UserInteractionConfiguration
    {
        public bool AskForEmailAddress { get; set; }
        public bool AskUserForDetails { get; set; }
    }
}

namespace Coderr.Client.Contracts
{
    public class ContextCollectionDTO
    {
        public ContextCollectionDTO(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// A report as it is sent; the context providers add to it while it is built.
    /// </summary>
    public class ErrorReportDTO : Reporters.IErrorReporterContext
    {
        public string ReportId { get; } = Guid.NewGuid().ToString("N");
        public string EnvironmentName { get; set; }
        public string AssemblyVersion { get; set; }
        public Exception Exception { get; set; }
        public List<ContextCollectionDTO> ContextCollections { get; } = new List<ContextCollectionDTO>();
        public List<string> HighlightedCollections { get; } = new List<string>();
        public Dictionary<string, string> QuickFacts { get; } = new Dictionary<string, string>();
        public Dictionary<string, string> HighlightedProperties { get; } = new Dictionary<string, string>();

        public void AddHighlightedCollection(string name)
        {
            HighlightedCollections.Add(name);
        }

        public void AddQuickFact(string name, string value)
        {
            QuickFacts[name] = value;
        }
    }

    public class UserSuppliedInformation
    {
        public UserSuppliedInformation(string description, string emailAddress)
        {
            Description = description;
            EmailAddress = emailAddress;
        }

        public string Description { get; }
        public string EmailAddress { get; }
    }
}

namespace Coderr.Client.ContextCollections
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// A collection of that name holding the object's public properties as strings.
        /// </summary>
        public static ContextCollectionDTO ToContextCollection(this object instance, string name)
        {
            var collection = new ContextCollectionDTO(name);
            // Only top-level public properties are read, each through Convert.ToString; the Coderr
            // client also walks into nested objects.
            foreach (var property in instance.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0))
            {
                collection.Properties[property.Name] = Convert.ToString(property.GetValue(instance));
            }
            return collection;
        }
    }
}

namespace Coderr.Client.ContextProviders
{
    public interface IContextInfoProvider
    {
        ContextCollectionDTO Collect(Reporters.IErrorReporterContext context);
    }
}

namespace Coderr.Client.Reporters
{
    public interface IErrorReporterContext
    {
        void AddHighlightedCollection(string name);

        void AddQuickFact(string name, string value);
    }
}
