/*
 * Drives a loading screen: it scales a background to the screen's aspect ratio, keeps Point's
 * visibility matching the QR code object, shows an Escape quit prompt, and loads scene 1
 * asynchronously behind a progress bar. LoadSec starts LoadScene, which holds scene activation
 * until the displayed progress reaches 100 and the black cover has faded in.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;


public class LoadingSence : MonoBehaviour {

    public Camera UICam;
    public Transform BGObjcet;
    public GameObject LoadingObject;
    public Image LoadPanel;
    public Text percent;
    public CanvasGroup BlackCover;
    public CanvasGroup QuitCG;
    public GameObject QRCodeObject;
    public GameObject Point;

    bool isLoading;
    AsyncOperation async = null;
    IEnumerator SQI;

    void Awake() {
        // 1.7777778 is the 16:9 ratio. A 4:3 screen gives S ≈ 1.333 and a scale of 40, while
        // screens wider than 16:9 clamp to 1 and keep a scale of 30.
        float S = 1.7777778f / ((float)UICam.pixelWidth / (float)UICam.pixelHeight);
        float Snew = Mathf.Clamp(S, 1f, 3f);
        BGObjcet.localScale = new Vector3(30 * Snew, 30 * Snew, 1);
    }
    void Update() {

        if (QRCodeObject.activeSelf != Point.activeSelf) {
            Point.SetActive(QRCodeObject.activeSelf);

        }
        if (Input.GetKeyUp(KeyCode.Escape)) {
            // Hides Point while the quit prompt starts; the check above brings it back next frame
            // if the QR code object is still active.
            Point.SetActive(false);
            if (SQI == null) {
                SQI = ShowQuitInfo();
                StartCoroutine(SQI);
            }
            else Application.Quit();
        }

    }
    IEnumerator ShowQuitInfo() {
        float RunTime = 0, DuringTime = 0.25f, t = 0;
        while (RunTime < DuringTime) {
            RunTime += Time.fixedDeltaTime;
            if (RunTime > DuringTime) RunTime = DuringTime;
            t = RunTime / DuringTime;
            QuitCG.alpha = Mathf.LerpUnclamped(0, 1, t);
            yield return new WaitForFixedUpdate();
        }
        RunTime = 0;
        DuringTime = 1f;
        while (RunTime < DuringTime) {
            RunTime += Time.fixedDeltaTime;
            if (RunTime > DuringTime) RunTime = DuringTime;
            t = RunTime / DuringTime;
            yield return new WaitForFixedUpdate();
        }
        RunTime = 0;
        DuringTime = 0.25f;
        while (RunTime < DuringTime) {
            RunTime += Time.fixedDeltaTime;
            if (RunTime > DuringTime) RunTime = DuringTime;
            t = RunTime / DuringTime;
            QuitCG.alpha = Mathf.LerpUnclamped(1, 0, t);
            yield return new WaitForFixedUpdate();
        }
        SQI = null;
    }

    public void LoadSec() {
        StartCoroutine(LoadScene());
    }

    IEnumerator LoadScene() {
        isLoading = true;
        LoadingObject.SetActive(true);
        LoadPanel.fillAmount = 0f;
        SceneManager.UnloadScene(SceneManager.GetActiveScene().buildIndex);
        // Waits 1.8 s before starting the load.
        yield return new WaitForSeconds(1.8f);

        int displayProgress = 0;
        int toProgress = 0;
        async = SceneManager.LoadSceneAsync(1);
        // With activation held, the reported progress stops at 0.9 until activation is allowed at
        // the end.
        async.allowSceneActivation = false;
        float frameCount = 0f;
        // The loop needs the load at 0.9 and at least 0.9 s elapsed, and the bar shows the smaller
        // of the two, so it fills no faster than real time: a load done at 0.3 s still shows 30%.
        while (async.progress < 0.9f || frameCount < 0.9f) {
            float progress = Mathf.Min(async.progress, frameCount);
            LoadPanel.fillAmount = progress;
            percent.text = (progress * 100).ToString("0");
            frameCount += Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }

        // From 90 to 100, one percent is added every 5 frames, so about 50 frames.
        displayProgress = (int)(async.progress * 100);
        toProgress = 100;
        int step = 0;
        while (displayProgress < toProgress) {
            step++;
            if (step >= 5) {
                step = 0;
                displayProgress++;
            }
            LoadPanel.fillAmount = displayProgress / 100f;
            percent.text = displayProgress.ToString();
            // The cover fades in across the last ten percent: at 95 with step 3 it is 0.06 + 0.5 =
            // 0.56.
            BlackCover.alpha = (step * 0.02f + (displayProgress - 90) / 10f);
            yield return new WaitForEndOfFrame();
        }
        LoadingObject.SetActive(false);
        // The new scene activates only after the bar is hidden.
        async.allowSceneActivation = true;
    }

}
