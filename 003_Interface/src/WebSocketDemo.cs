/*
 * Keeps a websocket connection to the sync server and answers each message with a binary snapshot
 * of the listed objects' local positions and rotations. Each open and message callback hands its
 * work to Dispatcher.InvokeAsync, which records the time in lastMessage and sends a fresh packet.
 * FixedUpdate resends when the server has been silent for three seconds. The object list is filled
 * from SyncThis components by editor buttons under a lock.
 */
using System.Collections.Generic;
using UnityEngine;
using TriLib;
using HybridWebSocket;
using System.Text;
using NaughtyAttributes;
using GILES;
using System;

/// <summary>
/// Websocket syncing client for multiplayer version. Accepts host IP and port imediatly.
/// Where the server is at : "websocketserverscript.cs"
/// </summary>
public class WebSocketDemo : pb_MonoBehaviourSingleton<WebSocketDemo>
{
    public string hostIP = "127.0.0.1";
    public ushort Port = 5656;
    
    private WebSocket ws;
    public List<GameObject> syncObjects = new List<GameObject>();
    private byte[] sendByteArray = new byte[4096];

    readonly object lockobject = new object();
    /// <summary>
    /// Time.time of the connection opening or of the last received message; FixedUpdate compares
    /// against it.
    /// </summary>
    [SerializeField]float lastMessage;

    void Start()
    {
        Dispatcher.CheckInstance();
        //using "sync" servicepath with the port that websocketserver is runing;
        ws = WebSocketFactory.CreateInstance("ws://" + hostIP+ ":"+ Port +"/sync");

        ws.OnOpen += () =>{
            Debug.Log("WS connected!");
            Debug.Log("WS state: " + ws.GetState().ToString());
            // Once connected, hides the loading window and sends the first snapshot.
            Dispatcher.InvokeAsync(() =>
            {
                lastMessage = Time.time;
                LoadingManager.instance.HideWindow();
                CreateSendPacket();
                ws.Send(sendByteArray);
            });
        };

        ws.OnMessage += (byte[] msg) =>
        {
            Debug.Log("WS client received message: " + System.Text.Encoding.UTF8.GetString(msg));

            Dispatcher.InvokeAsync(() =>
            {
                lastMessage = Time.time;
                CreateSendPacket();
                ws.Send(sendByteArray);
            });
        };

        ws.OnError += (string errMsg) =>
        {
            Debug.Log("WS error: " + errMsg);
        };

        ws.OnClose += (WebSocketCloseCode code) =>
        {
            Debug.Log("WS closed with code: " + code.ToString());
            if (code != WebSocketCloseCode.Normal)
            {
                Dispatcher.InvokeAsync(() =>
                {
                });
            }
        };

        ws.Connect();
    }

    /// <summary>
    /// Closes with the normal code, so OnClose skips its non-normal branch.
    /// </summary>
    void OnDestroy()
    {
        ws.Close(WebSocketCloseCode.Normal);
    }

    [Button]
    public void FillSyncList()
	{
        // The lock keeps the list from changing while FixedUpdate builds a packet from it.
        lock (lockobject)
        {
            syncObjects.Clear();
            foreach (SyncThis s in FindObjectsOfType<SyncThis>())
            {
                syncObjects.Add(s.gameObject);
            }
        }
	}

    [Button]
    public void ClearSyncList()
	{
        lock (lockobject)
        {
            syncObjects.Clear();
        }
	}

    private void FixedUpdate()
    {
        // lastMessage is not updated here, so after 3 seconds of silence a packet goes out on each
        // fixed step until a message arrives; for example, lastMessage 10 and time 13.02 sends.
        if (lastMessage + 3f < Time.time && ws.GetState() == WebSocketState.Open)
        {
            lock (lockobject)
            {
                CreateSendPacket();
                ws.Send(sendByteArray);
            }
        }
    }

    /// <summary>
    /// Per object: a length byte, one byte per name character, then 12 bytes of position and 12 of
    /// Euler angles. For example "Cube" takes 1 + 4 + 24 = 29 bytes. Names over 255 characters or
    /// non-Latin1 characters lose data in the byte casts. The buffer is sized to the packet, so
    /// exactly these bytes are sent.
    /// </summary>
    private void CreateSendPacket()
    {
        int fakeArrayIndex = 0;
        int packetLength = 0;
        foreach (var item in syncObjects)
        {
            // 6 * sizeof(Single) is 24 bytes for the two vectors; the name length counts
            // characters, at one byte each.
            packetLength += 1 + item.name.Length + 6 * sizeof(Single);
        }
        // Reallocated only when the size changes, so an empty list yields a zero-length packet.
        if (sendByteArray.Length != packetLength)
        {
            sendByteArray = new byte[packetLength];
        }
        foreach (var item in syncObjects)
        {
            sendByteArray[fakeArrayIndex] = (byte)item.name.Length;
            fakeArrayIndex++;
            string name = item.name;
            for (int i = 0; i < name.Length; i++)
            {
                sendByteArray[fakeArrayIndex] = (byte)name[i];
                fakeArrayIndex++;
            }

            CopyVector3ToByteArray(ref sendByteArray, ref fakeArrayIndex, item.transform.localPosition);
            CopyVector3ToByteArray(ref sendByteArray, ref fakeArrayIndex, item.transform.localEulerAngles);
        }
    }


    /// <summary>
    /// Writes x, y and z as consecutive 4-byte floats in the machine's byte order and advances the
    /// offset by 12; for example, offset 5 fills bytes 5 to 16 and becomes 17.
    /// </summary>
    private void CopyVector3ToByteArray(ref byte[] array, ref int arrayOffset, Vector3 value)
	{
        Buffer.BlockCopy(BitConverter.GetBytes(value.x), 0, array, arrayOffset, sizeof(Single));
        Buffer.BlockCopy(BitConverter.GetBytes(value.y), 0, array, arrayOffset + sizeof(Single), sizeof(Single));
        Buffer.BlockCopy(BitConverter.GetBytes(value.z), 0, array, arrayOffset + (sizeof(Single) * 2), sizeof(Single));
        arrayOffset += 3 * sizeof(Single);
    }
}
