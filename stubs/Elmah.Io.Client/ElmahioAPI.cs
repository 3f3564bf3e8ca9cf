// Stand-in for the Elmah.Io.Client package, which is not served here: instead of being sent to the
// log service, each message is written as one JSON line to standard error.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Elmah.Io.Client
{
    public interface IElmahioAPI
    {
        IMessagesClient Messages { get; }
    }

    public interface IMessagesClient
    {
        void Create(string logId, CreateMessage message);
    }

    public class ElmahioAPI : IElmahioAPI, IMessagesClient
    {
        /// <summary>
        /// apiKey is ignored and no request is authenticated. Each call returns a new instance that
        /// writes to standard error.
        /// </summary>
        public static IElmahioAPI Create(string apiKey) => new ElmahioAPI();

        public IMessagesClient Messages => this;

        public void Create(string logId, CreateMessage message)
        {
            Console.Error.WriteLine(JsonConvert.SerializeObject(new { logId, message }));
        }
    }

    public class CreateMessage
    {
        public DateTime? DateTime { get; set; }
        public string Detail { get; set; }
        public string Type { get; set; }
        public string Title { get; set; }
        public List<Item> Data { get; set; }
        public string Severity { get; set; }
        public string Source { get; set; }
        public string User { get; set; }
        public string Application { get; set; }
        public string Version { get; set; }
        public string Url { get; set; }
        public string Method { get; set; }
    }

    public class Item
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public static class ExceptionExtensions
    {
        public static List<Item> ToDataList(this Exception exception)
        {
            return exception.Data.Cast<DictionaryEntry>()
                .Select(x => new Item { Key = x.Key.ToString(), Value = x.Value?.ToString() })
                .ToList();
        }
    }
}
