/*
 * Drives scene 0's ValidateController through the licence flow and compares the dialogs it raises,
 * recorded by SceneTest as text, with the expected sequences. Each test starts the scene with
 * StartLoading, steers it with scripted Run lines such as clicks, waits and scans, and waits with
 * DialogsUntil because server replies come back on other threads. Since every key sent is refused,
 * the refusal dialogs are the furthest the flow gets. Other tests replace the server with none,
 * with a listener that answers unreadably, or add a record file written through the controller's
 * private SaveRecord. The iOS tests change Player.Platform, and SceneTest.Dispose puts it back.
 */
using System;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using DELTA;
using Example;
using Stubs;
using UnityEngine;
using Xunit;

namespace Tests
{
    // The licence check and its rules: scene 0's ValidateController against the licence server stand-in (which refuses every key).
    public class LicenceTests : SceneTest
    {
        /// <summary>
        /// Expected dialog strings in "Action Code Box" form; Choice is the first dialog whenever
        /// the app asks the user how to validate.
        /// </summary>
        const string Choice = "OnShowQRCodeButton NoUse None";
        const string KeyRefused = "OnShowLicenseKeyError IncorrectLicenseKey OKCancel";
        const string TrialRefused = "OnShowLicenseKeyError ExceedTrailExpirationDate OKCancel";

        [Fact]
        public void LaunchOffersTheChoiceAndSendsTheScannedKey()
        {
            StartLoading();
            Assert.True(DialogsUntil(2));
            Assert.Equal(new[] { Choice, "OnShowExpirationButton NoUse None" }, Dialogs);
            Run("click QR", "wait 0.1");
            Assert.True(Find("QRCodeObject").activeSelf);
            Run("scan ABC");
            Assert.True(DialogsUntil(3));
            Assert.Equal(KeyRefused, Dialogs[2]);
            Assert.False(Find("QRCodeObject").activeSelf);
        }

        [Fact]
        public void Refusal_OkSendsAgain_CancelReturnsToTheChoice()
        {
            StartLoading();
            // OK sends the same trial request again and gets the same refusal, and Cancel brings
            // back the two launch dialogs, which is why the wait is for six.
            DialogsUntil(2);
            Run("click Trial");
            Assert.True(DialogsUntil(3));
            Assert.Equal(TrialRefused, Dialogs[2]);
            Run("click OK");
            Assert.True(DialogsUntil(4));
            Assert.Equal(TrialRefused, Dialogs[3]);
            Run("click Cancel");
            Assert.True(DialogsUntil(6));
            Assert.Equal(Choice, Dialogs[4]);
        }

        // The record decides the start: within its deadline its key (or the trial) is sent at once, expired offers
        // the choice, written in the future quits.
        [Theory]
        [InlineData(5, -1, "ABC", KeyRefused)]
        [InlineData(0, -1, "", TrialRefused)]
        [InlineData(-1, -2, "ABC", Choice)]
        [InlineData(5, 1, "ABC", "quit")]
        public void Record_DecidesTheStart(int deadlineDays, int writtenDays, string key, string first)
        {
            // The record is written after StartLoading, while Start has not yet run, so the check
            // reads it when it starts.
            StartLoading();
            SaveRecord(key, deadlineDays, writtenDays);
            // DialogsUntil also stops when the player quits, so the quit row does not wait out the
            // timeout. Traced row by row: deadline in 5 days, written yesterday with key "ABC"
            // sends the key; deadline today with an empty key sends the trial; a deadline of
            // yesterday shows Choice; a record written tomorrow quits.
            Assert.True(DialogsUntil(1) || Player.HasQuit);
            Assert.Equal(first, Player.HasQuit ? "quit" : Dialogs[0]);
        }

        // Writes Record.dat as the app does on an approval (which the server stand-in never gives).
        void SaveRecord(string key, int deadlineDays, int writtenDays)
        {
            // Dates are stored as text: the deadline as yyyyMMdd, the write time as "yyyyMMdd
            // HH:mm:ss".
            ValidateController.Record record = new ValidateController.Record
            {
                KeyLicense = key,
                DeadLine = DateTime.Now.AddDays(deadlineDays).ToString("yyyyMMdd"),
                LastWriteFileTime = DateTime.Now.AddDays(writtenDays).ToString("yyyyMMdd HH:mm:ss")
            };
            // SaveRecord is a private instance method, so it is reached by reflection and run on
            // the scene's own controller.
            typeof(ValidateController).GetMethod("SaveRecord", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Check, new object[] { "Record.dat", record });
        }

