/*
 * Builds a multipart/form-data body in memory once, when the object is constructed, and exposes it
 * together with its matching Content-Type header. The constructor picks a random boundary.
 * BuildPayload writes one part per dictionary entry, in enumeration order. The same boundary
 * string also goes into the header, so the body and the header are only valid as a pair.
 * FileParameter values become file parts carrying their raw bytes, and every other value is
 * written as the UTF-8 text of its ToString.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MultipartForm
{
    /// <summary>
    /// A multipart/form-data body: each parameter is a form field, or a file part when it is a FileParameter.
    /// </summary>
    public class MultipartFormData : IMultipartForm
    {
        private static readonly Encoding _encoding = Encoding.UTF8;

        public byte[] Payload { get; }
        public IHttpHeaders ContentTypeHeader { get; }

        public MultipartFormData(Dictionary<string, object> postParameters)
        {
            // The boundary is ten dashes plus a 32-hex-digit Guid with no separators. Each part's
            // delimiter line is "--" plus this string, and that text must not appear inside any
            // part's content.
            var boundary = "----------" + Guid.NewGuid().ToString("N");
            Payload = BuildPayload(postParameters, boundary);
            ContentTypeHeader = new HttpHeaders(new Dictionary<string, List<string>>
            {
                { "Content-Type", new List<string> { "multipart/form-data; boundary=" + boundary } }
            });
        }

        private static byte[] BuildPayload(Dictionary<string, object> postParameters, string boundary)
        {
            using (var stream = new MemoryStream())
            {
                foreach (var parameter in postParameters)
                {
                    string header;
                    byte[] content;
                    if (parameter.Value is FileParameter file)
                    {
                        header = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + parameter.Key + "\"; filename=\"" + file.FileName +
                                 "\"\r\nContent-Type: application/octet-stream\r\n\r\n";
                        content = file.File;
                    }
                    else
                    {
                        header = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + parameter.Key + "\"\r\n\r\n";
                        // A null value is written as an empty field instead of throwing.
                        content = _encoding.GetBytes(parameter.Value?.ToString() ?? string.Empty);
                    }

                    Write(stream, header);
                    stream.Write(content, 0, content.Length);
                    Write(stream, "\r\n");
                }

                // The closing delimiter ends in an extra "--". An empty dictionary yields a body
                // that is only this line.
                Write(stream, "--" + boundary + "--\r\n");
                return stream.ToArray();
            }
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = _encoding.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
