using System;
using System.Collections.Generic;

namespace Expand.Extensions
{
    public static class ExceptionExtensions
    {
        #region Methods

        /// <summary>
        /// The message of the exception and of each inner exception, one a line.
        /// </summary>
        public static string ToFullMessage(this Exception ex)
        {
            List<String> Messages = new List<String>();
            for (Exception Inner = ex; Inner != null; Inner = Inner.InnerException)
            {
                Messages.Add(Inner.Message);
            }
            return String.Join(Environment.NewLine, Messages);
        }

        #endregion Methods
    }
}
