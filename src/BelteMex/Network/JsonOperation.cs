/*
 * Unity component that sends login, logout and register requests to a web server with WWW and
 * reports parsed replies through UnityEvents. Awake fills the static tables that map action names
 * to ids and sets up an AES config whose password comes from AES_KEY. Each request object is
 * serialized with JsonUtility, then placed in the query string and/or the POST body according to
 * the GET and POST modes. The CreateProcess coroutine waits for the reply, decrypts it if
 * Encrypted is set, and parses it into the response type named by the request's ResponseID. It
 * then stamps the request's ActionID on the response and raises OnResponse, or raises OnError with
 * a WebErrorType code. The mapping tables are static and shared by every instance and by the
 * request classes, so some instance must have run Awake before any request object is created.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Common.Cryptography;
using BelteMex.PropertyDrawerLib;

namespace BelteMex.Network
{
    [System.Serializable]
    public class WebResponseEvent : UnityEvent<WebResponseData>
    { }
    [System.Serializable]
    public class WebErrorEvent : UnityEvent<int>
    { }

    public class JsonOperation : MonoBehaviour
    {
        // AES_KEY Decrypt
        private const string dspw = "DSPW_PLACEHOLDER";

        // set the url
        public string URL;

        // set the folder we wan to form.
        public string SubFolder = string.Empty;

        // set the post mode
        public Json_POST_Mode POST_Mode;

        /// <summary>
        /// When set, the request object is added to the URL as described by GET_Mode. The GET_Mode
        /// switch still runs when this is false, and an unknown mode still aborts the request.
        /// </summary>
        [Header("Http GET")]
        public bool GET = false;
        // set the get mode
        public Json_GET_Mode GET_Mode;
        /// <summary>
        /// When false, every POST mode sends a plain GET to the same URL, and postData is ignored.
        /// </summary>
        [Header("Http POST")]
        public bool POST = true;

        /// <summary>
        /// Wait limit measured with realtimeSinceStartup, so it is unaffected by Time.timeScale.
        /// </summary>
        public bool UseTimeOut = false;

        /// <summary>
        /// Seconds to wait before giving up, used only while UseTimeOut is set.
        /// </summary>
        public float TimeOutValue;

        // if the token encrpt/decrypt is open.
        public string AES_KEY;
        // set the token name
        public string TokenName = "token";

        public string GET_TokenName = "token";

        /// <summary>
        /// Set when the coroutine aborts over bad settings or JSON; those aborts do not raise
        /// OnError.
        /// </summary>
        public string ErrorMessage = string.Empty;

        /// <summary>
        /// Controls AES for the outgoing token in the ByToken and ByRawData modes and for
        /// decrypting every reply.
        /// </summary>
        public bool Encrypted = true;

        /// <summary>
        /// Receives the parsed reply with ActionID already copied from the request.
        /// </summary>
        public WebResponseEvent OnResponse;
        /// <summary>
        /// Receives a WebErrorType value cast to int: TIMEOUT, CONNECT or RESPONSE.
        /// </summary>
        public WebErrorEvent OnError;

        /// <summary>
        /// AES settings
        /// </summary>
        private AES.AESConfig aesCfg;

        /// <summary>
        /// Action name to id. Static, so every JsonOperation and every WebRequestData share it, and
        /// each Awake rebuilds it.
        /// </summary>
        private static Dictionary<string, int> actionID;

        /// <summary>
        /// Id to action name, the reverse of actionID, used when a request object is constructed.
        /// </summary>
        private static Dictionary<int, string> actionIDUnmap;

        /// <summary>
        /// When GET and POST are both on, the same object goes to both channels. main_post true
        /// lets the POST copy decide the response type.
        /// </summary>
        public void Login(string username, string password)
        {
            WebLogin requestData = new WebLogin();
            requestData.Username = username;
            requestData.Password = password;
            CreateProcessCoroutine(
                GET ? requestData : null,
                POST ? requestData : null,
                true);
        }

        public void LogOut()
        {
            WebLogout requestData = new WebLogout();
            CreateProcessCoroutine(
                GET ? requestData : null,
                POST ? requestData : null,
                true);
        }

        public void Register(string username, string password, string email)
        {
            WebRegister requestData = new WebRegister();
            requestData.Username = username;
            requestData.Password = password;
            requestData.EMail = email;
            CreateProcessCoroutine(
                GET ? requestData : null,
                POST ? requestData : null,
                true);
        }

        /// <summary>
        /// Replaces both tables with new empty ones before filling them. An override has to do the
        /// same, or call this base method, before AddMapping, or AddMapping will hit null tables.
        /// </summary>
        public virtual void OnCreateMapping()
        {
            actionID = new Dictionary<string, int>();
            actionIDUnmap = new Dictionary<int, string>();
            AddMapping("unity_none", (int)WebRequestAction.NONE);
            AddMapping("unity_login", (int)WebRequestAction.LOGIN);
            AddMapping("unity_logout", (int)WebRequestAction.LOGOUT);
            AddMapping("unity_register", (int)WebRequestAction.REGISTER);
        }

        /// <summary>
        /// Picks the concrete reply class from the request's ResponseID; unknown ids fall back to
        /// the base WebResponseData. Override this to parse more reply types.
        /// </summary>
        public virtual WebResponseData Convert(string json, int id)
        {
            switch ((WebResponseAction)id)
            {
                case WebResponseAction.SIMPLE:
                    return JsonUtility.FromJson<WebResponseSimple>(json);
                case WebResponseAction.NONE:
                default:
                    return JsonUtility.FromJson<WebResponseData>(json);
            }
        }

        /// <summary>
        /// Mapping comes first so request objects built afterwards can resolve their action names.
        /// The AESConfig constructor applies its second preset, and UseConfig1 then switches to a
        /// raw key, a random IV and a 256-bit block.
        /// </summary>
        protected virtual void Awake()
        {
            OnCreateMapping();
            aesCfg = new AES.AESConfig();
            aesCfg.UseConfig1(DataSafeFunction.Decrypt(AES_KEY, new string[] { dspw }, new Type[] { typeof(TripleDESCryptoServiceProvider) }, true));
        }

        /// <summary>
        /// Indexer assignment, so a repeated name or id overwrites the earlier entry. Remapping an
        /// id to a new name leaves the old name still pointing at it.
        /// </summary>
        protected static void AddMapping(string strID, int intID)
        {
            actionID[strID] = intID;
            actionIDUnmap[intID] = strID;
        }

        /// <summary>
        /// Returns -1 for a name that is not in the table; a null name throws from
        /// Dictionary.TryGetValue.
        /// </summary>
        public static int Map(string action)
        {
            int id;
            if (actionID.TryGetValue(action, out id))
            {
                return id;
            }
            return -1;
        }

        /// <summary>
        /// Returns an empty string for an unknown id.
        /// </summary>
        public static string UnMap(int actionID)
        {
            string result;
            if (actionIDUnmap.TryGetValue(actionID, out result))
            {
                return result;
            }
            return string.Empty;
        }

        /// <summary>
        /// JsonUtility writes public and [SerializeField] fields, so a login becomes action,
        /// username and password in the JSON. The ids held in the base class are left out. With
        /// encryption the text becomes Base64 ciphertext; with escaping it becomes URL-safe. Any
        /// exception yields an empty string, and the request is still sent with that empty value.
        /// </summary>
        private string ToToken(WebRequestDataBase data, bool do_escape, bool encrypted)
        {
            try
            {
                string jsonString = JsonUtility.ToJson(data);
                string result = encrypted ? AES.Encrypt(jsonString, aesCfg) : jsonString;
                return do_escape ? WWW.EscapeURL(result) : result;
            }
            catch (Exception exp)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns null if Base64 decoding, decryption or parsing fails; CreateProcess reports that
        /// as a RESPONSE error.
        /// </summary>
        private WebResponseData FromToken(string encryptedToken, int id)
        {
            try
            {
                string encodedToken = encryptedToken;
                string jsonString = Encrypted ? AES.Decrypt(encodedToken, aesCfg) : encodedToken;
                return Convert(jsonString, id);
            }
            catch (Exception exp)
            {
                return null;
            }
        }

        /// <summary>
        /// URL, SubFolder and TokenName are captured when the request starts, so later edits affect
        /// only new requests. The coroutine belongs to this behaviour and stops if its GameObject
        /// is deactivated or the behaviour is destroyed.
        /// </summary>
        protected void CreateProcessCoroutine(WebRequestDataBase urlData, WebRequestDataBase postData, bool main_post)
        {
            StartCoroutine(CreateProcess(urlData, postData, URL, SubFolder, TokenName, main_post));
        }

        /// <summary>
        /// Runs in order: build the query suffix, build the WWW for the chosen POST mode, wait,
        /// check for a transport error, then parse the reply and raise an event. The final URL is
        /// url + subFolder + add, joined with no separator.
        /// </summary>
        protected IEnumerator CreateProcess(WebRequestDataBase urlData, WebRequestDataBase postData, string url, string subFolder, string tokeName, bool main_post)
        {
            WWW www = null;
            String add = string.Empty;
            switch (GET_Mode)
            {
                case Json_GET_Mode.ByToken:
                    if (GET)
                    {
                        string requstToken = ToToken(urlData, true, Encrypted);
                        // Produces "?token=<escaped>" with the configured token name.
                        add = "?" + tokeName + "=" + requstToken;
                    }
                    break;
                case Json_GET_Mode.ByCollection:
                    if (GET)
                    {
                        // Serializes the request as plain JSON and parses it back into a
                        // dictionary, so each top-level field can be sent as its own query
                        // parameter. Nested lists and objects are sent as JSON text.
                        JSON_CollectionParser parser = new JSON_CollectionParser(1000);
                        string jsonString = ToToken(urlData, false, false);
                        object result;
                        if (!parser.JsonDecode(jsonString, out result))
                        {
                            ErrorMessage = "Incorrect json format";
                            yield break;
                        }
                        Dictionary<string, object> dic = result as Dictionary<string, object>;
                        if (dic == null)
                        {
                            ErrorMessage = "Incorrect json data";
                            yield break;
                        }
                        // cnt tracks the last entry so no trailing '&' is added. Example:
                        // {"action":"unity_login","username":"a"} gives
                        // "?action=unity_login&username=a".
                        add = "?";
                        int cnt = 0;
                        JSON_CollectionBuilder builder = null;
                        foreach (KeyValuePair<string, object> item in dic)
                        {
                            ++cnt;
                            string val = string.Empty;
                            object obj = item.Value;
                            if (obj is IList)
                            {
                                if (builder == null)
                                {
                                    builder = new JSON_CollectionBuilder(1000);
                                }
                                builder.JsonEncode(obj, out val);
                            }
                            else if (obj is Dictionary<string, object>)
                            {
                                if (builder == null)
                                {
                                    builder = new JSON_CollectionBuilder(1000);
                                }
                                builder.JsonEncode(obj, out val);
                            }
                            else
                            {
                                val = obj.ToString();
                            }
                            if (cnt == dic.Count)
                            {
                                add += item.Key + "=" + WWW.EscapeURL(val);
                            }
                            else
                            {
                                add += item.Key + "=" + WWW.EscapeURL(val) + "&";
                            }
                        }
                    }
                    break;
                default:
                    ErrorMessage = "Incorrect settings";
                    yield break;
            }
            switch (POST_Mode)
            {
                case Json_POST_Mode.ByToken:
                    if (POST)
                    {
                        // Not URL-escaped here, because WWWForm encodes its own field values.
                        string requstToken = ToToken(postData, false, Encrypted);

                        WWWForm form = new WWWForm();
                        form.AddField(tokeName, requstToken);
                        www = new WWW(url + subFolder + add, form);
                    }
                    else
                    {
                        www = new WWW(url + subFolder + add);
                    }
                    break;
                case Json_POST_Mode.ByWWWForm:
                    if (POST)
                    {
                        // Sends each top-level JSON field as its own form field; lists and nested
                        // objects are sent as JSON text.
                        string jsonString = ToToken(postData, false, false);
                        JSON_CollectionParser parser = new JSON_CollectionParser(1000);
                        object result;
                        if (!parser.JsonDecode(jsonString, out result))
                        {
                            ErrorMessage = "Incorrect json format";
                            Debug.Log("Incorrect json format");
                            yield break;
                        }
                        Dictionary<string, object> dic = result as Dictionary<string, object>;
                        if (dic == null)
                        {
                            ErrorMessage = "Incorrect json data";
                            Debug.Log("Incorrect json data");
                            yield break;
                        }
                        WWWForm form = new WWWForm();
                        JSON_CollectionBuilder builder = null;
                        foreach (KeyValuePair<string, object> item in dic)
                        {
                            string val = string.Empty;
                            object obj = item.Value;
                            if (obj is IList)
                            {
                                if (builder == null)
                                {
                                    builder = new JSON_CollectionBuilder(1000);
                                }
                                builder.JsonEncode(obj, out val);
                            }
                            else if (obj is Dictionary<string, object>)
                            {
                                if (builder == null)
                                {
                                    builder = new JSON_CollectionBuilder(1000);
                                }
                                builder.JsonEncode(obj, out val);
                            }
                            else
                            {
                                val = obj.ToString();
                            }
                            form.AddField(item.Key, val);
                        }
                        www = new WWW(url + subFolder + add, form);
                    }
                    else
                    {
                        www = new WWW(url + subFolder + add);
                    }
                    break;
                case Json_POST_Mode.ByRawData:
                    if (POST)
                    {
                        // The body is the JSON, or its Base64 ciphertext when Encrypted is set,
                        // sent as UTF-8 bytes with a JSON content type.
                        string str1 = ToToken(postData, false, Encrypted);
                        var encoding = new System.Text.UTF8Encoding();
                        Dictionary<string, string> postHeader = new Dictionary<string, string>();
                        postHeader.Add("Content-Type", "text/json");
                        postHeader.Add("Content-Length", str1.Length.ToString());
                        www = new WWW(url + subFolder + add, encoding.GetBytes(str1), postHeader);
                    }
                    else
                    {
                        www = new WWW(url + subFolder + add);
                    }
                    break;
                default:
                    ErrorMessage = "Incorrect settings";
                    yield break;
            }

            // Checks once per frame until the request finishes or the deadline passes; on expiry
            // the WWW is disposed and TIMEOUT is reported. Without a timeout, yielding the WWW
            // resumes the coroutine once it is done.
            if (UseTimeOut)
            {
                float endTime = Time.realtimeSinceStartup + TimeOutValue;
                while ((!www.isDone) && (Time.realtimeSinceStartup < endTime))
                {
                    yield return new WaitForEndOfFrame();
                }
                if (!www.isDone)
                {
                    www.Dispose();
                    OnError.Invoke((int)WebErrorType.TIMEOUT);
                    yield break;
                }
            }
            else
            {
                yield return www;
            }

            // A transport error reports CONNECT, and the body is not parsed.
            if (!String.IsNullOrEmpty(www.error))
            {
                OnError.Invoke((int)WebErrorType.CONNECT);
                yield break;
            }
            else
            {
                String responseToken = www.text;
                WebRequestDataBase data = null;
                // Picks the request that decides the reply type: postData by default, replaced by
                // urlData when there is no POST data or main_post is false. At least one channel
                // must be on with data, otherwise data is still null at the next step.
                if (POST && postData != null)
                {
                    data = postData;
                }
                if (GET && urlData != null)
                {
                    if (data == null || !main_post)
                    {
                        data = urlData;
                    }
                }
                // ActionID comes from the request because response objects do not read it from the
                // reply JSON.
                WebResponseData response = FromToken(responseToken, data.ResponseID);
                if (response != null)
                {
                    response.setActionID(data.ActionID);
                }
                else
                {
                    OnError.Invoke((int)WebErrorType.RESPONSE);
                    yield break;
                }
                OnResponse.Invoke(response);
            }
            yield break;
        }
    }

    #region Request And Response Object Class

    /// <summary>
    /// Holds the action id and response id. They are protected fields without [SerializeField], so
    /// JsonUtility leaves them out of the request JSON.
    /// </summary>
    [System.Serializable]
    public class WebRequestDataBase
    {
        protected int actionID;
        protected int responseID;
        /// <summary>
        /// Leaves both ids at 0, which selects the NONE reply type in Convert.
        /// </summary>
        public WebRequestDataBase()
        { }
        protected WebRequestDataBase(int actionID, int responseID)
        {
            this.actionID = actionID;
            this.responseID = responseID;
        }
        /// <summary>
        /// Virtual so that subclasses can derive the id from other state.
        /// </summary>
        public virtual int ActionID
        {
            get
            {
                return actionID;
            }
        }
        public int ResponseID
        {
            get
            {
                return responseID;
            }
        }
    }

    /// <summary>
    /// Keeps the action as a serialized name, so the JSON carries it as "action". ActionID looks
    /// the name back up and gives -1 when the table lacks it.
    /// </summary>
    [System.Serializable]
    public class WebRequestData : WebRequestDataBase
    {
        [SerializeField]
        protected string action;

        public WebRequestData()
        { }
        protected WebRequestData(int actionID, int responseID) : base(actionID, responseID)
        {
            // Needs the static tables to exist, so a JsonOperation must have run Awake first; an
            // unmapped id stores an empty name.
            this.action = JsonOperation.UnMap(actionID);
        }
        public override int ActionID
        {
            get
            {
                return JsonOperation.Map(this.action);
            }
        }
    }

    /// <summary>
    /// Base reply. Its private fields are not filled by JsonUtility: responseID comes from the
    /// subclass constructor, and actionID is set by CreateProcess after parsing.
    /// </summary>
    [System.Serializable]
    public class WebResponseData
    {
        private int actionID;
        private int responseID;
        public WebResponseData()
        {
            responseID = 0;
        }
        protected WebResponseData(int responseID)
        {
            this.responseID = responseID;
        }
        public int ActionID
        {
            get { return actionID; }
        }
        internal void setActionID(int id)
        {
            actionID = id;
        }
        public int ResponseID
        {
            get { return responseID; }
        }
    }

    /// <summary>
    /// Login request using the LOGIN action and the SIMPLE reply type; username and password go
    /// into the JSON.
    /// </summary>
    [System.Serializable]
    public class WebLogin : WebRequestData
    {
        [SerializeField]
        private string username;

        [SerializeField]
        private string password;

        public WebLogin() : base((int)WebRequestAction.LOGIN, (int)WebResponseAction.SIMPLE)
        {
        }

        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }
    }

    /// <summary>
    /// Logout request whose JSON carries only the action name.
    /// </summary>
    [System.Serializable]
    public class WebLogout : WebRequestData
    {
        public WebLogout() : base((int)WebRequestAction.LOGOUT, (int)WebResponseAction.SIMPLE)
        {
        }
    }

    /// <summary>
    /// Register request using the REGISTER action and the SIMPLE reply type, carrying username,
    /// password and email.
    /// </summary>
    [System.Serializable]
    public class WebRegister : WebRequestData
    {
        [SerializeField]
        private string username;

        [SerializeField]
        private string password;

        [SerializeField]
        private string email;

        public WebRegister() : base((int)WebRequestAction.REGISTER, (int)WebResponseAction.SIMPLE)
        {
        }

        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        public string EMail
        {
            get { return email; }
            set
            {
                // An address that does not match leaves the previous value, null at first, without
                // any error; a null value throws from Regex.IsMatch.
                if (WebRegex.MailRegex.IsMatch(value))
                {
                    email = value;
                }
            }
        }
    }

    /// <summary>
    /// SIMPLE reply; JsonUtility fills the public result field from the reply's "result" key.
    /// </summary>
    [System.Serializable]
    public class WebResponseSimple : WebResponseData
    {
        public string result;
        public WebResponseSimple() : base((int)WebResponseAction.SIMPLE)
        {
        }
    }
    #endregion
    /// <summary>
    /// Builds the address pattern on first use and reuses it afterwards. The pattern accepts a
    /// local part of word characters, '-' and '.'. The domain is either dotted labels or a
    /// bracketed three-octet numeric prefix, followed by 2 to 4 letters or 1 to 3 digits and an
    /// optional closing bracket.
    /// </summary>
    public static class WebRegex
    {
        private static System.Text.RegularExpressions.Regex mailRegex;
        public static System.Text.RegularExpressions.Regex MailRegex
        {
            get
            {
                if (mailRegex == null)
                {
                    mailRegex = new System.Text.RegularExpressions.Regex(@"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
                }
                return mailRegex;
            }
        }
    }
}
