// Stand-in for the StorageCenter queue web service: an HTTP server that answers
// /rest/queue.aspx for the ops the recovery service sends (get, create, delete, getqitems,
// getqitem, updateqitem) in the form {"Error": ..., "Value": ...}. The queues and their items
// live in a JSON file, read and written on each request:
//   { "Queues": [ { "Id": ..., "Name": ..., "Operation": ...,
//                   "Items": [ { "Id", "Operation", "CreateTimestamp", "LockTimestamp",
//                                "LockServerId", "UserId", "ErrorCode", "RetryTimestamp",
//                                "Version", "DataBlob" } ] } ] }
// Usage: StorageCenter.exe PREFIX FILE   (for example http://localhost:8080/ queue.json)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StorageCenter
{
    public class StorageCenterServer : IDisposable
    {
        // updateqitem parameter -> stored item field
        private static readonly Dictionary<string, string> UpdateFields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Operation", "Operation" }, { "CreateTimeStamp", "CreateTimestamp" }, { "LockTimeStamp", "LockTimestamp" },
            { "LockServerID", "LockServerId" }, { "ErrorCode", "ErrorCode" }, { "RetryTimeStamp", "RetryTimestamp" },
            { "ItemBlob", "DataBlob" }, { "Version", "Version" }
        };

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _file;
        private Thread _thread;

        public StorageCenterServer(string prefix, string file)
        {
            _listener.Prefixes.Add(prefix);
            _file = file;
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: StorageCenter.exe PREFIX FILE   (for example http://localhost:8080/ queue.json)");
                Environment.Exit(2);
            }
            using (var server = new StorageCenterServer(args[0], args[1]))
            {
                server.Start();
                Console.WriteLine("StorageCenter stand-in listening on {0}, queue file {1}", args[0], args[1]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        // One request at a time, so each one reads and writes the file alone.
        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    Reply(context, 500, ex.Message);
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var url = context.Request.Url;
            Console.WriteLine("{0} {1}", context.Request.HttpMethod, context.Request.RawUrl);
            if (!url.AbsolutePath.Equals("/rest/queue.aspx", StringComparison.OrdinalIgnoreCase))
            {
                Reply(context, 404, "not found");
                return;
            }
            var query = ParseQuery(url.Query);
            var root = Read();
            var queues = (JArray)root["Queues"];
            var queue = queues.OfType<JObject>().FirstOrDefault(q => (string)q["Id"] == Get(query, "qid"));
            var items = queue == null ? null : (JArray)queue["Items"];
            var item = items == null ? null : items.OfType<JObject>().FirstOrDefault(i => (string)i["Id"] == Get(query, "itemID"));
            JToken value = null;
            bool error = false;
            switch (Get(query, "op"))
            {
                case "get":
                    error = queue == null;
                    value = error ? null : new JObject { { "Id", queue["Id"] }, { "Name", queue["Name"] }, { "Operation", queue["Operation"] } };
                    break;
                case "create":
                    error = queue != null || Get(query, "qid") == null;
                    if (!error)
                    {
                        queues.Add(new JObject { { "Id", Get(query, "qid") }, { "Name", Get(query, "name") }, { "Operation", Get(query, "operation") }, { "Items", new JArray() } });
                    }
                    break;
                case "delete":
                    error = queue == null;
                    if (!error) { queue.Remove(); }
                    break;
                case "getqitems":
                    error = queue == null;
                    value = items;
                    break;
                case "getqitem":
                    error = item == null;
                    value = item;
                    break;
                case "updateqitem":
                    error = item == null;
                    if (!error)
                    {
                        foreach (var field in UpdateFields.Where(f => query.ContainsKey(f.Key)))
                        {
                            var text = query[field.Key];
                            int number;
                            item[field.Value] = (field.Value == "ErrorCode" || field.Value == "Version") && int.TryParse(text, out number)
                                ? (JToken)number : text;
                        }
                    }
                    break;
                default:
                    error = true;
                    break;
            }
            if (!error) { Write(root); }
            Reply(context, 200, new JObject { { "Error", error }, { "Value", error ? null : value } }.ToString(Formatting.None));
        }

        // The query is split by hand: '&' between parameters, the first '=' after each name, so
        // a value that holds '=', as the item blob ("key=value|key=value") does, stays whole.
        private static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var part in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var at = part.IndexOf('=');
                var name = Uri.UnescapeDataString(at < 0 ? part : part.Substring(0, at));
                result[name] = at < 0 ? string.Empty : Uri.UnescapeDataString(part.Substring(at + 1));
            }
            return result;
        }

        private static string Get(Dictionary<string, string> query, string name)
        {
            string value;
            return query.TryGetValue(name, out value) ? value : null;
        }

        private JObject Read()
        {
            var root = File.Exists(_file) ? JObject.Parse(File.ReadAllText(_file)) : new JObject();
            if (!(root["Queues"] is JArray)) { root["Queues"] = new JArray(); }
            foreach (var queue in root["Queues"].OfType<JObject>().Where(q => !(q["Items"] is JArray)))
            {
                queue["Items"] = new JArray();
            }
            return root;
        }

        private void Write(JObject root)
        {
            File.WriteAllText(_file, root.ToString(Formatting.Indented));
        }

        private static void Reply(HttpListenerContext context, int status, string body)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
