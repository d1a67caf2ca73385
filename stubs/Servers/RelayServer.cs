// Stand-in for the Wi-Fi relay that NetworkSwitch polls: POST /zeroconf/info and /zeroconf/switch, on 127.0.0.1.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandIns
{
    public class RelayServer
    {
        public string Url { get; private set; }
        public string State { get; set; } = "off";
        public int Requests;
        WebApplication app;
        int seq;

        public static RelayServer Start(int port = 0)
        {
            var relay = new RelayServer();
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            builder.Logging.ClearProviders();
            relay.app = builder.Build();
            relay.app.MapPost("/zeroconf/info", async (HttpRequest req) =>
            {
                if (await ReadData(req) == null)
                    return Results.BadRequest();
                return Results.Text(relay.Info(0), "application/json");
            });
            relay.app.MapPost("/zeroconf/switch", async (HttpRequest req) =>
            {
                string wanted = (string)(await ReadData(req))?["switch"];
                if (wanted != "on" && wanted != "off")
                    return Results.Text(relay.Info(400), "application/json");
                relay.State = wanted;
                return Results.Text(relay.Info(0), "application/json");
            });
            relay.app.StartAsync().Wait();
            relay.Url = relay.app.Urls.First();
            return relay;
        }

        static async Task<JsonObject> ReadData(HttpRequest req)
        {
            try
            {
                string body = await new StreamReader(req.Body).ReadToEndAsync();
                return JsonNode.Parse(body)?["data"] as JsonObject;
            }
            catch (JsonException) { return null; }
        }

        string Info(int error)
        {
            Interlocked.Increment(ref Requests);
            var data = new JsonObject { ["switch"] = State, ["startup"] = "off", ["pulse"] = "off", ["pulseWidth"] = 500, ["deviceid"] = "relay-stand-in", ["signalStrength"] = -50 };
            return new JsonObject { ["seq"] = Interlocked.Increment(ref seq), ["error"] = error, ["data"] = data }.ToJsonString();
        }

        public void Stop() => app.StopAsync().Wait();
        public Task WaitForShutdown() => app.WaitForShutdownAsync();
    }
}
