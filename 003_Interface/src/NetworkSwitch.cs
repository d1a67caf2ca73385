/*
 * Mirrors a network switch into Unity events and lets the scene turn it on or off over HTTP. Start
 * launches a coroutine that posts to ipAddress + /zeroconf/info every PollingInterval seconds,
 * parses the JSON reply and raises On or Off from the reported switch value. SwitchOn and
 * SwitchOff post a command to /zeroconf/switch and raise the matching event at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class NetworkSwitch : MonoBehaviour
{
    [Serializable]
    private struct SonoffData
    {
        /// <summary>
        /// The @ prefix lets the field be named switch, so the JSON key switch matches it by name.
        /// </summary>
        [JsonProperty("switch")] public string @switch;
        public string startup;
        public string pulse;
        public int pulseWidth;
        public string ssid;
        public string otaUnlock;
        public string fwVersion;
        public string deviceid;
        public string bssid;
        public int signalStrength;
    }

    [Serializable]
    private struct SonoffInfo
    {
        /// <summary>
        /// Envelope of the info reply: sequence number, error code and the nested data object.
        /// </summary>
        public int seq;
        public int error;
        public SonoffData data;
    }

    public string ipAddress;
    /// <summary>
    /// Polling is checked only at the top of the loop, so setting it false ends polling after the
    /// current request and wait, and setting it true again does not restart it.
    /// </summary>
    public  bool   Polling         = true;
    public  float  PollingInterval = .5f;

    public UnityEvent On;
    public UnityEvent Off;

    // Start is called before the first frame update
    void Start()
    {
        // The callback runs on every successful poll, not only on change, so On or Off listeners
        // fire every cycle; any value other than exactly "on", including a missing one, raises
        // Off.
        AddNewDevice(state =>
                     {
                         if (state == "on")
                         {
                             On.Invoke();
                         }
                         else
                         {
                             Off.Invoke();
                         }
                     });
    }

    private void AddNewDevice(Action<string> state)
    {
        StartCoroutine(PollSonoff(state));
    }

    public void SwitchOn()
    {
        // The event fires right away, before the request completes and even if it later fails.
        StartCoroutine(SonoffOn());
        On.Invoke();
    }

    public void SwitchOff()
    {
        StartCoroutine(SonoffOff());
        Off.Invoke();
    }

    IEnumerator SonoffOff()
    {
        using (UnityWebRequest www = UnityWebRequest.Post($"{ipAddress}/zeroconf/switch", ""))
        {
            // The empty body passed to Post is replaced here with the raw UTF-8 JSON command.
            www.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes("{\"data\":{\"switch\": \"off\"}}"));
            www.SetRequestHeader("Content-Type", "text/plain");
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.LogError(www.error);
            }
        }
    }

    IEnumerator SonoffOn()
    {
        using (UnityWebRequest www = UnityWebRequest.Post($"{ipAddress}/zeroconf/switch", ""))
        {
            www.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes("{\"data\":{\"switch\": \"on\"}}"));
            www.SetRequestHeader("Content-Type", "text/plain");
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.LogError(www.error);
            }
        }
    }

    IEnumerator PollSonoff(Action<string> state)
    {
        while (Polling == true)
        {
            using (UnityWebRequest www = UnityWebRequest.Post($"{ipAddress}/zeroconf/info", ""))
            {
                www.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes("{\"data\":{}}"));
                www.SetRequestHeader("Content-Type", "text/plain");
                yield return www.SendWebRequest();

                if (www.isNetworkError || www.isHttpError)
                {
                    Debug.LogError(www.error);
                }
                else
                {
                    // Only data.switch is passed on; seq and error from the reply are not checked.
                    state.Invoke(JsonUtility.FromJson<SonoffInfo>(www.downloadHandler.text).data.@switch);
                }
            }

            // The wait follows each request, so the real period is request time plus
            // PollingInterval (0.5 s by default).
            yield return new WaitForSeconds(PollingInterval);
        }
    }
}
