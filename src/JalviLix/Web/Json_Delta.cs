/*
 * Sends licence-key and server-state requests for a product and turns the replies into typed
 * UnityEvents. SendLicenseKey and CheckServerState build request objects tagged with LICENSE or
 * STATE and pass them to the inherited CreateProcessCoroutine. Convert picks the reply class from
 * the id, and Awake subscribes OnDeltaResponse to the inherited OnResponse event. That handler
 * then raises OnDELTA_Response with a success flag, the code and the parsed deadline, or
 * OnSTATE_Response with the review flag.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Globalization;
using BelteMex.Network;

namespace JalviLix.Web
{
    public class Json_Delta : JsonOperation
    {
        /// <summary>
        /// Members count from 0 (NoUse 0, Approved 1, TrialVersion 2, up to
        /// ExceedTrailExpirationDate 7), and a licence reply's code is read into this type, so
        /// reordering or inserting members changes which answer a number means.
        /// </summary>
        public enum DELTA_Response_CODE
        {
            NoUse,
            Approved,
            TrialVersion,
            InsufficientInputData,
            IncorrectLicenseKey,
            ExceedTheDeviceAmount,
            ExceedExpirationDate,
            ExceedTrailExpirationDate,
        }

        [System.Serializable]
        public class DELTA_ResponseEvent : UnityEvent<bool, DELTA_Response_CODE, object>
        { }
        [System.Serializable]
        public class STATE_ResponseEvent : UnityEvent<bool>
        { }

        // action ids and response ids of the licence server's requests
        internal const int LICENSE = 100;
        internal const int STATE = 101;

        public DELTA_ResponseEvent OnDELTA_Response;
        public STATE_ResponseEvent OnSTATE_Response;

        /// <summary>
        /// Sends a licence key; an empty key asks for the trial.
        /// </summary>
        public void SendLicenseKey(string key, string productName)
        {
            WebLicenseKey requestData = new WebLicenseKey();
            requestData.Key = key;
            requestData.Product = productName;
            // The request goes in the GET slot, the POST slot or both, according to the inherited
            // GET and POST flags; a slot whose flag is false gets null.
            CreateProcessCoroutine(
                GET ? requestData : null,
                POST ? requestData : null,
                true);
        }

        public void CheckServerState(string productName)
        {
            WebServerState requestData = new WebServerState();
            requestData.Product = productName;
            CreateProcessCoroutine(
                GET ? requestData : null,
                POST ? requestData : null,
                true);
        }

        public override void OnCreateMapping()
        {
            base.OnCreateMapping();
            AddMapping("delta_license", LICENSE);
            AddMapping("delta_state", STATE);
        }

        public override WebResponseData Convert(string json, int id)
        {
            switch (id)
            {
                case LICENSE:
                    return JsonUtility.FromJson<WebResponseLicense>(json);
                case STATE:
                    return JsonUtility.FromJson<WebResponseState>(json);
                default:
                    // Ids other than LICENSE and STATE go to the base Convert, so the base's own
                    // replies still convert.
                    return base.Convert(json, id);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            OnResponse.AddListener(OnDeltaResponse);
        }

        private void OnDeltaResponse(WebResponseData response)
        {
            WebResponseLicense license = response as WebResponseLicense;
            if (license != null)
            {
                // Only Approved and TrialVersion count as success; every other code, NoUse
                // included, yields false and a null third argument.
                bool success = license.code == DELTA_Response_CODE.Approved || license.code == DELTA_Response_CODE.TrialVersion;
                DateTime deadline = DateTime.MinValue;
                // The deadline is parsed only on success and must be exactly eight digits as
                // yyyyMMdd; a missing, empty or differently formatted value raises OnError with
                // RESPONSE and returns without raising OnDELTA_Response.
                if (success && !DateTime.TryParseExact(license.deadline, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out deadline))
                {
                    OnError.Invoke((int)WebErrorType.RESPONSE);
                    return;
                }
                // The third argument is the boxed DateTime at midnight on success, else null.
                OnDELTA_Response.Invoke(success, license.code, success ? (object)deadline : null);
            }
            // The two reply classes are unrelated, so at most one of these branches runs; other
            // reply types pass through both unnoticed.
            WebResponseState state = response as WebResponseState;
            if (state != null)
            {
                OnSTATE_Response.Invoke(state.review);
            }
        }
    }

    #region Request And Response Object Class

    [System.Serializable]
    public class WebLicenseKey : WebRequestData
    {
        [SerializeField]
        private string key;

        [SerializeField]
        private string product;

        public WebLicenseKey() : base(Json_Delta.LICENSE, Json_Delta.LICENSE)
        {
        }

        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        public string Product
        {
            get { return product; }
            set { product = value; }
        }
    }

    [System.Serializable]
    public class WebServerState : WebRequestData
    {
        [SerializeField]
        private string product;

        public WebServerState() : base(Json_Delta.STATE, Json_Delta.STATE)
        {
        }

        public string Product
        {
            get { return product; }
            set { product = value; }
        }
    }

    [System.Serializable]
    public class WebResponseLicense : WebResponseData
    {
        public Json_Delta.DELTA_Response_CODE code;
        // yyyyMMdd, for Approved and TrialVersion
        public string deadline;
        public WebResponseLicense() : base(Json_Delta.LICENSE)
        {
        }
    }

    [System.Serializable]
    public class WebResponseState : WebResponseData
    {
        // true while the app is in review
        public bool review;
        public WebResponseState() : base(Json_Delta.STATE)
        {
        }
    }
    #endregion
}
