// Stand-in for the tester sign-in service behind NetService (a server that is not part of this project).
// Plain HTTP on 127.0.0.1 on the port it is given; the testers are kept in memory.
//   POST /tester/query   form realName, phone, scene -> {"user": {...}}, or {"user": null} when unknown
//   POST /tester/regist  form realName, gender, birthday, cardID, phone, scene -> {"user": {...}},
//                        or {"message": "..."} when the card id or the phone is already registered
// Start: mono TesterServer.exe <port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

using Newtonsoft.Json.Linq;

namespace TesterServer
{
    public class TesterServer : IDisposable
    {
        private static readonly string[] _testerFields = { "realName", "gender", "birthday", "cardID", "phone" };
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<Dictionary<string, string>> _testers = new List<Dictionary<string, string>>();

        public static void Main(string[] args)
        {
            var port = int.Parse(args[0]);
            new TesterServer(port).Start();
            Console.WriteLine("Tester service on http://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public TesterServer(int port)
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/tester/");
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(() =>
            {
                while (true)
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
                    Answer(context);
                }
            });
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Answer(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var form = HttpUtility.ParseQueryString(body);
            var action = context.Request.Url.AbsolutePath.TrimEnd('/');
            var answer = new JObject();
            lock (_testers)
            {
                if (action.EndsWith("/query"))
                {
                    var tester = _testers.FirstOrDefault(x => x["realName"] == form["realName"] && x["phone"] == form["phone"]);
                    answer["user"] = tester == null ? null : JObject.FromObject(tester);
                }
                else if (action.EndsWith("/regist"))
                {
                    if (_testers.Any(x => x["cardID"] == form["cardID"] || x["phone"] == form["phone"]))
                    {
                        answer["message"] = "The card id or the phone is already registered.";
                    }
                    else
                    {
                        var tester = _testerFields.ToDictionary(x => x, x => form[x]);
                        tester["id"] = (_testers.Count + 1).ToString();
                        _testers.Add(tester);
                        answer["user"] = JObject.FromObject(tester);
                    }
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
            }
            var bytes = Encoding.UTF8.GetBytes(answer.ToString());
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
