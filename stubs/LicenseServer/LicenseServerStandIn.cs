// Stand-in for the VelmeBex licensing server, which cannot be had here. It listens on loopback, reads each licence
// call the add-in makes (activate, trial, validate, deactivate) and refuses it in the shape the client reads:
// it knows no licence keys, has no trial to give and never issues a token. It answers the reachability check.
using System;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace VelmeBex.LicenseServer
{
    public static class LicenseServerStandIn
    {
        public static HttpListener Start(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                        return;
                    }

                    Answer(context);
                }
            });
            return listener;
        }

        public static int Main(string[] args)
        {
            if (args.Length != 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: LicenseServer <port>");
                return 2;
            }

            using var listener = Start(port);
            Console.WriteLine($"Licence server stand-in listening on http://127.0.0.1:{port}/ (refuses every licence call)");
            Task.Delay(-1).Wait();
            return 0;
        }

        private static void Answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.TrimEnd('/');
            if (path == "/api/health" && context.Request.HttpMethod == "GET")
            {
                Reply(context, 200, new { status = "ok" });
                return;
            }

            JsonElement body;
            try
            {
                body = JsonDocument.Parse(context.Request.InputStream).RootElement;
            }
            catch (JsonException)
            {
                Reply(context, 400, Refusal("Invalid", "The request body is not JSON."));
                return;
            }

            var licenseKey = Field(body, "licenseKey");
            var fingerprint = Field(body, "machineFingerprint");
            if (context.Request.HttpMethod != "POST" || !path.StartsWith("/api/licenses/", StringComparison.Ordinal))
            {
                Reply(context, 404, Refusal("NotFound", $"No licence call {context.Request.HttpMethod} {path}."));
            }
            else if (string.IsNullOrWhiteSpace(fingerprint))
            {
                Reply(context, 400, Refusal("Invalid", "machineFingerprint is required."));
            }
            else if (path == "/api/licenses/trial")
            {
                Reply(context, 403, Refusal("TrialAlreadyUsed", "No trial is available for this device."));
            }
            else if (path == "/api/licenses/activate")
            {
                Reply(context, 403, Refusal("InvalidKey", $"License key '{licenseKey}' is not valid."));
            }
            else if (path is "/api/licenses/validate" or "/api/licenses/deactivate")
            {
                Reply(context, 404, Refusal("NotFound", $"License key '{licenseKey}' is not known to this server."));
            }
            else
            {
                Reply(context, 404, Refusal("NotFound", $"No licence call {path}."));
            }
        }

        private static object Refusal(string result, string message)
        {
            return new { result, message, token = (string)null };
        }

        private static string Field(JsonElement body, string name)
        {
            return body.ValueKind == JsonValueKind.Object && body.TryGetProperty(name, out JsonElement value)
                && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
        }

        private static void Reply(HttpListenerContext context, int status, object body)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }
    }
}
