/*
 * Exercises networking and scripting components inside the engine host. It covers a sync client's
 * pose packets and the server's player numbering over websockets, the packet size as the synced
 * list grows and shrinks, a switch that follows and sets a relay's state, and Lua scripts and
 * queued actions that reach the main thread only when the host steps a frame. Replies arrive on
 * socket threads, so most checks poll the shared log or a queue with RunUntil or SpinUntil.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Text;
using StandIns;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class SyncRelayLuaTests : EngineTest
{
    /// <summary>
    /// The log is read under a lock because other threads may write to it while a test is running.
    /// </summary>
    static bool Logged(string line) { lock (EngineHost.Log) return EngineHost.Log.Contains(line); }

    /// <summary>
    /// Binding port 0 makes the OS choose a free loopback port, and the listener is stopped at once
    /// so the component under test can bind that port.
    /// </summary>
    static ushort FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        ushort port = (ushort)((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>
    /// Sends one text frame and returns the text of a single receive into a 256-byte buffer, which
    /// is enough for the short replies checked below.
    /// </summary>
    static async Task<string> Ask(ClientWebSocket c, string text)
    {
        await c.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, default);
        var buf = new byte[256];
        var r = await c.ReceiveAsync(buf, default);
        return Encoding.UTF8.GetString(buf, 0, r.Count);
    }

    [Fact]
    public async Task SyncClientSendsPosesAndServerNumbersPlayers()
    {
        ushort port = FreePort();
        var server = Make("Server", null, typeof(WebSocketServerScript)).GetComponent<WebSocketServerScript>();
        server.Port = port;
        var loading = Make("Loading", null, typeof(LoadingManager)).GetComponent<LoadingManager>();
        bool hidden = false;
        loading.onCompleated = new UnityEvent();
        loading.onDelayedCompleated = new UnityEvent();
        loading.onCompleated.AddListener(() => hidden = true);
        // The position (1, 2, 3) is checked later in the bytes the client sends.
        Make("Cube", null, typeof(SyncThis)).transform.localPosition = new Vector3(1, 2, 3);
        var client = Make("Client", null, typeof(WebSocketDemo)).GetComponent<WebSocketDemo>();
        client.Port = port;
        client.FillSyncList();
        EngineHost.Step();
        Assert.True(Logged("wss started: True"));
        // websocket-sharp on .NET drops a session whose first message arrives while the server is still
        // opening it (Action.BeginInvoke is not supported here), so the first send waits for that.
        Assert.True(SpinWait.SpinUntil(() => Logged("WS connected!"), 5000));
        Thread.Sleep(200);

        // Frames keep stepping until the client logs the server's reply, and the whole log becomes
        // the failure message.
        Assert.True(EngineHost.RunUntil(() => { Thread.Sleep(5); return Logged("WS client received message: Msg recieved!"); }, 2000), string.Join("\n", EngineHost.Log));
        // The flag is set only by the onCompleated listener, so this shows the loading manager
        // finished once the first reply came.
        Assert.True(hidden);
        var sent = (byte[])typeof(WebSocketDemo).GetField("sendByteArray", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
        // Packet layout, traced: byte 0 is the name length (4), bytes 1 to 4 are "Cube", and three
        // floats at offsets 5, 9 and 13 hold x, y and z.
        Assert.Equal("\u0004Cube", Encoding.Latin1.GetString(sent, 0, 5));
        Assert.Equal(new[] { 1f, 2f, 3f }, new[] { 5, 9, 13 }.Select(i => BitConverter.ToSingle(sent, i)));

        // A client that leaves without taking a number does not lower the next player's number.
        using (var c = new ClientWebSocket())
        {
            await c.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/sync"), default);
            await c.CloseAsync(WebSocketCloseStatus.NormalClosure, "", default);
        }
        using var a = new ClientWebSocket();
        using var b = new ClientWebSocket();
        await a.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/sync"), default);
        await b.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/sync"), default);
        Thread.Sleep(200);
        // Client a gets 0 even though the sync client and the closed client connected earlier, so
        // numbers go out in the order they are requested.
        Assert.Equal("responsePlayerNum=0", await Ask(a, "requestPlayerNum"));
        Assert.Equal("responsePlayerNum=1", await Ask(b, "requestPlayerNum"));
        // Any other text gets the fixed reply "nice!".
        Assert.Equal("nice!", await Ask(b, "dummy thicc"));

        // Destroying the server object and stepping a frame closes the listener, so a fresh
        // connect attempt throws.
        UnityEngine.Object.Destroy(server.gameObject);
        EngineHost.Step();
        await Assert.ThrowsAnyAsync<WebSocketException>(() => new ClientWebSocket().ConnectAsync(new Uri($"ws://127.0.0.1:{port}/sync"), default));
    }

    /// <summary>
    /// A plain websocket-sharp service used in place of WebSocketServerScript. It queues the raw
    /// bytes of each message and answers "ok", so the test sees exactly what the client sent.
    /// </summary>
    class PacketRecorder : WebSocketSharp.Server.WebSocketBehavior
    {
        public static readonly ConcurrentQueue<byte[]> Got = new ConcurrentQueue<byte[]>();
        protected override void OnMessage(WebSocketSharp.MessageEventArgs e) { Got.Enqueue(e.RawData); Send("ok"); }
    }

    [Fact]
    public void SyncPacketHoldsExactlyTheListedObjects()
    {
        ushort port = FreePort();
        var server = new WebSocketSharp.Server.WebSocketServer(port);
        server.AddWebSocketService<PacketRecorder>("/sync");
        server.Start();
        try
        {
            var loading = Make("Loading", null, typeof(LoadingManager)).GetComponent<LoadingManager>();
            loading.onCompleated = new UnityEvent();
            loading.onDelayedCompleated = new UnityEvent();
            // 150 objects of 1 + 20 + 24 bytes: more than 4096 bytes.
            for (int i = 0; i < 150; i++)
                Make("Long object name " + i.ToString("000"), null, typeof(SyncThis));
            var client = Make("Client", null, typeof(WebSocketDemo)).GetComponent<WebSocketDemo>();
            client.Port = port;
            client.FillSyncList();
            EngineHost.Step();
            Assert.True(SpinWait.SpinUntil(() => Logged("WS connected!"), 5000));
            Thread.Sleep(200);
            // Dropping packets queued before this point means the next one dequeued is a fresh
            // full packet.
            PacketRecorder.Got.Clear();
            byte[] packet = null;
            Assert.True(EngineHost.RunUntil(() => { Thread.Sleep(5); return PacketRecorder.Got.TryDequeue(out packet); }, 400), string.Join("\n", EngineHost.Log));
            Assert.Equal(150 * 45, packet.Length);
            Assert.Equal("\u0014Long object name 149", System.Text.Encoding.Latin1.GetString(packet, 149 * 45, 21));

            // The list shrinks to one object: the next packet holds that object alone.
            client.syncObjects.RemoveRange(1, 149);
            // Waits for a packet shorter than the full 6750 bytes, which shows the removal has
            // taken effect, before taking the next packet.
            Assert.True(EngineHost.RunUntil(() => { Thread.Sleep(5); return PacketRecorder.Got.LastOrDefault()?.Length < 6750; }, 400));
            PacketRecorder.Got.Clear();
            Assert.True(EngineHost.RunUntil(() => { Thread.Sleep(5); return PacketRecorder.Got.TryDequeue(out packet); }, 400));
            // A single 45-byte entry means no bytes from the longer list carry over.
            Assert.Equal(45, packet.Length);
        }
        finally { server.Stop(); }
    }

    [Fact]
    public void SwitchFollowsAndSwitchesRelay()
    {
        // Port 0 is passed here, and the switch is pointed at the relay through relay.Url.
        var relay = RelayServer.Start(0);
        try
        {
            var sw = Make("Switch", null, typeof(NetworkSwitch)).GetComponent<NetworkSwitch>();
            var seen = new List<string>();
            sw.ipAddress = relay.Url;
            sw.On = new UnityEvent();
            sw.Off = new UnityEvent();
            sw.On.AddListener(() => seen.Add("on"));
            sw.Off.AddListener(() => seen.Add("off"));
            Assert.True(EngineHost.RunUntil(() => { Thread.Sleep(5); return seen.Count > 0; }, 1000));
            // The first event fired is Off, before the relay's State is ever changed.
            Assert.Equal("off", seen[0]);

            relay.State = "on";
            Assert.True(EngineHost.RunUntil(() => { Thread.Sleep(5); return seen[^1] == "on"; }, 1000));
            // SwitchOff raises Off within the same call, while the relay's State only follows
            // later and is polled over frames.
            sw.SwitchOff();
            Assert.Equal("off", seen[^1]);
            Assert.True(EngineHost.RunUntil(() => { Thread.Sleep(5); return relay.State == "off"; }, 1000));
        }
        finally { relay.Stop(); }
    }

    [Fact]
    public void LuaScriptDrivesObjectsAlsoFromItsThread()
    {
        var lua = Make("Lua", null, typeof(LUAScriptingManager)).GetComponent<LUAScriptingManager>();
        var main = Make("Main", null, typeof(ExecuteOnMainThread)).GetComponent<ExecuteOnMainThread>();
        Make("Cube");
        EngineHost.Step();

        // One chunk spawns a clone, moves it, destroys the original and logs the clone's name, and
        // the next frame shows all three effects.
        lua.NewScript().DoString("local c = spawn(findGO('Cube')) setPos(c, Vector3(0, 2, 0)) destroy(findGO('Cube')) debugLog('made ' .. c.name)");
        EngineHost.Step();
        Assert.Null(GameObject.Find("Cube"));
        Assert.Equal(new Vector3(0, 2, 0), GameObject.Find("Cube(Clone)").transform.position);
        Assert.True(Logged("made Cube(Clone)"));

        // The private Teszt2 is called through reflection, and the final wait for "mizu" in the
        // log checks what it did.
        typeof(LUAScriptingManager).GetMethod("Teszt2", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(lua, null);
        int mainThread = Environment.CurrentManagedThreadId, luaOn = 0, queuedOn = 0;
        // From a worker thread, both InvokeAsync and RunOnMainThread only queue their work. After
        // Join both recorded thread ids are still 0, and after one frame both equal the main
        // thread's id.
        var th = new Thread(() =>
        {
            LUAScriptingManager.InvokeAsync(() =>
            {
                luaOn = Environment.CurrentManagedThreadId;
                lua.NewScript().DoString("setPos(findGO('Cube(Clone)'), Vector3(5, 0, 0))");
            });
            main.RunOnMainThread.Enqueue(() => queuedOn = Environment.CurrentManagedThreadId);
        });
        th.Start();
        th.Join();
        Assert.Equal((0, 0), (luaOn, queuedOn));
        EngineHost.Step();
        Assert.Equal((mainThread, mainThread), (luaOn, queuedOn));
        Assert.Equal(new Vector3(5, 0, 0), GameObject.Find("Cube(Clone)").transform.position);

        bool delayed = false;
        float asked = Time.time;
        // The action has to run within 100 frames, and the game time that passed has to lie
        // between 1 and 1.05 seconds.
        main.DelayedAction(() => delayed = true, 1f);
        Assert.True(EngineHost.RunUntil(() => delayed, 100));
        Assert.InRange(Time.time - asked, 1f, 1.05f);
        Assert.True(EngineHost.RunUntil(() => { Thread.Sleep(5); return Logged("mizu"); }, 400));
    }
}
