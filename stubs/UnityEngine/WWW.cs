// Stand-in for Unity's UnityEngine.WWW and WWWForm (the engine is not rebuilt): real HTTP through System.Net, in the background.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private const string Forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";

        private readonly HttpWebRequest request;
        private readonly int frame = Time.frame;
        private volatile bool done;
        private string errorText;
        private string body = "";

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            request.ContentType = header.Value;
                        }
                        else if (!WebHeaderCollection.IsRestricted(header.Key))
                        {
                            request.Headers[header.Key] = header.Value;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                errorText = e.Message;
                done = true;
                return;
            }
            ThreadPool.QueueUserWorkItem(state => Run(postData));
        }

        // As Unity's, never done in the frame it was made: a reply can't reach a coroutine before its caller goes on.
        public bool isDone
        {
            get { return done && Time.frame > frame; }
        }

        public string error
        {
            get { return isDone ? errorText : null; }
        }

        public string text
        {
            get { return isDone ? body : ""; }
        }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        public void Dispose()
        {
            if (request != null)
            {
                request.Abort();
            }
        }

        // Unity's form-url-encoding: ' ' -> '+', controls, non-ASCII and reserved characters -> %xx.
        public static string EscapeURL(string s)
        {
            return Escape(s, "+");
        }

        internal static string Escape(string s, string space)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                if (b == ' ')
                {
                    sb.Append(space);
                }
                else if (b < 32 || b > 126 || Forbidden.IndexOf((char)b) >= 0)
                {
                    sb.Append('%').Append(b.ToString("x2"));
                }
                else
                {
                    sb.Append((char)b);
                }
            }
            return sb.ToString();
        }

        private void Run(byte[] postData)
        {
            try
            {
                if (postData != null)
                {
                    request.Method = "POST";
                    request.ServicePoint.Expect100Continue = false;
                    request.ContentLength = postData.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(postData, 0, postData.Length);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    body = Read(response);
                }
            }
            catch (WebException e)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                if (response != null)
                {
                    using (response)
                    {
                        errorText = (int)response.StatusCode + " " + response.StatusDescription;
                        body = Read(response);
                    }
                }
                else
                {
                    errorText = e.Message;
                }
            }
            catch (Exception e)
            {
                errorText = e.Message;
            }
            done = true;
        }

        private static string Read(HttpWebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }

    public class WWWForm
    {
        private readonly StringBuilder fields = new StringBuilder();

        public void AddField(string fieldName, string value)
        {
            if (fields.Length > 0)
            {
                fields.Append('&');
            }
            fields.Append(WWW.Escape(fieldName, "%20")).Append('=').Append(WWW.Escape(value, "%20"));
        }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(fields.ToString()); }
        }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }
    }
}
