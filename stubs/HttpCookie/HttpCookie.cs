// Stand-in for the browser cookie bridge HttpCookie: cookies kept in memory by name; a missing cookie reads as "".
using System.Collections.Generic;

public static class HttpCookie
{
    static readonly Dictionary<string, string> cookies = new Dictionary<string, string>();

    public static string GetCookie(string name)
    {
        lock (cookies)
        {
            return cookies.TryGetValue(name, out string value) ? value : "";
        }
    }

    public static void SetCookie(string name, string value)
    {
        lock (cookies)
        {
            cookies[name] = value;
        }
    }
}
