/*
 * A Unity component that gates the app behind a license check run as coroutines. UI buttons and
 * web callbacks write one shared ActionFlag, and each coroutine waits on Func_Step_* predicates
 * over that flag before reading it. A successful check is saved to an encrypted file holding the
 * key, the deadline and the save time; later launches reuse that file to re-check without asking
 * the user. Awake must build the AES config before any record is read or written, and Start then
 * skips validation, runs the iOS flow or runs the general flow. The UI must call Continue() after
 * NoticeResume and after QR scans, or the flows stay paused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using JalviLix.Web;
using DELTA;
using Common;
using System.IO;
using QRCode;
using System.Globalization;
using Common.Cryptography;
using BelteMex.PropertyDrawerLib;

namespace DELTA
{
    /// <summary>
    /// Drives the license dialogs purely through events (OnEvent, NoticeWaiting, NoticeResume, the
    /// QR events), so the scene supplies all visuals and reports back through OK, Cancel,
    /// UseLicenseKey, UseExpiration and Continue.
    /// </summary>
    public class ValidateController : MonoBehaviour
    {

        /// <summary>
        /// Serializable so it can be wired in the Inspector; OnQR_Code_Finish uses it to report
        /// whether the scan should be acted on.
        /// </summary>
        [Serializable]
        public class BooleanUnityEvent : UnityEvent<bool>
        {
        }

        /// <summary>
        /// Carries which dialog to show, the server response code (NoUse when no server code
        /// applies) and which buttons the box needs.
        /// </summary>
        [Serializable]
        public class ActionEvent : UnityEvent<ActionType, Json_Delta.DELTA_Response_CODE, MessageBoxType>
        {

        }

        /// <summary>
        /// Serialized with JsonUtility and then AES-encrypted into RecordFileName; an empty
        /// KeyLicense marks a record made through the expiration path rather than a scanned key.
        /// </summary>
        [Serializable]
        public class Record
        {
            public string KeyLicense;
            /// <summary>
            /// Stored with time_fmt (date only), so reloading it loses the time of day.
            /// </summary>
            public string DeadLine;
            /// <summary>
            /// Stored with time_fmt2; the start flows quit if this lies later than the current
            /// clock.
            /// </summary>
            public string LastWriteFileTime;
        }

        public enum ActionType
        {
            OnShowQRCodeButton,
            OnShowExpirationButton,
            OnShowCantConnectWebite,
            OnShowLicenseKeyError,
            OnShowLicenseKeyOK,
            OnShowDataError,
        }
        /// <summary>
        /// The single state the coroutines poll. Every wait first sets it to None, so only a button
        /// press or callback that comes after the wait begins can satisfy the predicate.
        /// </summary>
        public enum ControlFlag
        {
            None,
            UseLicenseKey,
            UseExpiration,
            ConnectResponse,
            ConnectDataError,
            ConnectError,
            OKButton,
            CancelButton,
        }

        /// <summary>
        /// OK boxes are awaited with Func_Step_OK and OKCancel boxes with Func_Step_OKCancel.
        /// </summary>
        public enum MessageBoxType
        {
            None,
            OK,
            OKCancel
        }

        /** Web傳遞資料的控制器 */
        [Tooltip("Web傳遞資料的控制器")]
        public Json_Delta Web;

        /** 產品名稱，e.g. 悟空小學堂 */
        [Tooltip("產品名稱，e.g. 悟空小學堂")]
        public string ProductName;

        /** 自動開始 */
        [Tooltip("自動開始")]
        public bool AutoStart;

        /** QRCode 控制器 */
        [Tooltip("QRCode 控制器")]
        public QRCodeDecodeController QRCodeController;

        /** 發生事件做的對應處理，請參考ActionType的內容 */
        [Tooltip("發生事件做的對應處理，請參考ActionType的內容")]
        public ActionEvent OnEvent;

        /** 啟用等待中的動畫 */
        [Tooltip("啟用等待中的動畫")]
        public UnityEvent NoticeWaiting;

        /** 通知恢復等待，當訊息動畫結束後需要呼叫Continue()來通知程式繼續運行 */
        [Tooltip("通知恢復等待，當訊息動畫結束後需要呼叫Continue()來通知程式繼續運行")]
        public UnityEvent NoticeResume;

        /** 通知開啟QR Code的掃瞄畫面 */
        [Tooltip("通知開啟QR Code的掃瞄畫面")]
        public UnityEvent OnQR_Code_Reset;

        /** 通知QR Code已經掃描完畢，當訊息動畫結束後需要呼叫Continue()來通知程式繼續運行 */
        [Tooltip("通知QR Code已經掃描完畢，當訊息動畫結束後需要呼叫Continue()來通知程式繼續運行")]
        public BooleanUnityEvent OnQR_Code_Finish;

        /// <summary>
        /// Invoked when a flow reaches its end, including after some Application.Quit calls, and
        /// directly by Start when PassValidate is set.
        /// </summary>
        public UnityEvent Valid_Finish;

        /** 控制旗標 */
        [Tooltip("控制旗標")]
        public ControlFlag ActionFlag;

        /** QR Code序號 */
        [Tooltip("QR Code序號")]
        public string LicenseKeyToUse;

        /// <summary>
        /// Filled from the server response message on Approved or TrialVersion and then written to
        /// the record.
        /// </summary>
        public DateTime DeadLine;

        /** 資料錯誤的原因 */
        [Tooltip("資料錯誤的原因")]
        public string DataErrorReason;
        
        /// <summary>
        /// Pause gate: a flow clears it, raises an event, and waits until Continue() sets it again.
        /// </summary>
        private bool bContinue;
        /// <summary>
        /// 暫時決定是否要中斷QRCode的動作
        /// </summary>
        private bool QRCodeFinishContinue = true;

        /// <summary>
        /// m_RsponseSuccess, m_RsponseCode and m_RsponseMessage hold the last On_DELTA_Response
        /// values; only the code and message are read after the Func_Step_B wait.
        /// </summary>
        private bool m_RsponseSuccess;
        /// <summary>
        /// Set by On_STATE_Response; in the iOS flow a true value ends validation before any
        /// license request and is copied into ValiateIsIncorrect.
        /// </summary>
        private bool m_ascoolascucumber;
        private Json_Delta.DELTA_Response_CODE m_RsponseCode;
        private object m_RsponseMessage;

        /// <summary>
        /// Passed as the password list to DataSafeFunction.Decrypt when Awake decodes Key.
        /// </summary>
        private const string dspw = "<DATA_SAFE_PASSWORD>";

        /// <summary>
        /// Stored under FileDirectory; SaveRecord overwrites it and LoadRecord reads it.
        /// </summary>
        private const string RecordFileName = "Record.dat";

        /** 序列化Record時所用的Key */
        public string Key;

        /// <summary>
        /// Built once in Awake; SaveRecord and LoadRecord depend on it being ready.
        /// </summary>
        AES.AESConfig aesCfg;
        
        /// <summary>
        /// WaitUntil predicate for the pause gate.
        /// </summary>
        private bool Func_Continue()
        {
            return bContinue;
        }

        /// <summary>
        /// Called by the UI after a message or QR animation ends, releasing whichever flow is
        /// waiting on Func_Continue.
        /// </summary>
        public void Continue()
        {
            bContinue = true;
        }

        /// <summary>
        /// Static so other code can read the outcome; set from PassValidate in Start and from the
        /// server state in the iOS flow.
        /// </summary>
        public static bool ValiateIsIncorrect = false;

        /// <summary>
        /// 測試QR Code所掃描出來的結果
        /// </summary>
        /// <param name="dataText"></param>
        public void TestQRScanFinished(string dataText)
        {
            // Always reports true, unlike qrScanFinished. The event fires before LicenseKeyToUse
            // changes, so listeners that read the key during the invoke still see the previous
            // value.
            OnQR_Code_Finish.Invoke(true);
            LicenseKeyToUse = dataText;
        }

        /// <summary>
        /// 當QR Code掃描試完成
        /// </summary>
        /// <param name="dataText"></param>
        private void qrScanFinished(string dataText)
        {
            // Passes QRCodeFinishContinue, which the flows set to false after a cancel, so the UI
            // can tell a scan that arrives after cancelling.
            OnQR_Code_Finish.Invoke(QRCodeFinishContinue);
            LicenseKeyToUse = dataText;
        }

        public void OK()
        {
            // Satisfies Func_Step_OK and Func_Step_OKCancel, and is also how the retry gotos are
            // reached.
            ActionFlag = ControlFlag.OKButton;
        }

        public void Cancel()
        {
            // Besides answering OKCancel boxes, a Cancel pressed during the QR pause is checked
            // after Continue() and abandons the scan.
            ActionFlag = ControlFlag.CancelButton;
        }

        public void UseLicenseKey()
        {
            ActionFlag = ControlFlag.UseLicenseKey;
        }

        public void UseExpiration()
        {
            ActionFlag = ControlFlag.UseExpiration;
        }


        /// <summary>
        /// Codes 2 and 3 count as connection errors, which offer a retry; any other code, e.g. 1,
        /// becomes a data error with reason "Response data", which the flows end with
        /// Application.Quit after OK.
        /// </summary>
        public void OnWebError(int code)
        {
            if (code == 2 || code == 3)
            {                

                ActionFlag = ControlFlag.ConnectError;
            }
            else
            {
                DataErrorReason = "Response data";
                ActionFlag = ControlFlag.ConnectDataError;
            }
        }

        /// <summary>
        /// Stores the values before setting the flag, so they are in place when Func_Step_B turns
        /// true.
        /// </summary>
        public void On_DELTA_Response(bool success,Json_Delta.DELTA_Response_CODE code, object message)
        {
            m_RsponseSuccess = success;
            m_RsponseCode = code;
            m_RsponseMessage = message;
            ActionFlag = ControlFlag.ConnectResponse;
        }

        /// <summary>
        /// Stores the state before raising waitCheckServerState, which ends the
        /// _waitCheckServerState wait in the iOS flow.
        /// </summary>
        public void On_STATE_Response(bool ascoolascucumber)
        {
            m_ascoolascucumber = ascoolascucumber;
            waitCheckServerState = true;
        }        

        bool Func_Step_A()
        {
            // Menu wait: either the QR-key button or the expiration button.
            return ActionFlag == ControlFlag.UseExpiration || ActionFlag == ControlFlag.UseLicenseKey;
        }

        bool Func_Step_B()
        {
            // True for any outcome of a web request: a response, a connection error or a data
            // error.
            return ActionFlag == ControlFlag.ConnectResponse || ActionFlag == ControlFlag.ConnectError || ActionFlag == ControlFlag.ConnectDataError;
        }

        bool Func_Step_C()
        {
            // Used by DoUserValiate, which offers only the QR-key path.
            return ActionFlag == ControlFlag.UseLicenseKey;
        }

        bool Func_Step_OK()
        {
            return ActionFlag == ControlFlag.OKButton;
        }

        bool Func_Step_OKCancel()
        {
            return ActionFlag == ControlFlag.OKButton || ActionFlag == ControlFlag.CancelButton;
        }

        // Use this for initialization
        void Awake()
        {
            // Awake runs before Start, so the AES config exists before the start flows load the
            // record.
            aesCfg = new AES.AESConfig();
            // Key is decrypted with dspw and the TripleDES provider type, and the result
            // configures the AES settings for the record file.
            aesCfg.UseConfig1(DataSafeFunction.Decrypt(Key, new string[] { dspw }, new Type[] { typeof(System.Security.Cryptography.TripleDESCryptoServiceProvider) }, true));

            if (QRCodeController != null)
            {
                // Routes real scans through qrScanFinished so the key lands in LicenseKeyToUse.
                QRCodeController.onQRScanFinished += qrScanFinished;
            }
        }

        public void Test1()
        {
            // Writes a record with today as deadline and no LastWriteFileTime; TimeParser2 then
            // yields DateTime.MinValue, so the clock check on the next start passes.
            SaveRecord(RecordFileName, new Record()
            {
                KeyLicense = "ABCD",
                DeadLine = TimeToString(DateTime.Now)
            });
        }

        /// <summary>
        /// Date-only format; TimeParser and TimeToString round-trip through it to compare whole
        /// days.
        /// </summary>
        private const string time_fmt = "yyyyMMdd";
        private const string time_fmt2 = "yyyyMMdd HH:mm:ss";

        public void Test2()
        {
            // Logs the stored fields when the file decrypts; null when the file can't be read.
            Record r = LoadRecord(RecordFileName);
            if (r != null)
            {
                Debug.Log(r.KeyLicense);
                Debug.Log(r.DeadLine);
            }
        }

        public string FileDirectory
        {
            get
            {
                // Per-platform writable folder from Unity; both file methods build their path from
                // it.
                return Application.persistentDataPath;
            }
        }

        /// <summary>
        /// 保存記錄到檔案中
        /// </summary>
        /// <param name="record">需要存檔的資料</param>
        private void SaveRecord(string fileName,Record record)
        {
            
                
            // Serialize and encrypt before opening the file, so a failure here throws before the
            // file is touched.
            var src = JsonUtility.ToJson(record);
            var toSave = AES.Encrypt(src, aesCfg);
            StreamWriter sw = null;
            // Every I/O exception is swallowed, so a failed save is silent and later launches see
            // the older record or none.
            try
            {
                string _dir = FileDirectory;
                if (!Directory.Exists(_dir))
                {
                    Directory.CreateDirectory(_dir);
                }
                // The single-argument StreamWriter constructor overwrites any existing file.
                sw = new StreamWriter(_dir+"/"+ fileName);
                sw.Write(toSave);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Closed in finally so the handle is released even when the write throws.
                if (sw != null)
                    sw.Close();
            }
        }
        
        static DateTime TimeParser(string time)
        {
            // ParseExact throws FormatException when the text doesn't match time_fmt; it is called
            // without a try, so inside a coroutine that stops the flow.
            DateTime d = DateTime.ParseExact(time, time_fmt, null);
            return d;
        }
        static string TimeToString(DateTime time)
        {
            return time.ToString(time_fmt);
        }
        static DateTime TimeParser2(string time)
        {
            // TryParseExact sets d to DateTime.MinValue on failure, so a missing or malformed
            // LastWriteFileTime never counts as later than now.
            DateTime d = new DateTime();
            DateTime.TryParseExact(time, time_fmt2, null, DateTimeStyles.AllowWhiteSpaces, out d);
            // Logs the parsed value on every call.
            Debug.Log(d);
            return d;
        }
        static string TimeToString2(DateTime time)
        {
            return time.ToString(time_fmt2);
        }

        /// <summary>
        /// 讀檔
        /// </summary>
        /// <returns>成功讀到則回傳Record；反之回傳Null</returns>
        Record LoadRecord(string fileName)
        {
            // A missing or unreadable file throws, the catch swallows it and data stays null, so
            // the method returns null.
            StreamReader sr = null;
            string data = null;
            try
            {

                sr = new StreamReader(FileDirectory + "/" + fileName);
                data = sr.ReadToEnd();

            }
            catch (Exception)
            {
            }
            finally
            {
                if (sr != null)
                    sr.Close();
            }
            if (data == null)
            {
                return null;
            }
            // Decrypt and FromJson are outside the try, so a corrupt or wrongly keyed file throws
            // here instead of returning null.
            var src = AES.Decrypt(data, aesCfg);
            Record r = JsonUtility.FromJson<Record>(src);
            return r;
        }
        
        public void DoUserValiate()
        {
            // Public entry point for the QR-only flow, e.g. from a button; it runs alongside any
            // flow Start began, and both share ActionFlag.
            StartCoroutine(UserValiate());
        }

        /// <summary>
        /// QR-only flow: reads no record and offers no expiration path; its exits reach WorkFinish
        /// and Valid_Finish, except the data-error branch, which calls Application.Quit first.
        /// </summary>
        IEnumerator UserValiate()
        {
            OnEvent.Invoke(ActionType.OnShowQRCodeButton,Json_Delta.DELTA_Response_CODE.NoUse, MessageBoxType.None);
            
            // Reset first so a flag left over from earlier can't satisfy the wait.
            ActionFlag = ControlFlag.None;

            yield return new WaitUntil(Func_Step_C);

            
            if (ActionFlag == ControlFlag.UseLicenseKey)
            {
                // Re-arm the QR result flag in case an earlier cancel cleared it.
                QRCodeFinishContinue = true;
                if (QRCodeController != null)
                {
                    QRCodeController.Reset();
                }
                OnQR_Code_Reset.Invoke();

                // Waits for the UI to call Continue(), normally after the scan finishes; a Cancel
                // pressed meanwhile is seen right after.
                bContinue = false;
                yield return new WaitUntil(Func_Continue);

                if (ActionFlag == ControlFlag.CancelButton)
                {
                    QRCodeFinishContinue = false;
                    QRCodeController.StopWork();
                    goto WorkFinish;
                }
            }
            else
            {
                Debug.LogError("Wrong Program Action. pos: B");
                goto WorkFinish;
            }
        // Retry target: jumping back resends LicenseKeyToUse without another scan.
        WebConnection:;    

            // Copied before sending so the saved record holds the key that was actually sent.
            string key = LicenseKeyToUse;
            NoticeWaiting.Invoke();
            Web.SendLicenseKey(key, ProductName);

            // Cleared before waiting so only a new web callback ends the wait.
            ActionFlag = ControlFlag.None;
            yield return new WaitUntil(Func_Step_B);

            
            // After the result arrives the UI stops the waiting animation and calls Continue();
            // the branches below then read the result flag.
            bContinue = false;
            NoticeResume.Invoke();
            yield return new WaitUntil(Func_Continue);
      
    
            // Connection failure: OK sends again, Cancel stops the scanner and finishes.
            if(ActionFlag == ControlFlag.ConnectError)
            {
                OnEvent.Invoke(ActionType.OnShowCantConnectWebite, Json_Delta.DELTA_Response_CODE.NoUse, MessageBoxType.OKCancel);
                ActionFlag = ControlFlag.None;
                yield return new WaitUntil(Func_Step_OKCancel);
                if (ActionFlag == ControlFlag.OKButton)
                    goto WebConnection;
                else
                {
                    QRCodeFinishContinue = false;
                    QRCodeController.StopWork();
                    goto WorkFinish;
                }
            }
            else if (ActionFlag == ControlFlag.ConnectResponse)
            {
                switch (m_RsponseCode)
                {
                    case Json_Delta.DELTA_Response_CODE.TrialVersion:
                    case Json_Delta.DELTA_Response_CODE.Approved:
                        // The server returns the new deadline as the response message; it is saved
                        // with the key and the current time, which refreshes the clock check.
                        DeadLine = (DateTime)m_RsponseMessage;
                        SaveRecord(RecordFileName, new Record()
                        {
                            KeyLicense = key,
                            DeadLine = TimeToString(DeadLine),
                            LastWriteFileTime = TimeToString2(DateTime.Now)
                        });
                        // A key was approved, so the static marker for the iOS expiration path is
                        // cleared.
                        Expiration_iOS = false;
                        // break leads to the OK wait after the if chain, so Valid_Finish fires
                        // once the user confirms.
                        OnEvent.Invoke(ActionType.OnShowLicenseKeyOK, m_RsponseCode, MessageBoxType.OK);
                        break;

                    // Rejection codes: OK resends the same key, Cancel finishes without saving.
                    case Json_Delta.DELTA_Response_CODE.InsufficientInputData:
                    case Json_Delta.DELTA_Response_CODE.IncorrectLicenseKey:
                    case Json_Delta.DELTA_Response_CODE.ExceedTheDeviceAmount:
                    case Json_Delta.DELTA_Response_CODE.ExceedExpirationDate:
                    case Json_Delta.DELTA_Response_CODE.ExceedTrailExpirationDate:
                        OnEvent.Invoke(ActionType.OnShowLicenseKeyError, m_RsponseCode, MessageBoxType.OKCancel);
                        ActionFlag = ControlFlag.None;
                        yield return new WaitUntil(Func_Step_OKCancel);
                        if (ActionFlag == ControlFlag.OKButton)
                            goto WebConnection;
                        else
                            goto WorkFinish;
                    // Unknown codes end the flow without saving.
                    default:
                        Debug.LogError("Wrong response code:" + m_RsponseCode);
                        goto WorkFinish;
                }
            }
            else if(ActionFlag == ControlFlag.ConnectDataError)
            {
                // Data errors end the app once the user confirms.
                Debug.LogError("DataErrorReason:" + DataErrorReason);
                OnEvent.Invoke(ActionType.OnShowDataError, Json_Delta.DELTA_Response_CODE.NoUse, MessageBoxType.OK);
                ActionFlag = ControlFlag.None;
                yield return new WaitUntil(Func_Step_OK);
                Application.Quit();
            }

            // Reached after the approved case, whose OK box is still open.
            ActionFlag = ControlFlag.None;
            yield return new WaitUntil(Func_Step_OK);
        // All cancel and error exits jump here.
        WorkFinish:;
            Debug.Log("Valid_Finish");
            Valid_Finish.Invoke();
        }

        /// <summary>
        /// 特別要處理的檔
        /// </summary>
        /// <returns></returns>
        IEnumerator StartValiate()
        {
            #region 讀檔
            //先讀取檔案        
            Record rec = LoadRecord(RecordFileName);
            // A save time later than the current clock means the clock is now earlier than the
            // last successful check, so the app quits before any dialog.
            if(rec != null && TimeParser2(rec.LastWriteFileTime) > DateTime.Now)
            {
                Application.Quit();
                Debug.Log("Application.Quit();");
                yield break;
            }
            string key = string.Empty;
            // r_a: no readable record; r_b: deadline already passed.
            bool r_a = rec == null;
            bool r_b = false;
            bool connectOnce = false;
            if (!r_a)
            {
                // Today goes through TimeToString then TimeParser, so both sides are midnight
                // dates; a deadline equal to today is not less than today, so it expires only from
                // the next day.
                r_b = TimeParser(rec.DeadLine) < TimeParser(TimeToString(DateTime.Now));
            }
            // A valid record skips the menu: the request is sent silently with the stored key, or
            // with an empty key for an expiration record, and connectOnce marks this silent
            // re-check.
            if (!r_a && !r_b)
            {
                if (string.IsNullOrEmpty(rec.KeyLicense))
                {

                    ActionFlag = ControlFlag.UseExpiration;
                }
                else
                {
                    ActionFlag = ControlFlag.UseLicenseKey;
                    LicenseKeyToUse = rec.KeyLicense;
                }
                connectOnce = true;
            }

            #endregion
            // Menu loop: continue shows the menu again, break finishes.
            while (true)
            {

                // The menu appears on a first run, after the deadline passed, or after a rejected
                // key reset connectOnce.
                if (!connectOnce)
                {
                    Debug.Log(connectOnce);
                    OnEvent.Invoke(ActionType.OnShowQRCodeButton, Json_Delta.DELTA_Response_CODE.NoUse, MessageBoxType.None);
                    OnEvent.Invoke(ActionType.OnShowExpirationButton, Json_Delta.DELTA_Response_CODE.NoUse, MessageBoxType.None);
                    ActionFlag = ControlFlag.None;
                    yield return new WaitUntil(Func_Step_A);

                    if (ActionFlag == ControlFlag.UseLicenseKey)
                    {
                        QRCodeFinishContinue = true;
                        if (QRCodeController != null)
                        {
                            QRCodeController.Reset();
                        }
                        OnQR_Code_Reset.Invoke();

                        bContinue = false;
                        yield return new WaitUntil(Func_Continue);
                        // Cancelling the scan returns to the menu.
                        if (ActionFlag == ControlFlag.CancelButton)
                        {
                            QRCodeFinishContinue = false;
                            QRCodeController.StopWork();
                            continue;
                        }
                    }

                }

                // Reached with the flag from the menu or the preloaded record; anything else quits
                // in the else branch.
                if (ActionFlag == ControlFlag.UseLicenseKey || ActionFlag == ControlFlag.UseExpiration)
                {
            // Jump target for retries; ActionFlag then holds OKButton, so neither branch below
            // runs and key keeps the value from the previous attempt.
            WebConnection:;

                    if (ActionFlag == ControlFlag.UseLicenseKey)
                    {
                        key = LicenseKeyToUse;
                    }
                    else if (ActionFlag == ControlFlag.UseExpiration)
                    {
                        // An empty key asks the server for the expiration/trial path.
                        key = string.Empty;
                    }
                    NoticeWaiting.Invoke();
                    Web.SendLicenseKey(key, ProductName);
                    
                    ActionFlag = ControlFlag.None;
                    yield return new WaitUntil(Func_Step_B);


                    bContinue = false;
                    NoticeResume.Invoke();
                    yield return new WaitUntil(Func_Continue);


                    // Only the interactive path prompts on a connection error. In a silent
                    // re-check no branch matches, so the loop breaks and Valid_Finish fires on the
                    // stored record alone.
                    if (ActionFlag == ControlFlag.ConnectError && !connectOnce)
                    {
                        OnEvent.Invoke(ActionType.OnShowCantConnectWebite, Json_Delta.DELTA_Response_CODE.NoUse, MessageBoxType.OKCancel);
                        ActionFlag = ControlFlag.None;
                        yield return new WaitUntil(Func_Step_OKCancel);
                        if (ActionFlag == ControlFlag.OKButton)
                        {
                            Debug.Log("re connect");
                            goto WebConnection;
                        }
                        else if (ActionFlag == ControlFlag.CancelButton)
                            continue;                                                     
                    }
                    else if (ActionFlag == ControlFlag.ConnectResponse)
                    {
                        switch (m_RsponseCode)
                        {
                            case Json_Delta.DELTA_Response_CODE.TrialVersion:
                            case Json_Delta.DELTA_Response_CODE.Approved:
                                // Saves the new deadline and the current time, pushing forward
                                // both the expiry and the clock check.
                                DeadLine = (DateTime)m_RsponseMessage;
                                SaveRecord(RecordFileName, new Record()
                                {
                                    KeyLicense = key,
                                    DeadLine = TimeToString(DeadLine),
                                    LastWriteFileTime = TimeToString2(DateTime.Now)
                                });

                                // The silent re-check confirms without a dialog.
                                if (!connectOnce)
                                {
                                    OnEvent.Invoke(ActionType.OnShowLicenseKeyOK, m_RsponseCode, MessageBoxType.OK);
                                    ActionFlag = ControlFlag.None;
                                    yield return new WaitUntil(Func_Step_OK);
                                }
                                break;

                            case Json_Delta.DELTA_Response_CODE.InsufficientInputData:
                            case Json_Delta.DELTA_Response_CODE.IncorrectLicenseKey:
                            case Json_Delta.DELTA_Response_CODE.ExceedTheDeviceAmount:
                            case Json_Delta.DELTA_Response_CODE.ExceedExpirationDate:
                            case Json_Delta.DELTA_Response_CODE.ExceedTrailExpirationDate:
                                OnEvent.Invoke(ActionType.OnShowLicenseKeyError, m_RsponseCode, MessageBoxType.OKCancel);
                                ActionFlag = ControlFlag.None;
                                yield return new WaitUntil(Func_Step_OKCancel);
                                // OK resends; otherwise connectOnce is cleared so the next loop
                                // pass shows the menu.
                                if (ActionFlag == ControlFlag.OKButton)
                                    goto WebConnection;
                                connectOnce = false;
                                continue;
                            // Unknown codes quit without saving.
                            default:
                                Debug.LogError("Wrong response code:" + m_RsponseCode);
                                Application.Quit();
                                Debug.Log("Application.Quit();");
                                yield break;
                        }
                    }
                    else if (ActionFlag == ControlFlag.ConnectDataError)
                    {

                        // Data errors quit after the user confirms.
                        Debug.LogError("DataErrorReason:" + DataErrorReason);
                        OnEvent.Invoke(ActionType.OnShowDataError, Json_Delta.DELTA_Response_CODE.NoUse, MessageBoxType.OK);
                        ActionFlag = ControlFlag.None;
                        yield return new WaitUntil(Func_Step_OK);
                        Application.Quit();
                        Debug.Log("Application.Quit();");
                        yield break;
                    }
                }
                else
                {
                    // Falls through to the break after quitting, so Valid_Finish is still invoked.
                    Debug.LogError("Wrong Program Action. pos: A");
                    Application.Quit();
                    Debug.Log("Application.Quit();");
                }
                break;
            }
            Debug.Log("Valid_Finish");
            Valid_Finish.Invoke();
        }
        /// <summary>
        /// Raised by On_STATE_Response; cleared before each server state request.
        /// </summary>
        private bool waitCheckServerState;
        private bool _waitCheckServerState()
        {
            // Also ends on web errors so a failed state request doesn't wait forever.
            return waitCheckServerState || ActionFlag == ControlFlag.ConnectError || ActionFlag == ControlFlag.ConnectDataError;
        }

        /// <summary>
        /// Static marker that the iOS flow took the expiration path; UserValiate clears it after an
        /// approved key.
        /// </summary>
        public static bool Expiration_iOS;
        /// <summary>
        /// iOS variant of StartValiate: after the same clock check it asks the server state first
        /// and only then runs the same license logic, also marking Expiration_iOS.
        /// </summary>
        IEnumerator StartValiate_IOS()
        {
            #region 讀檔
            //先讀取檔案        
            Record rec = LoadRecord(RecordFileName);
            // Same clock check as StartValiate.
            if (rec != null && TimeParser2(rec.LastWriteFileTime) > DateTime.Now)
            {
                Application.Quit();
                Debug.Log("Application.Quit();");
                yield break;
            }

            while(true)
            {
                // Both gates are reset before each request so only the new answer counts.
                waitCheckServerState = false;
                ActionFlag = ControlFlag.None;
                Web.CheckServerState(ProductName);

                yield return new WaitUntil(_waitCheckServerState);
                Debug.Log("SSS");
                if (ActionFlag == ControlFlag.ConnectError || ActionFlag==ControlFlag.ConnectDataError)
                {
                    // Only an OK box is shown, and only OK ends its wait, so a failed state
                    // request is retried until the server answers.
                    OnEvent.Invoke(ActionType.OnShowCantConnectWebite, Json_Delta.DELTA_Response_CODE.NoUse, MessageBoxType.OK);
                    ActionFlag = ControlFlag.None;
                    yield return new WaitUntil(Func_Step_OK);
                    if (ActionFlag == ControlFlag.OKButton)
                    {
                        Debug.Log("re connect");
                        continue;
                    }
                }
                else if (m_ascoolascucumber)
                {
                    // A true state finishes validation here without reading the license record.
                    ValiateIsIncorrect = m_ascoolascucumber;
                    Debug.Log("Valid_Finish");
                    Valid_Finish.Invoke();
                    yield break;
                }
                // A false state continues into the license check below.
                break;
            }



            string key = string.Empty;
            // Same record checks as StartValiate.
            bool r_a = rec == null;
            bool r_b = false;
            bool connectOnce = false;
            Debug.Log("A");
            if (!r_a)
            {
                r_b = TimeParser(rec.DeadLine) < TimeParser(TimeToString(DateTime.Now));
            }
            
            if (!r_a && !r_b)
            {
                if (string.IsNullOrEmpty(rec.KeyLicense))
                {
                    // A stored record without a key marks the expiration path.
                    Expiration_iOS = true;
                    ActionFlag = ControlFlag.UseExpiration;
                }
                else
                {
                    ActionFlag = ControlFlag.UseLicenseKey;
                    LicenseKeyToUse = rec.KeyLicense;
                }
                connectOnce = true;
            }

            #endregion
    
            while(true)
            {

                if (!connectOnce)
                {
                    Debug.Log(connectOnce);
                    ActionFlag = ControlFlag.UseExpiration;
                    OnEvent.Invoke(ActionType.OnShowQRCodeButton, Json_Delta.DELTA_Response_CODE.NoUse, MessageBoxType.None);
                    OnEvent.Invoke(ActionType.OnShowExpirationButton, Json_Delta.DELTA_Response_CODE.NoUse, MessageBoxType.None);
                    ActionFlag = ControlFlag.None;
                    // Same menu wait as StartValiate.
                    yield return new WaitUntil(Func_Step_A);                    

                    if (ActionFlag == ControlFlag.UseLicenseKey)
                    {
                        QRCodeFinishContinue = true;
                        if (QRCodeController != null)
                        {
                            QRCodeController.Reset();
                        }
                        OnQR_Code_Reset.Invoke();
                        
                        bContinue = false;
                        // Cancel during the scan returns to the menu.
                        yield return new WaitUntil(Func_Continue);
                        if (ActionFlag == ControlFlag.CancelButton)
                        {
                            QRCodeFinishContinue = false;
                            QRCodeController.StopWork();
                            continue;
                        }
                    }
                }

                if (ActionFlag == ControlFlag.UseLicenseKey || ActionFlag == ControlFlag.UseExpiration)
                {
            // Retry target; as in StartValiate, a retry reached with OKButton set keeps the
            // previous key.
            WebConnection:;
                    if (ActionFlag == ControlFlag.UseLicenseKey)
                    {
                        key = LicenseKeyToUse;
                    }
                    else if (ActionFlag == ControlFlag.UseExpiration)
                    {
                        // Marked each time the expiration request is sent, including from the
                        // menu.
                        Expiration_iOS = true;
                        key = string.Empty;                        
                    }
                    NoticeWaiting.Invoke();
                    Web.SendLicenseKey(key, ProductName);

                    ActionFlag = ControlFlag.None;
                    yield return new WaitUntil(Func_Step_B);


                    bContinue = false;
                    NoticeResume.Invoke();
                    yield return new WaitUntil(Func_Continue);


                    // Prompts only when interactive; a silent re-check ends at the break on the
                    // stored record.
                    if (ActionFlag == ControlFlag.ConnectError && !connectOnce)
                    {
                        OnEvent.Invoke(ActionType.OnShowCantConnectWebite, Json_Delta.DELTA_Response_CODE.NoUse, MessageBoxType.OKCancel);
                        ActionFlag = ControlFlag.None;
                        yield return new WaitUntil(Func_Step_OKCancel);
                        if (ActionFlag == ControlFlag.OKButton)
                        {
                            Debug.Log("re connect");
                            goto WebConnection;
                        }
                        else if (ActionFlag == ControlFlag.CancelButton)
                            continue;
                    }
                    else if (ActionFlag == ControlFlag.ConnectResponse)
                    {
                        switch (m_RsponseCode)
                        {
                            case Json_Delta.DELTA_Response_CODE.TrialVersion:
                            case Json_Delta.DELTA_Response_CODE.Approved:
                                // Saves the deadline and current time as in StartValiate.
                                DeadLine = (DateTime)m_RsponseMessage;
                                SaveRecord(RecordFileName, new Record()
                                {
                                    KeyLicense = key,
                                    DeadLine = TimeToString(DeadLine),
                                    LastWriteFileTime = TimeToString2(DateTime.Now)
                                });

                                if (!connectOnce)
                                {
                                    OnEvent.Invoke(ActionType.OnShowLicenseKeyOK, m_RsponseCode, MessageBoxType.OK);
                                    ActionFlag = ControlFlag.None;
                                    yield return new WaitUntil(Func_Step_OK);
                                }
                                break;

                            case Json_Delta.DELTA_Response_CODE.InsufficientInputData:
                            case Json_Delta.DELTA_Response_CODE.IncorrectLicenseKey:
                            case Json_Delta.DELTA_Response_CODE.ExceedTheDeviceAmount:
                            case Json_Delta.DELTA_Response_CODE.ExceedExpirationDate:
                            case Json_Delta.DELTA_Response_CODE.ExceedTrailExpirationDate:
                                OnEvent.Invoke(ActionType.OnShowLicenseKeyError, m_RsponseCode, MessageBoxType.OKCancel);
                                ActionFlag = ControlFlag.None;
                                yield return new WaitUntil(Func_Step_OKCancel);
                                // OK resends; otherwise the menu is shown on the next pass.
                                if (ActionFlag == ControlFlag.OKButton)
                                    goto WebConnection;
                                connectOnce = false;
                                continue;
                            // Unknown codes quit without saving.
                            default:
                                Debug.LogError("Wrong response code:" + m_RsponseCode);
                                Application.Quit();
                                Debug.Log("Application.Quit();");
                                yield break;
                        }
                    }
                    else if (ActionFlag == ControlFlag.ConnectDataError)
                    {

                        // Data errors quit after confirmation.
                        Debug.LogError("DataErrorReason:" + DataErrorReason);
                        OnEvent.Invoke(ActionType.OnShowDataError, Json_Delta.DELTA_Response_CODE.NoUse, MessageBoxType.OK);
                        ActionFlag = ControlFlag.None;
                        yield return new WaitUntil(Func_Step_OK);
                        Application.Quit();
                        Debug.Log("Application.Quit();");
                        yield break;
                    }
                }
                else
                {
                    // Unexpected flag: quits, then the break still invokes Valid_Finish.
                    Debug.LogError("Wrong Program Action. pos: A");
                    Application.Quit();
                    Debug.Log("Application.Quit();");
                }
                break;
            }

            Debug.Log("Valid_Finish");
            Valid_Finish.Invoke();
        }
       
        /// <summary>
        /// 不管有無勾選 如果綠滑鼠 就直接跳過
        /// </summary>
        void Start()
        {
            // PassValidate wins over AutoStart and finishes at once; with neither set, nothing
            // runs until DoUserValiate is called.
            if (PassValidate)
            {
                ValiateIsIncorrect = PassValidate;
                Debug.Log("Valid_Finish");
                Valid_Finish.Invoke();
            }
            else if (AutoStart)
            {
                // iPhone players run the flow that checks server state first; other platforms run
                // StartValiate.
                StartCoroutine(Application.platform == RuntimePlatform.IPhonePlayer ? StartValiate_IOS() : StartValiate());
            }
        }

        /// <summary>
        /// Inspector switch read only in Start.
        /// </summary>
        public bool PassValidate;
    }
}
