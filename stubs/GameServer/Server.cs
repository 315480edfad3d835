// Stand-in for the game's server: answers the client's batched calls from an in-memory store.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using MiniJSON;

namespace GameServer
{
    public delegate Dictionary<string, object> CallHandler(Call call);

    /// <summary>
    /// One call of a batch, with the signed-in account (null before sign-in).
    /// </summary>
    public class Call
    {
        public string Service;
        public string Method;
        public Dictionary<string, object> Args;
        public Dictionary<string, object> Account;
        public Dictionary<string, object> Batch;
        public Store Store;
    }

    public class Server
    {
        public Store Store;
        public Dictionary<string, CallHandler> Handlers = new Dictionary<string, CallHandler>();

        // Faults a test (or the seed's "faults": badHash, appDown, errorCodes {"service.method": code})
        // can ask for: each count is used up by the next replies, each error code by the next such call.
        public int BadHashReplies;
        public int AppDownReplies;
        public Dictionary<string, int> ErrorCodes = new Dictionary<string, int>();
        public Dictionary<string, object> GameSettings;

        private readonly HttpListener m_Listener = new HttpListener();
        private readonly string m_StaticFolder;

        public Server(int port)
            : this(port, Path.Combine(AppContext.BaseDirectory, "seed"), Path.Combine(AppContext.BaseDirectory, "catalog"))
        {
        }

        public Server(int port, string seedFolder, string catalogFolder)
        {
            Store = new Store(seedFolder, catalogFolder);
            m_StaticFolder = Path.Combine(AppContext.BaseDirectory, "static");
            GameSettings = Store.Settings.GetSubtree("gameSettings");
            Dictionary<string, object> faults = Store.Settings.GetSubtree("faults");
            if (faults != null)
            {
                BadHashReplies = Convert.ToInt32(faults.GetOrDefault("badHash") ?? 0);
                AppDownReplies = Convert.ToInt32(faults.GetOrDefault("appDown") ?? 0);
                foreach (KeyValuePair<string, object> code in faults.GetSubtree("errorCodes") ?? new Dictionary<string, object>())
                {
                    ErrorCodes[code.Key] = Convert.ToInt32(code.Value);
                }
            }
            Services.Register(this);
            m_Listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            m_Listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            m_Listener.Stop();
        }

        private void Listen()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    lock (Store)
                    {
                        Respond(context);
                    }
                    context.Response.Close();
                }
                catch (Exception ex)
                {
                    // A reply cut short by Stop, or a handler's fault: the request fails, the server goes on.
                    Console.Error.WriteLine("GameServer: " + ex.Message);
                    context.Response.Abort();
                }
            }
        }

        private void Respond(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            byte[] reply;
            if (path == "/readonlybatch")
            {
                byte[] body;
                using (MemoryStream input = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(input);
                    body = input.ToArray();
                }
                reply = Encoding.UTF8.GetBytes(HandleBatch(Unzip(body)));
            }
            else if (path == "/chat")
            {
                reply = Encoding.UTF8.GetBytes(ChatServer.Handle(Store, new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd()));
            }
            else if (path.StartsWith("/static/") && File.Exists(Path.Combine(m_StaticFolder, path.Substring(8))))
            {
                reply = File.ReadAllBytes(Path.Combine(m_StaticFolder, path.Substring(8)));
            }
            else
            {
                context.Response.StatusCode = 404;
                return;
            }
            context.Response.OutputStream.Write(reply, 0, reply.Length);
        }

        private static string Unzip(byte[] zipped)
        {
            using (GZipStream gzip = new GZipStream(new MemoryStream(zipped), CompressionMode.Decompress))
            using (StreamReader reader = new StreamReader(gzip, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Answers a batch as the client reads it: {"r":body,"h":"md5"}, where the hash covers the
        /// caller's user id, app and manifest versions, the shared salt and the body.
        /// </summary>
        public string HandleBatch(string requestJson)
        {
            Dictionary<string, object> request = (Dictionary<string, object>)Json.Deserialize(requestJson);
            Dictionary<string, object> reply = new Dictionary<string, object>();
            if (AppDownReplies > 0)
            {
                AppDownReplies--;
                reply["appDown"] = true;
            }
            reply["time"] = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
            Dictionary<string, object> account = Store.FindSignedIn(request.GetOrDefault("userid") as string, request.GetOrDefault("authHash") as string);
            List<object> calls = new List<object>();
            foreach (object callObj in request.GetSubtree("batch")["calls"] as List<object>)
            {
                Dictionary<string, object> entry = (Dictionary<string, object>)callObj;
                Call call = new Call();
                call.Service = entry["service"] as string;
                call.Method = entry["method"] as string;
                call.Args = entry.GetSubtree("args") ?? new Dictionary<string, object>();
                call.Account = account;
                call.Batch = request;
                call.Store = Store;
                Dictionary<string, object> result = new Dictionary<string, object>();
                result["service"] = call.Service;
                result["method"] = call.Method;
                result["seqNum"] = entry["seqNum"];
                result["data"] = Answer(call);
                if (call.Service == "account" && call.Method == "checkCredentials")
                {
                    account = call.Account;
                }
                calls.Add(result);
            }
            reply["calls"] = calls;
            if (GameSettings != null)
            {
                reply["gameSettings"] = GameSettings;
            }
            string body = Json.Serialize(reply);
            string hash = Hash((request.GetOrDefault("userid") as string) + request.GetOrDefault("appVersion") + request.GetOrDefault("manifestVersion") + Store.Settings.GetOrDefault("hashSalt") + body);
            if (BadHashReplies > 0)
            {
                BadHashReplies--;
                hash = new string('0', 32);
            }
            return "{\"r\":" + body + ",\"h\":\"" + hash + "\"}";
        }

        private Dictionary<string, object> Answer(Call call)
        {
            string key = call.Service + "." + call.Method;
            int errorCode;
            if (ErrorCodes.TryGetValue(key, out errorCode))
            {
                ErrorCodes.Remove(key);
                return Error(errorCode, "Call refused");
            }
            CallHandler handler;
            if (!Handlers.TryGetValue(key, out handler))
            {
                return Error(1, "Unknown call " + key);
            }
            if (call.Account == null && key != "account.checkCredentials")
            {
                return Error(2, "Not signed in");
            }
            return handler(call);
        }

        /// <summary>
        /// A business refusal: the client's call completes unsuccessfully with this reason.
        /// </summary>
        public static Dictionary<string, object> Refuse(string reason)
        {
            Dictionary<string, object> reply = new Dictionary<string, object>();
            reply["error"] = reason;
            return reply;
        }

        public static Dictionary<string, object> Error(int errorCode, string message)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data["errorCode"] = errorCode;
            data["errorMessage"] = message;
            return data;
        }

        private static string Hash(string input)
        {
            byte[] hash = MD5.HashData(Encoding.Unicode.GetBytes(input));
            StringBuilder builder = new StringBuilder();
            foreach (byte b in hash)
            {
                builder.Append(b.ToString("x2"));
            }
            return builder.ToString();
        }
    }
}
