// Stand-in for the backend API: an HttpListener on 127.0.0.1 answering the project's routes from JSON files copied to a work folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public class ApiServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();
        private readonly string _dataFolder;

        public int Port { get; }
        public string Url => "http://127.0.0.1:" + Port;
        public string WorkFolder { get; private set; }

        public ApiServer(int port = 0, string dataFolder = null)
        {
            Port = port > 0 ? port : GetFreePort();
            _dataFolder = dataFolder ?? Path.Combine(AppContext.BaseDirectory, "data");
            _listener.Prefixes.Add(Url + "/");
        }

        public static int GetFreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        /// <summary>Builds an unsigned JWT of the shape the backend hands out (claims sub and exp).</summary>
        public static string CreateToken(string userId, DateTimeOffset expiration)
        {
            string Encode(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            return Encode("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." +
                   Encode("{\"sub\":\"" + userId + "\",\"exp\":" + expiration.ToUnixTimeSeconds() + "}") + ".";
        }

        public void Start()
        {
            WorkFolder = Path.Combine(Path.GetTempPath(), "apiserver-" + Port + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            CopyFolder(_dataFolder, WorkFolder);
            _listener.Start();
            Task.Run(Listen);
        }

        public void Stop()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
            _listener.Close();
        }

        public void Dispose() => Stop();

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                byte[] body;
                using (var memory = new MemoryStream())
                {
                    request.InputStream.CopyTo(memory);
                    body = memory.ToArray();
                }
                Answer answer;
                lock (_lock)
                {
                    answer = Route(request.HttpMethod, request.Url.AbsolutePath.Trim('/'), request, body);
                }
                response.StatusCode = answer.Status;
                response.ContentType = answer.ContentType;
                if (answer.FileName != null)
                {
                    response.AddHeader("Content-Disposition", "attachment; filename=\"" + answer.FileName + "\"");
                }
                var bytes = answer.Bytes ?? Array.Empty<byte>();
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e)
            {
                try
                {
                    response.StatusCode = 500;
                    var bytes = Encoding.UTF8.GetBytes("{\"error\":" + JsonConvert.ToString(e.Message) + "}");
                    response.OutputStream.Write(bytes, 0, bytes.Length);
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }

        private class Answer
        {
            public int Status = 200;
            public string ContentType = "application/json";
            public byte[] Bytes;
            public string FileName;

            public static Answer Json(object value, int status = 200) => new Answer { Status = status, Bytes = Encoding.UTF8.GetBytes(value is string s ? s : JsonConvert.SerializeObject(value)) };
            public static Answer Error(int status, string message) => Json(new { error = message }, status);
        }

        private Answer Route(string method, string path, HttpListenerRequest request, byte[] body)
        {
            var segments = path.Split('/');
            if (method == "POST" && path == "auth/login")
            {
                return LogIn(body);
            }
            if (!path.StartsWith("files/") && !IsAuthorized(request.Headers["Authorization"]))
            {
                return Answer.Error(401, "Missing or expired bearer token");
            }

            if (method == "GET" && path == "auth/token/refresh")
            {
                return Answer.Json(new { token = CreateToken(GetSubject(request.Headers["Authorization"]), DateTimeOffset.UtcNow.AddDays(1)) });
            }
            if (method == "POST" && (path == "privates/logs/display3d/actionlogs" || path == "privates/logs/display3d/techlogs"))
            {
                return StoreLogs(path, body);
            }
            if (method == "POST" && path == "privates/composite3D/fromGuideline")
            {
                return CreateComposite(request, body);
            }
            if (method == "POST" && segments.Length == 4 && segments[0] == "privates" && segments[1] == "guidelines" && segments[3] == "export3dViews")
            {
                return CreateExportJob(segments[2], body);
            }
            if (method == "GET" && segments.Length == 4 && segments[0] == "privates" && segments[1] == "guidelines" && segments[3] == "export")
            {
                return ExportExcel(segments[2]);
            }

            switch (method)
            {
                case "GET":
                    return Read(path, request);
                case "POST":
                case "PUT":
                case "PATCH":
                    return Write(path, request, body);
                case "DELETE":
                    return Delete(path);
                default:
                    return Answer.Error(405, "Method not allowed");
            }
        }

        /// <summary>Logs in a user of the seed user data (auth/users.json) by email and password.</summary>
        private Answer LogIn(byte[] body)
        {
            JObject login;
            try
            {
                login = JObject.Parse(Encoding.UTF8.GetString(body));
            }
            catch (Exception e)
            {
                return Answer.Error(400, "Invalid log-in: " + e.Message);
            }
            var user = JArray.Parse(File.ReadAllText(Local("auth/users") + ".json"))
                .FirstOrDefault(u => u["email"]?.ToString() == login["email"]?.ToString() && u["password"]?.ToString() == login["password"]?.ToString());
            return user == null
                ? Answer.Error(401, "Wrong email or password")
                : Answer.Json(new { token = CreateToken(user["id"].ToString(), DateTimeOffset.UtcNow.AddDays(1)) });
        }

        private static bool IsAuthorized(string authorization)
        {
            if (string.IsNullOrEmpty(authorization) || !authorization.StartsWith("Bearer ") || authorization.Length <= 7)
            {
                return false;
            }
            var exp = ReadClaims(authorization.Substring(7))?["exp"];
            return exp != null && exp.Value<long>() > DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private static string GetSubject(string authorization) => ReadClaims(authorization.Substring(7))?["sub"]?.ToString();

        private static JObject ReadClaims(string token)
        {
            var parts = token.Split('.');
            if (parts.Length < 2)
            {
                return null;
            }
            try
            {
                var payload = parts[1].Replace('-', '+').Replace('_', '/');
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            }
            catch (Exception)
            {
                return null;
            }
        }

        private string Local(string path) => Path.Combine(WorkFolder, path.Replace('/', Path.DirectorySeparatorChar));

        private byte[] Expand(byte[] bytes) => Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(bytes).Replace("{{api}}", Url));

        private static string ContentTypeOf(string file, byte[] bytes)
        {
            switch (Path.GetExtension(file))
            {
                case ".json": return "application/json";
                case ".png": return "image/png";
                case ".jpg": return "image/jpeg";
                case ".xml": return "application/xml";
                case ".xlsx": return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            }
            if (bytes.Length > 0 && bytes[0] == '<')
            {
                return "application/xml";
            }
            return bytes.Length > 0 && (bytes[0] == '{' || bytes[0] == '[') ? "application/json" : "application/octet-stream";
        }

        private static bool IsText(string contentType) => contentType.StartsWith("application/json") || contentType.StartsWith("application/xml");

        private Answer Read(string path, HttpListenerRequest request)
        {
            var file = File.Exists(Local(path) + ".json") ? Local(path) + ".json" : Local(path);
            if (File.Exists(file))
            {
                var bytes = File.ReadAllBytes(file);
                var type = ContentTypeOf(file, bytes);
                return new Answer { ContentType = type, Bytes = IsText(type) ? Expand(bytes) : bytes };
            }
            if (Directory.Exists(file))
            {
                var elements = Directory.GetFiles(file, "*.json").OrderBy(f => f)
                    .Select(f => JToken.Parse(Encoding.UTF8.GetString(Expand(File.ReadAllBytes(f)))))
                    .Where(e => Matches(e, request)).ToList();
                if (request.QueryString["sort"] == "name")
                {
                    elements = elements.OrderBy(e => e["name"]?.ToString()).ToList();
                }
                if (int.TryParse(request.QueryString["page"], out var page) && int.TryParse(request.QueryString["per_page"], out var perPage))
                {
                    elements = elements.Skip((page - 1) * perPage).Take(perPage).ToList();
                }
                return Answer.Json(new JArray(elements).ToString(Formatting.None));
            }
            return Answer.Error(404, "Not found: /" + path);
        }

        /// <summary>Keeps an element of a listing when it meets every known filter of the query (id, type, code, folderId, model3dIds, q);
        /// a guideline's type is its format (GUIDELINE_2D, GUIDELINE_3D), which stands for the type filter when given.</summary>
        private static bool Matches(JToken element, HttpListenerRequest request)
        {
            foreach (string key in request.QueryString.AllKeys.Where(k => k != null))
            {
                var name = key.EndsWith("[]") ? key.Substring(0, key.Length - 2) : key;
                var values = request.QueryString.GetValues(key).SelectMany(v => v.Split(',')).ToList();
                switch (name)
                {
                    case "q":
                        if (values.Any(v => element["name"]?.ToString().IndexOf(v, StringComparison.OrdinalIgnoreCase) < 0))
                            return false;
                        break;
                    case "folderId":
                        if (!values.Contains(element["folder"]?["id"]?.ToString()))
                            return false;
                        break;
                    case "model3dIds":
                        if (!values.Contains(element["model3d"]?["id"]?.ToString()))
                            return false;
                        break;
                    case "type" when request.QueryString["format[]"] != null:
                        break;
                    case "id":
                    case "type":
                    case "code":
                        if (!values.Contains(element[name]?.ToString()))
                            return false;
                        break;
                    case "format":
                        if (!values.Contains(element["type"]?.ToString()))
                            return false;
                        break;
                }
            }
            return true;
        }

        private Answer Write(string path, HttpListenerRequest request, byte[] body)
        {
            var target = Local(path);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            var contentType = request.ContentType ?? string.Empty;
            if (contentType.StartsWith("multipart/form-data"))
            {
                var parts = ReadMultipart(contentType, body);
                foreach (var part in parts)
                {
                    File.WriteAllBytes(part.FileName != null ? target : target + "." + part.Name, part.Content);
                }
                return Answer.Json(new { id = Path.GetFileName(path), fileURL = Url + "/" + path });
            }
            if (IsJson(body))
            {
                File.WriteAllBytes(target + ".json", body);
                return new Answer { Bytes = body };
            }
            File.WriteAllBytes(target, body);
            return Answer.Json(new { id = Path.GetFileName(path) });
        }

        private static bool IsJson(byte[] body)
        {
            try
            {
                JToken.Parse(Encoding.UTF8.GetString(body));
                return body.Length > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Deletes what is stored at the path; as DELETE is idempotent, nothing stored is no error.</summary>
        private Answer Delete(string path)
        {
            foreach (var file in new[] { Local(path) + ".json", Local(path) })
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
            if (Directory.Exists(Local(path)))
            {
                Directory.Delete(Local(path), true);
            }
            return new Answer { Status = 204 };
        }

        private Answer StoreLogs(string path, byte[] body)
        {
            JObject post;
            try
            {
                post = JObject.Parse(Encoding.UTF8.GetString(body));
            }
            catch (Exception e)
            {
                return Answer.Error(400, "Invalid logs: " + e.Message);
            }
            var elementId = post["elementId"]?.ToString();
            var logs = post["actions"] as JArray ?? post["logs"] as JArray;
            if (string.IsNullOrEmpty(elementId) || logs == null)
            {
                return Answer.Error(400, "Logs need an elementId and a list of logs");
            }
            var file = Local(path.EndsWith("actionlogs") ? path + "/guideline/" + elementId : path + "/" + elementId) + ".json";
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var stored = File.Exists(file) ? JArray.Parse(File.ReadAllText(file)) : new JArray();
            foreach (var log in logs)
            {
                stored.Add(log);
            }
            // Written aside then moved, so that a reader never sees a half-written file.
            File.WriteAllText(file + ".tmp", stored.ToString(Formatting.None));
            File.Move(file + ".tmp", file, true);
            return Answer.Json(new { count = logs.Count }, 201);
        }

        private Answer CreateComposite(HttpListenerRequest request, byte[] body)
        {
            var parts = ReadMultipart(request.ContentType ?? string.Empty, body);
            var itemFile = parts.FirstOrDefault(p => p.Name == "itemFile");
            var guidelineId = parts.FirstOrDefault(p => p.Name == "guidelineId");
            if (itemFile == null || guidelineId == null)
            {
                return Answer.Error(400, "itemFile and guidelineId are required");
            }
            var id = "composite-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var source = Local("items/" + id + "/files/source");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            File.WriteAllBytes(source, itemFile.Content);
            var item = new JObject
            {
                ["id"] = id,
                ["name"] = "Composite from " + Encoding.UTF8.GetString(guidelineId.Content),
                ["type"] = "compositeObject3D",
                ["state"] = new JObject { ["enabled"] = "true", ["archived"] = "false" },
                ["display"] = new JObject { ["model3dType"] = "none" },
                ["files"] = new JArray(new JObject { ["id"] = id + "-source", ["type"] = "display-source", ["fileURL"] = "{{api}}/items/" + id + "/files/source" })
            };
            File.WriteAllText(Local("privates/catalog/items/" + id) + ".json", item.ToString(Formatting.None));
            return new Answer { Status = 201, Bytes = Expand(Encoding.UTF8.GetBytes(item.ToString(Formatting.None))) };
        }

        private Answer CreateExportJob(string guidelineId, byte[] body)
        {
            var jobId = "job-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var succeeded = File.Exists(Local("privates/guidelines/" + guidelineId) + ".json") && IsJson(body);
            var job = new JObject { ["jobId"] = jobId, ["status"] = succeeded ? "SUCCESSFUL" : "FAILED" };
            if (succeeded)
            {
                var file = "files/exports/" + jobId + ".png";
                File.Copy(Local("files/textures/texture-1.png"), Local(file));
                job["fileURL"] = Url + "/" + file;
            }
            var jobFile = Local("privates/guidelines/" + guidelineId + "/export3dViews/" + jobId) + ".json";
            Directory.CreateDirectory(Path.GetDirectoryName(jobFile));
            File.WriteAllText(jobFile, job.ToString(Formatting.None));
            return Answer.Json(new { jobId }, 201);
        }

        private Answer ExportExcel(string guidelineId)
        {
            var guideline = Local("privates/guidelines/" + guidelineId) + ".json";
            if (!File.Exists(guideline))
            {
                return Answer.Error(404, "Unknown guideline " + guidelineId);
            }
            var name = JObject.Parse(File.ReadAllText(guideline))["name"]?.ToString() ?? guidelineId;
            return new Answer
            {
                ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                Bytes = File.ReadAllBytes(Local("files/exports/guideline.xlsx")),
                FileName = name + ".xlsx"
            };
        }

        private class Part
        {
            public string Name;
            public string FileName;
            public byte[] Content;
        }

        private static List<Part> ReadMultipart(string contentType, byte[] body)
        {
            var parts = new List<Part>();
            var boundaryIndex = contentType.IndexOf("boundary=", StringComparison.Ordinal);
            if (boundaryIndex < 0)
            {
                return parts;
            }
            var boundary = Encoding.ASCII.GetBytes("--" + contentType.Substring(boundaryIndex + 9).Trim('"'));
            var position = IndexOf(body, boundary, 0);
            while (position >= 0)
            {
                var start = position + boundary.Length + 2;
                var next = IndexOf(body, boundary, start);
                if (next < 0 || start >= body.Length)
                {
                    break;
                }
                var headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                var headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
                var contentStart = headerEnd + 4;
                var content = new byte[next - 2 - contentStart];
                Array.Copy(body, contentStart, content, 0, content.Length);
                parts.Add(new Part { Name = HeaderValue(headers, "name"), FileName = HeaderValue(headers, "filename"), Content = content });
                position = next;
            }
            return parts;
        }

        private static string HeaderValue(string headers, string key)
        {
            var marker = " " + key + "=\"";
            var index = headers.IndexOf(marker, StringComparison.Ordinal);
            if (index < 0)
            {
                marker = ";" + key + "=\"";
                index = headers.IndexOf(marker, StringComparison.Ordinal);
            }
            if (index < 0)
            {
                return null;
            }
            var start = index + marker.Length;
            return headers.Substring(start, headers.IndexOf('"', start) - start);
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (var i = from; i <= data.Length - pattern.Length; i++)
            {
                var j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
