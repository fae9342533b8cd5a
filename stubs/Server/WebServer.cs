// Stand-in for the DELTA licence server and the game's web server, which can't be had here: it refuses every licence and keeps accounts in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using BelteMex.Network;
using BelteMex.PropertyDrawerLib;
using Common.Cryptography;
using JalviLix.Web;
using UnityEngine;

namespace Stubs
{
    public class WebServer : IDisposable
    {
        // mirrors the client's JsonOperation.Encrypted
        public bool Encrypted = true;

        private readonly HttpListener listener = new HttpListener();
        private readonly AES.AESConfig aesCfg = new AES.AESConfig();
        private readonly Dictionary<string, string> accounts = new Dictionary<string, string>();

        // aesKeySetting: the DataSafe-wrapped key, as JsonOperation.AES_KEY; port 0 picks a free one
        public WebServer(string aesKeySetting, int port = 0)
        {
            aesCfg.UseConfig1(DataSafeFunction.Decrypt(aesKeySetting, new string[] { "DSPW_PLACEHOLDER" }, new Type[] { typeof(TripleDESCryptoServiceProvider) }, true));
            if (port == 0)
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get; private set; }

        public string Url
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                string answer = null;
                try
                {
                    answer = Answer(context.Request);
                }
                catch (Exception)
                {
                }
                try
                {
                    if (answer == null)
                    {
                        context.Response.StatusCode = 400;
                        answer = "Bad request";
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes(answer);
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        // The request's fields, from the query, a form, a token (field "token" or the raw body) or all of them.
        private string Answer(HttpListenerRequest request)
        {
            string raw = request.RawUrl;
            int q = raw.IndexOf('?');
            Dictionary<string, string> fields = ParseFields(q < 0 ? string.Empty : raw.Substring(q + 1));
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            string token = null;
            if ((request.ContentType ?? string.Empty).StartsWith("application/x-www-form-urlencoded"))
            {
                foreach (KeyValuePair<string, string> field in ParseFields(body))
                {
                    fields[field.Key] = field.Value;
                }
            }
            else if (body.Length > 0)
            {
                token = body;
            }
            if (token == null && fields.ContainsKey("token"))
            {
                token = fields["token"];
            }
            if (token != null)
            {
                object json;
                if (!new JSON_CollectionParser(1000).JsonDecode(Encrypted ? AES.Decrypt(token, aesCfg) : token, out json))
                {
                    return null;
                }
                foreach (KeyValuePair<string, object> item in (Dictionary<string, object>)json)
                {
                    fields[item.Key] = item.Value == null ? string.Empty : item.Value.ToString();
                }
            }

            object response = Respond(fields);
            if (response == null)
            {
                return null;
            }
            string text = JsonUtility.ToJson(response);
            return Encrypted ? AES.Encrypt(text, aesCfg) : text;
        }

        private object Respond(Dictionary<string, string> fields)
        {
            string action = Field(fields, "action");
            string username = Field(fields, "username");
            string password;
            switch (action)
            {
                case "delta_license":
                    // the licence check stays in force: nothing is approved here
                    WebResponseLicense license = new WebResponseLicense();
                    license.code = Field(fields, "key").Length == 0
                        ? Json_Delta.DELTA_Response_CODE.ExceedTrailExpirationDate
                        : Json_Delta.DELTA_Response_CODE.IncorrectLicenseKey;
                    return license;
                case "delta_state":
                    WebResponseState state = new WebResponseState();
                    state.review = false;
                    return state;
                case "unity_register":
                    if (accounts.ContainsKey(username))
                    {
                        return Simple("fail");
                    }
                    accounts[username] = Field(fields, "password");
                    return Simple("ok");
                case "unity_login":
                    return Simple(accounts.TryGetValue(username, out password) && password == Field(fields, "password") ? "ok" : "fail");
                case "unity_logout":
                    return Simple("ok");
                default:
                    return null;
            }
        }

        private static WebResponseSimple Simple(string result)
        {
            WebResponseSimple response = new WebResponseSimple();
            response.result = result;
            return response;
        }

        private static string Field(Dictionary<string, string> fields, string name)
        {
            string value;
            return fields.TryGetValue(name, out value) ? value : string.Empty;
        }

        private static Dictionary<string, string> ParseFields(string text)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (string pair in text.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0)
                {
                    fields[Unescape(pair.Substring(0, eq))] = Unescape(pair.Substring(eq + 1));
                }
            }
            return fields;
        }

        private static string Unescape(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
