// Stand-in for the Unity engine: WWWForm, the fields of an HTML form for a web request, encoded as
// application/x-www-form-urlencoded, or as multipart/form-data once binary data is added.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
    public class WWWForm
    {
        private sealed class Field
        {
            public string name;
            public byte[] data;
            public string fileName;
            public string mimeType;
        }

        private readonly List<Field> _fields = new List<Field>();
        private readonly string _boundary = "----UnityForm" + Guid.NewGuid().ToString("N");
        private bool _containsFiles;

        public void AddField(string fieldName, string value)
        {
            // Unity's AddField also takes an optional Encoding, UTF-8 by default, for the value's
            // text. This stub has no such parameter and always encodes the value as UTF-8.
            _fields.Add(new Field { name = fieldName, data = Encoding.UTF8.GetBytes(value ?? "") });
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            _containsFiles = true;
            _fields.Add(new Field
            {
                name = fieldName,
                data = contents ?? new byte[0],
                fileName = fileName ?? fieldName + ".dat",
                mimeType = mimeType ?? "application/octet-stream"
            });
        }

        public Dictionary<string, string> headers
        {
            get
            {
                var contentType = _containsFiles
                    ? "multipart/form-data; boundary=\"" + _boundary + "\""
                    : "application/x-www-form-urlencoded";
                return new Dictionary<string, string> { { "Content-Type", contentType } };
            }
        }

        public byte[] data
        {
            get
            {
                var stream = new MemoryStream();
                if (!_containsFiles)
                {
                    for (int i = 0; i < _fields.Count; i++)
                    {
                        var pair = (i > 0 ? "&" : "") + WebUtility.UrlEncode(_fields[i].name) + "="
                                   + WebUtility.UrlEncode(Encoding.UTF8.GetString(_fields[i].data));
                        Write(stream, pair);
                    }
                    return stream.ToArray();
                }
                foreach (var entry in _fields)
                {
                    Write(stream, "--" + _boundary + "\r\n");
                    if (entry.fileName != null)
                    {
                        Write(stream, "Content-Disposition: form-data; name=\"" + entry.name + "\"; filename=\"" + entry.fileName + "\"\r\n");
                        Write(stream, "Content-Type: " + entry.mimeType + "\r\n\r\n");
                    }
                    else
                    {
                        Write(stream, "Content-Disposition: form-data; name=\"" + entry.name + "\"\r\n");
                        Write(stream, "Content-Type: text/plain; charset=\"utf-8\"\r\n\r\n");
                    }
                    stream.Write(entry.data, 0, entry.data.Length);
                    Write(stream, "\r\n");
                }
                Write(stream, "--" + _boundary + "--\r\n");
                return stream.ToArray();
            }
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
