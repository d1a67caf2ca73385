// Stand-in for the Unity engine: WWWForm, building a real url-encoded body, or multipart/form-data once binary data is added.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<(string name, byte[] value, string fileName)> fields = new List<(string, byte[], string)>();
        readonly string boundary = Guid.NewGuid().ToString("N");
        bool containsFiles;

        public void AddField(string fieldName, string value)
        {
            fields.Add((fieldName, Encoding.UTF8.GetBytes(value ?? ""), null));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null)
        {
            fields.Add((fieldName, contents ?? Array.Empty<byte>(), fileName ?? "file.dat"));
            containsFiles = true;
        }

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = containsFiles ? "multipart/form-data; boundary=" + boundary : "application/x-www-form-urlencoded"
        };

        public byte[] data
        {
            get
            {
                var body = new MemoryStream();
                void Write(string s) { byte[] b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); }
                foreach (var f in fields)
                {
                    if (!containsFiles)
                    {
                        if (body.Length > 0)
                            Write("&");
                        Write(Uri.EscapeDataString(f.name) + "=" + Uri.EscapeDataString(Encoding.UTF8.GetString(f.value)));
                        continue;
                    }
                    Write("--" + boundary + "\r\n");
                    if (f.fileName == null)
                        Write("Content-Type: text/plain; charset=utf-8\r\nContent-Disposition: form-data; name=\"" + f.name + "\"\r\n\r\n");
                    else
                        Write("Content-Type: application/octet-stream\r\nContent-Disposition: form-data; name=\"" + f.name + "\"; filename=\"" + f.fileName + "\"\r\n\r\n");
                    body.Write(f.value, 0, f.value.Length);
                    Write("\r\n");
                }
                if (containsFiles)
                    Write("--" + boundary + "--\r\n");
                return body.ToArray();
            }
        }
    }
}
