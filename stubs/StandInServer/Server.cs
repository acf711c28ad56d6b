// Stand-in for the servers the launcher talks to, for runs and tests on this machine: the game's
// download and library servers, the Velrora server, the account service and the error report
// address. It serves the files of one folder and answers the account calls from that folder's
// accounts.json; it is not any of those services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    /// <summary>
    /// GET and HEAD serve the file at the request's path below the folder, with its MD5 as ETag.
    /// A POST to a path ending in "authenticate" or "refresh" is an account call; any other POST
    /// is an error report, stored in the folder's reports subfolder. Requests are answered one
    /// at a time.
    /// </summary>
    public class Server
    {
        private readonly string root;
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, JObject> tokens = new Dictionary<string, JObject>();

        public Server(string root, string prefix)
        {
            this.root = root;
            listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: StandInServer.exe FOLDER [PREFIX]   (PREFIX defaults to http://127.0.0.1:48123/)");
                return;
            }
            string prefix = args.Length > 1 ? args[1] : "http://127.0.0.1:48123/";
            new Server(args[0], prefix).Start();
            Console.WriteLine("Serving " + args[0] + " at " + prefix + ". Press Enter to stop.");
            Console.ReadLine();
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (HttpListenerException)
                    {
                        return;
                    }
                    Handle(context);
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            string path = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');
            try
            {
                if (request.HttpMethod == "POST")
                {
                    string body;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    if (path.EndsWith("authenticate"))
                        Authenticate(response, JObject.Parse(body));
                    else if (path.EndsWith("refresh"))
                        Refresh(response, JObject.Parse(body));
                    else
                        StoreReport(response, body);
                }
                else
                {
                    ServeFile(response, Path.Combine(root, path), request.HttpMethod == "GET");
                }
            }
            finally
            {
                response.Close();
            }
        }

        private void ServeFile(HttpListenerResponse response, string file, bool withBody)
        {
            if (!File.Exists(file))
            {
                response.StatusCode = 404;
                return;
            }
            byte[] bytes = File.ReadAllBytes(file);
            using (var md5 = MD5.Create())
                response.Headers[HttpResponseHeader.ETag] = "\"" + BitConverter.ToString(md5.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant() + "\"";
            response.ContentLength64 = bytes.Length;
            if (withBody)
                response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// accounts.json lists the accounts: username, password, and the game profile's id and
        /// name.
        /// </summary>
        private void Authenticate(HttpListenerResponse response, JObject body)
        {
            var accounts = JArray.Parse(File.ReadAllText(Path.Combine(root, "accounts.json")));
            var account = accounts.OfType<JObject>().FirstOrDefault(a =>
                (string)a["username"] == (string)body["username"] && (string)a["password"] == (string)body["password"]);
            if (account == null)
            {
                Refuse(response, "Invalid credentials. Invalid username or password.");
                return;
            }
            var profile = new JObject { { "id", account["id"] }, { "name", account["name"] } };
            var reply = IssueToken(profile, (string)body["clientToken"]);
            reply["availableProfiles"] = new JArray(profile);
            Send(response, 200, reply.ToString());
        }

        /// <summary>
        /// A token this server issued is swapped for a new one; any other is refused.
        /// </summary>
        private void Refresh(HttpListenerResponse response, JObject body)
        {
            JObject profile;
            string accessToken = (string)body["accessToken"] ?? "";
            if (!tokens.TryGetValue(accessToken, out profile))
            {
                Refuse(response, "Invalid token.");
                return;
            }
            tokens.Remove(accessToken);
            Send(response, 200, IssueToken(profile, (string)body["clientToken"]).ToString());
        }

        private JObject IssueToken(JObject profile, string clientToken)
        {
            string accessToken = Guid.NewGuid().ToString("N");
            tokens[accessToken] = profile;
            return new JObject
            {
                { "accessToken", accessToken },
                { "clientToken", clientToken },
                { "selectedProfile", profile }
            };
        }

        private void Refuse(HttpListenerResponse response, string message)
        {
            Send(response, 403, JsonConvert.SerializeObject(new { error = "ForbiddenOperationException", errorMessage = message }));
        }

        private void StoreReport(HttpListenerResponse response, string body)
        {
            string folder = Directory.CreateDirectory(Path.Combine(root, "reports")).FullName;
            string file = Path.Combine(folder, DateTime.UtcNow.Ticks + ".txt");
            File.WriteAllText(file, body);
            Send(response, 200, "Report stored as " + Path.GetFileName(file));
        }

        private static void Send(HttpListenerResponse response, int status, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
