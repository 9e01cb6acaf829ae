/*
 * Supplies a context collection named "BmsSession" that Coderr attaches to error reports. Its
 * values come from two static registries of named callbacks, each created on first read. When
 * Collect runs, it invokes every callback, so each value reflects the state at the moment of the
 * report. AdditionalData entries become properties of the collection, and QuickFacts entries
 * become quick facts on the report context. All provider instances share these registries.
 */
using Coderr.Client.ContextCollections;
using Coderr.Client.Contracts;
using Coderr.Client.ContextProviders;
using Coderr.Client.Reporters;
using Expand.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace Expand.Logging
{
    public class BmsErrorContextProvider : IContextInfoProvider
    {
        #region Fields

        /// <summary>
        /// Both dictionaries stay null until first read through their properties, which create them
        /// on demand.
        /// </summary>
        private static Dictionary<string, Func<string>> fAdditionalData;
        private static Dictionary<String, Func<string>> fQuickFacts;

        #endregion Fields

        #region Properties

        public static Dictionary<string, Func<string>> AdditionalData
        {
            get
            {
                if (fAdditionalData == null)
                {
                    fAdditionalData = new Dictionary<string, Func<string>>();
                }
                return fAdditionalData;
            }
        }

        public string Name => "BmsSession";

        public static Dictionary<String, Func<String>> QuickFacts
        {
            get
            {
                if (fQuickFacts == null)
                {
                    fQuickFacts = new Dictionary<String, Func<String>>();
                }
                return fQuickFacts;
            }
        }

        #endregion Properties

        #region Methods

        public ContextCollectionDTO Collect(IErrorReporterContext context)
        {
            ContextCollectionDTO Col = new ContextCollectionDTO("BmsSession");
            Dictionary<String, String> dic = new Dictionary<string, string>();
            dic.Add("BMS Version (Expand.Logging)", CommonModule.GetVersionString<BmsErrorContextProvider>());
            // ToList takes a snapshot, so a callback that changes AdditionalData does not break
            // the loop. A key equal to the version key makes Add throw.
            foreach (var item in AdditionalData.ToList())
            {
                dic.Add(item.Key, item.Value());
            }

            Col.Properties = dic;
            context.AddHighlightedCollection("BmsSession");
            foreach (var item in QuickFacts.ToList())
            {
                context.AddQuickFact(item.Key, item.Value());
            }
            return Col;
        }

        #endregion Methods

        private void AddData(String key, Func<string> action, bool IsQuickFact = false)
        {
            // A key that is already present keeps its first callback here, but IsQuickFact still
            // calls QuickFacts.Add, which throws on a repeated key.
            if (!AdditionalData.ContainsKey(key))
            {
                AdditionalData.Add(key, action);
            }
            if (IsQuickFact)
            {
                QuickFacts.Add(key, action);
            }
        }
    }
}
