/*
 * Base response shape for the API. It carries a status code, a message, field-keyed error lists, a
 * data payload with its recorded type name, and the total count and continuation token for paged
 * results.
 */
using Microsoft.Extensions.Localization;
using System.Collections.ObjectModel;

namespace DordaNix.Library.Api.Responses
{
    public class BaseApiResponse
    {
        public string ObjectType { get; set; }
        public Dictionary<string, List<string>> Errors { get; set; } = new Dictionary<string, List<string>>();
        /// <summary>
        ///  http status code to indicate what type of result is being returned
        /// </summary>
        public int StatusCode { get; set; }

        /// <summary>
        ///  Holds any infomational message that has to be passed back to UI to indicate to developer/tester
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Builds one block of text in which each field with at least one message becomes
        /// "field:msg1,msg2". Message is used only when Errors is null or empty, so with errors
        /// present but every list empty the result is an empty string.
        /// </summary>
        public string GetErrorMessages()
        {
            Collection<string> messages = new Collection<string>();
            if (Errors != null && Errors.Count > 0)
            {
                foreach (var errorField in Errors.Keys)
                {
                    var errorMessagesForField = Errors[errorField];
                    if (errorMessagesForField != null && errorMessagesForField.Count > 0)
                    {
                        if (messages.Count > 0)
                        {
                            // Adds a NewLine entry between field groups, and the final Join also
                            // inserts NewLine, so "Name:Required" and "Price:Too low" end up with
                            // three line breaks between them.
                            messages.Add(Environment.NewLine);
                        }
                        // add header for group of error messages for each field
                        messages.Add(errorField + ":" + string.Join(",", errorMessagesForField));
                    }
                }
            }
            else if (!string.IsNullOrWhiteSpace(Message))
            {
                messages.Add(Message);
            }
            return string.Join(Environment.NewLine, messages);
        }

        private object _data;
        public object Data
        {
            get => _data;
            set
            {
                _data = value;
                if (value == null)
                {
                    ObjectType = "null";
                    return;
                }
                try
                {
                    // For a generic payload the name of its single type argument is recorded, so a
                    // List<Customer> gives "Customer". Single throws when there are several
                    // arguments, as with a Dictionary, and the catch then falls back to the outer
                    // type name.
                    if (value.GetType().IsGenericType)
                    {
                        ObjectType = value.GetType().GenericTypeArguments.Single().Name;
                    }
                    else
                    {
                        ObjectType = value.GetType().Name;
                    }
                }
                catch
                {
                    ObjectType = value.GetType().Name;
                }
            }
        }

        public long TotalDocumentCount { get; set; }
        public string ContinuationToken { get; set; }

        public bool HasErrors => Errors != null && Errors.Count > 0;
    }
}