        [Fact]
        public void NoConnection_ShowsCantConnect_OkTriesAgain()
        {
            // With the server gone, the trial request cannot connect.
            Server.Dispose();
            StartLoading();
            DialogsUntil(2);
            Run("click Trial");
            Assert.True(DialogsUntil(3));
            Assert.Equal("OnShowCantConnectWebite NoUse OKCancel", Dialogs[2]);
            // A new server on the same port with the same key answers the retry; using shuts it
            // down before Dispose runs.
            using (new WebServer(Scenes.AesKey, Server.Port))
            {
                Run("click OK");
                Assert.True(DialogsUntil(4));
                Assert.Equal(TrialRefused, Dialogs[3]);
            }
        }

        [Fact]
        public void UnreadableReply_ShowsDataError_OkQuits()
        {
            Server.Dispose();
            // A plain HttpListener on the server's URL that answers every request with a body the
            // app cannot read.
            HttpListener garbage = new HttpListener();
            garbage.Prefixes.Add(Server.Url);
            garbage.Start();
            new Thread(() =>
            {
                try
                {
                    // GetContext throws once the listener is closed in the finally block, which
                    // ends this loop; as a background thread it cannot keep the test process
                    // alive.
                    while (true)
                    {
                        HttpListenerResponse response = garbage.GetContext().Response;
                        byte[] body = Encoding.UTF8.GetBytes("garbage");
                        response.OutputStream.Write(body, 0, body.Length);
                        response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            try
            {
                StartLoading();
                DialogsUntil(2);
                Run("click Trial");
                Assert.True(DialogsUntil(3));
                Assert.Equal("OnShowDataError NoUse OK", Dialogs[2]);
                // The data-error dialog offers only OK, and the app quits only after that click.
                Assert.False(Player.HasQuit);
                Run("click OK", "wait 0.1");
                Assert.True(Player.HasQuit);
            }
            finally
            {
                garbage.Close();
            }
        }

        // iOS asks the server's state first: not in review -> the choice, and the trial is marked as the iOS trial.
        [Fact]
        public void IOS_ServerStateThenTheChoice_TrialMarked()
        {
            // The platform is switched before StartLoading so that the controller starts on its
            // iOS path.
            Player.Platform = RuntimePlatform.IPhonePlayer;
            StartLoading();
            Assert.True(DialogsUntil(2));
            Assert.Equal(Choice, Dialogs[0]);
            Run("click Trial");
            Assert.True(DialogsUntil(3));
            Assert.Equal(TrialRefused, Dialogs[2]);
            // Expiration_iOS is static, so SceneTest.Dispose clears it for later tests.
            Assert.True(ValidateController.Expiration_iOS);
        }

        // No connection for the state: a notice with OK only, which asks again.
        [Fact]
        public void IOS_NoConnection_ShowsCantConnect_OkAsksAgain()
        {
            Player.Platform = RuntimePlatform.IPhonePlayer;
            Server.Dispose();
            StartLoading();
            Assert.True(DialogsUntil(1));
            Assert.Equal("OnShowCantConnectWebite NoUse OK", Dialogs[0]);
            // OK asks the server's state again and, still unable to connect, shows the same
            // dialog.
            Run("click OK");
            Assert.True(DialogsUntil(2));
            Assert.Equal(Dialogs[0], Dialogs[1]);
        }

        [Fact]
        public void UserValiateTakesAQrKeyOnly()
        {
            StartLoading();
            // AutoStart is turned off before DoUserValiate; afterwards a Trial click adds no
            // dialog, and only a scanned key is sent.
            Check.AutoStart = false;
            Check.DoUserValiate();
            Run("click Trial", "wait 0.1");
            Assert.Equal(new[] { Choice }, Dialogs);
            Assert.False(Find("QRCodeObject").activeSelf);
            Run("click QR", "wait 0.1", "scan ABC");
            Assert.True(DialogsUntil(2));
            Assert.Equal(KeyRefused, Dialogs[1]);
        }
    }
}
