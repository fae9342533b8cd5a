/*
 * Exercises the web client component and its JSON and AES helpers. Client builds a JsonOperation
 * in a scene and appends every response or error to replies. Reply waits frames for that list to
 * grow, so each test sends one request at a time and compares the whole ordered list at the end.
 * Success cases talk to a local server that shares the scene's AES key. Failure cases provoke each
 * error number with a raw TCP port or an HttpListener, and the last tests check JSON and AES
 * without a scene.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using BelteMex.Network;
using BelteMex.PropertyDrawerLib;
using Common.Cryptography;
using Example;
using Stubs;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class WebTests : LibraryTest
    {
        /// <summary>
        /// Non-ASCII text, quotes and braces check that encryption keeps multibyte UTF-8 and JSON
        /// punctuation intact.
        /// </summary>
        const string Text = "悟空小學堂 energy lesson {\"a\":1}";
        /// <summary>
        /// xUnit makes a new instance per test, so web and replies start fresh each time.
        /// </summary>
        JsonOperation web;
        readonly List<string> replies = new List<string>();

        // A JsonOperation in a scene, its events wired as a scene does; replies are results or "error N".
        void Client(string url, Action<JsonOperation> settings)
        {
            LoadScene(() =>
            {
                web = new GameObject("Web", typeof(JsonOperation)).GetComponent<JsonOperation>();
                web.URL = url;
                web.AES_KEY = Scenes.AesKey;
                settings(web);
                // Casting ActionID to WebRequestAction prints the action's name, giving entries
                // such as "ok LOGIN".
                web.OnResponse.AddListener(r => replies.Add(((WebResponseSimple)r).result + " " + (WebRequestAction)r.ActionID));
                web.OnError.AddListener(code => replies.Add("error " + code));
            });
        }

        void Reply(int count)
        {
            // Waiting for a running total lets successive calls keep the requests strictly in
            // order.
            Assert.True(FramesUntil(() => replies.Count >= count), "no reply");
        }

        // The licence scene's settings (POST by token, encrypted, with a time-out) against the server stand-in.
        [Fact]
        public void RegisterLoginLogout_ThroughTheServer()
        {
            using (WebServer server = new WebServer(Scenes.AesKey))
            {
                Client(server.Url, w =>
                {
                    w.UseTimeOut = true;
                    w.TimeOutValue = 10;
                });
                web.Register("amy", "secret", "amy@example.com");
                Reply(1);
                web.Login("amy", "secret");
                Reply(2);
                web.LogOut();
                Reply(3);
            }
            Assert.Equal(new[] { "ok REGISTER", "ok LOGIN", "ok LOGOUT" }, replies);
        }

        [Theory]
        [InlineData(false, Json_GET_Mode.ByToken, true, Json_POST_Mode.ByWWWForm, true)]
        [InlineData(false, Json_GET_Mode.ByToken, true, Json_POST_Mode.ByRawData, true)]
        [InlineData(false, Json_GET_Mode.ByToken, true, Json_POST_Mode.ByToken, false)]
        [InlineData(true, Json_GET_Mode.ByToken, false, Json_POST_Mode.ByToken, true)]
        [InlineData(true, Json_GET_Mode.ByCollection, false, Json_POST_Mode.ByToken, false)]
        [InlineData(true, Json_GET_Mode.ByCollection, true, Json_POST_Mode.ByRawData, true)]
        public void EveryMode_CarriesTheFields(bool get, Json_GET_Mode getMode, bool post, Json_POST_Mode postMode, bool encrypted)
        {
            // Server and client share the Encrypted flag. The rows cover GET only, POST only in
            // each of its three modes, and both flags set.
            using (WebServer server = new WebServer(Scenes.AesKey) { Encrypted = encrypted })
            {
                Client(server.Url, w =>
                {
                    w.GET = get;
                    w.GET_Mode = getMode;
                    w.POST = post;
                    w.POST_Mode = postMode;
                    w.Encrypted = encrypted;
                });
                // The password holds &, =, space, + and %, which query strings and form bodies
                // treat specially. The login with only "s&cret" must fail and the full one must
                // succeed, so the value has to arrive whole in every mode.
                web.Register("amy", "s&cret=1 +%", "amy@example.com");
                Reply(1);
                web.Login("amy", "s&cret");
                Reply(2);
                web.Login("amy", "s&cret=1 +%");
                Reply(3);
            }
            Assert.Equal(new[] { "ok REGISTER", "fail LOGIN", "ok LOGIN" }, replies);
        }

        // OnError numbers: 1 unreadable reply, 2 no connection, 3 time-out (ValidateController reads 2 and 3 as no connection).
        [Theory]
        [InlineData("silent", 1f, 3)]
        [InlineData("closed", 10f, 2)]
        [InlineData("garbage", 10f, 1)]
        public void Failures_RaiseOnErrorWithTheirNumber(string peer, float timeOut, int error)
        {
            // Port 0 takes a free port from the OS, and that port number goes into the URL.
            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port + "/";
            HttpListener http = new HttpListener();
            // "silent" keeps the listener open: the OS accepts connections but nothing answers, so
            // the one-second time-out gives 3. In the other cases the port is freed and refuses
            // connections (2), unless "garbage" rebinds it with an HttpListener.
            if (peer != "silent")
            {
                tcp.Stop();
            }
            if (peer == "garbage")
            {
                http.Prefixes.Add(url);
                http.Start();
                // Only one context is awaited, which is enough for the single login.
                http.BeginGetContext(Garbage, http);
            }
            try
            {
                Client(url, w =>
                {
                    w.UseTimeOut = true;
                    w.TimeOutValue = timeOut;
                });
                web.Login("amy", "secret");
                Reply(1);
            }
            finally
            {
                tcp.Stop();
                http.Close();
            }
            Assert.Equal(new[] { "error " + error }, replies);
        }

        /// <summary>
        /// Answers with a plain-text body that the client can't read, giving error 1. Exceptions
        /// are swallowed because this runs off the test thread, and EndGetContext can throw once
        /// the listener is closed.
        /// </summary>
        static void Garbage(IAsyncResult result)
        {
            try
            {
                HttpListenerContext context = ((HttpListener)result.AsyncState).EndGetContext(result);
                byte[] body = Encoding.UTF8.GetBytes("no token at all");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
            }
        }

        // Builder -> parser gives the same collections back, escapes and nesting included; other objects don't encode.
        [Fact]
        public void Json_RoundTrip_KeepsEscapesAndNesting()
        {
            Dictionary<string, object> value = new Dictionary<string, object>
            {
                { "text \"key\"", "quote \" back \\ slash / \b\f\n\r\t é 悟空 😀 \u0001" },
                { "list", new List<object> { 1.5, -2.0, 1e21, true, false, null, new List<object>(), new Dictionary<string, object>() } },
                { "nested", new Dictionary<string, object> { { "deeper", new Dictionary<string, object> { { "n", 0.25 } } } } }
            };
            string json;
            object back;

            Assert.True(new JSON_CollectionBuilder().JsonEncode(value, out json));
            Assert.True(new JSON_CollectionParser(100).JsonDecode(json, out back));
            Assert.Equal(value, back);
            Assert.True(new JSON_CollectionParser(100).JsonDecode(" { \"a\" : [ 0 , -1.5E-1 , \"\\u00E9\\/\" ] } ", out back));
            Assert.Equal(new Dictionary<string, object> { { "a", new List<object> { 0.0, -0.15, "é/" } } }, back);
            // A single element the builder can't encode fails the whole call and leaves json
            // empty.
            Assert.False(new JSON_CollectionBuilder().JsonEncode(new List<object> { 1, new object() }, out json));
            Assert.Equal("", json);
            Assert.False(new JSON_CollectionBuilder().JsonEncode(new List<object> { 'c', DateTime.Now }, out json));
            // A vector reads back as an object whatever the device's decimal separator.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Only the encoding runs under de-DE, whose decimal separator is a comma. The finally
            // block restores the culture before decoding, so a failed assert can't carry it into
            // other tests.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.True(new JSON_CollectionBuilder().JsonEncode(new List<object> { new Vector3(1.5f, -2, 0.25f) }, out json));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.True(new JSON_CollectionParser(100).JsonDecode(json, out back));
            Assert.Equal(new List<object> { new Dictionary<string, object> { { "x", 1.5 }, { "y", -2.0 }, { "z", 0.25 } } }, back);
        }

        /// <summary>
        /// Each row breaks one rule: empty input, a stray or missing comma or colon, an
        /// unterminated string, a bad or short escape, a raw newline in a string, a leading zero, a
        /// lone minus, missing fraction or exponent digits, or a cut-off literal.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("{\"a\":1,}")]
        [InlineData("{\"a\" 1}")]
        [InlineData("[1 2]")]
        [InlineData("[1,]")]
        [InlineData("\"open")]
        [InlineData("\"bad \\x escape\"")]
        [InlineData("\"short \\u12\"")]
        [InlineData("\"raw\nline\"")]
        [InlineData("01")]
        [InlineData("-")]
        [InlineData("1.")]
        [InlineData("1e")]
        [InlineData("tru")]
        public void Json_MalformedInput_IsRefused(string json)
        {
            object result;
            // On failure the out value must be null, not a partly built collection.
            Assert.False(new JSON_CollectionParser(100).JsonDecode(json, out result));
            Assert.Null(result);
        }

        // The installation's wrapped keys unwrap to their plain keys; config 1 (32-byte key, 256-bit block, random IV).
        [Fact]
        public void Config1_WithTheUnwrappedWebKey_RoundTrips()
        {
            Type[] tripleDes = { typeof(TripleDESCryptoServiceProvider) };
            // Both wrapped keys unwrap with TripleDES, and the web key then keys config 1.
            string key = DataSafeFunction.Decrypt(Scenes.AesKey, new[] { "DSPW_PLACEHOLDER" }, tripleDes, true);
            Assert.Equal("WukongWebKey-0123456789abcdefghi", key);
            Assert.Equal("WukongRecordKey-0123456789abcdef", DataSafeFunction.Decrypt(Scenes.RecordKey, new[] { "<DATA_SAFE_PASSWORD>" }, tripleDes, true));
            AES.AESConfig config = new AES.AESConfig();
            config.UseConfig1(key);

            string first = AES.Encrypt(Text, config), second = AES.Encrypt(Text, config);

            // Two encryptions of the same text must differ, so each call has to draw its own IV.
            Assert.NotEqual(first, second);
            Assert.Equal(0, Convert.FromBase64String(first).Length % 32);
            Assert.Equal(Text, AES.Decrypt(first, config));
            // Decrypt must cope with each + turned into a space, as happens to base64 after form
            // or query decoding.
            Assert.Equal(Text, AES.Decrypt(second.Replace('+', ' '), config));
        }

        // Config 2 (the default): a key derived from the password, a fixed IV, 128-bit block.
        [Fact]
        public void Config2_DerivesTheKeyFromThePassword()
        {
            AES.AESConfig config = new AES.AESConfig { Password = "lesson" };
            AES.AESConfig other = new AES.AESConfig { Password = "lessons" };

            string cipher = AES.Encrypt(Text, config);

            // One password gives repeatable output, and a single extra letter in the password
            // changes the ciphertext.
            Assert.Equal(cipher, AES.Encrypt(Text, config));
            Assert.NotEqual(cipher, AES.Encrypt(Text, other));
            Assert.Equal(0, Convert.FromBase64String(cipher).Length % 16);
            Assert.Equal(Text, AES.Decrypt(cipher.Replace('+', ' '), config));
        }
    }
}
