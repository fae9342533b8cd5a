// Stand-in for the camera QR code scanner plug-in's QRCodeDecodeController (third party; the camera is the host's Scan).
using System;
using UnityEngine;

namespace QRCode
{
    public class QRCodeDecodeController : MonoBehaviour
    {
        private bool scanning;

        public event Action<string> onQRScanFinished;

        public void Reset()
        {
            scanning = true;
        }

        public void StopWork()
        {
            scanning = false;
        }

        // Host: the camera read text. Raised only while scanning; a successful read stops the scanner.
        public void Scan(string text)
        {
            if (!scanning)
            {
                return;
            }
            scanning = false;
            if (onQRScanFinished != null)
            {
                onQRScanFinished(text);
            }
        }
    }
}
