/*
 * Turns touch input into rotation and zoom of a model while the menu is shown, and eases the
 * displayed pose toward target values every frame. MobileInput edits the targets XAngle, YAngle
 * and Sc, and Update smooths XA2, YA2 and ZA2 and the card height toward them. RotToFront sets
 * target angles from Angles and runs a half-second tween; while it runs, IsRoting suspends both
 * input and smoothing. Escape starts a fading quit prompt, and a second Escape while that prompt
 * is running quits.
 */
using UnityEngine;
using System.Collections;
using BelteMex.Tween;

public class Control : MonoBehaviour {
    private TweenParameter tp;

    public Model Model;
    public Menu Menu;
    public Tween[] BtnMenuTween;
    public Camera ARCamera;
    public Transform ARCT;
    public Transform ARCOMT;
    public Transform ModelObj;
    public Transform CardObjcet;

    public Vector3[] Angles;
    /// <summary>
    /// 99 means no state is selected, and HideModel resets it to 99; states 2, 3, 5 and 6 make
    /// MobileInput ignore touches.
    /// </summary>
    public int NewState = 99;
    //中間變數
    public float Sc = 1f;
    public float XAngle = 0, YAngle = 0, ZAngle = 0;
    public bool IsRoting = false;
    /// <summary>
    /// Smoothed angles that are actually applied; they trail the targets and are the start values
    /// for RotToFront.
    /// </summary>
    private float XA2 = 0, YA2 = 0, ZA2 = 0, deltaTime = 0f;
    public CanvasGroup QuitCG;
    /// <summary>
    /// Finger distance when the second touch began, used as the baseline for the pinch ratio.
    /// </summary>
    private float touchdist = 0f;
    private float StartValue;
    private bool EXIT;
    /// <summary>
    /// Stays non-null while the quit prompt runs, so a second Escape in that window quits.
    /// </summary>
    IEnumerator SQI;

    void Start () {
    }

    void Update() {
        if (!IsRoting) {            
            MobileInput();
            // Each frame closes 10% of the remaining gap, so the speed depends on frame rate: from
            // 0 toward 90 gives 9, then 17.1, and so on.
            XA2 = Mathf.Lerp(XA2, XAngle, 0.1f);
            YA2 = Mathf.Lerp(YA2, YAngle, 0.1f);
            ZA2 = Mathf.Lerp(ZA2, ZAngle, 0.1f);


            ModelObj.localRotation = Quaternion.Inverse(Quaternion.Euler(new Vector3(XA2, YA2, ZA2)));

            // With Sc = 5 and y = -1, one frame moves y to -1.4.
            float SY = Mathf.Lerp(CardObjcet.localPosition.y, -Sc, 0.1f);
            CardObjcet.localPosition = new Vector3(0, SY, 0);
        }
        if (Input.GetKeyUp(KeyCode.Escape)) {
            if (SQI == null) {
                SQI = ShowQuitInfo();
                StartCoroutine(SQI);
            } else Application.Quit();
        }
    }
    IEnumerator ShowQuitInfo() {
        float RunTime = 0, DuringTime = 0.25f, t = 0;
        // The step is fixedDeltaTime; at 0.02 s the fade takes 13 steps, and the last one is
        // clamped to 0.25 so alpha ends at exactly 1.
        while (RunTime < DuringTime) {
            RunTime += Time.fixedDeltaTime;
            if (RunTime > DuringTime) RunTime = DuringTime;
            t = RunTime / DuringTime;
            QuitCG.alpha = Mathf.LerpUnclamped(0, 1, t);
            yield return new WaitForFixedUpdate();
        }
        // Holds the prompt fully visible for one second.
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
        // Clearing the handle makes the next Escape show the prompt again instead of quitting.
        SQI = null;
    }

    private void MobileInput() {
        if (Input.touchCount <= 0 || Menu.IsShow == false ||
            NewState == 2 || NewState == 3 || NewState == 5 || NewState == 6) return;
        if (Input.touchCount == 1) {
            if (Input.touches[0].phase == TouchPhase.Moved) {
                // Multiplying by 800/pixelHeight makes a drag over the same share of the screen
                // give the same angle on any resolution: on a 1600 px tall screen, a 100 px
                // vertical drag adds 50 to X. Vertical drag turns X and horizontal drag turns Y.
                Vector2 deltapos = Input.touches[0].deltaPosition / ARCamera.pixelHeight * 800;
                XAngle += deltapos.y;
                YAngle += deltapos.x;
            }
        } else {
            Vector2[] deltaPos = new Vector2[2];
            Vector2[] touchPos = new Vector2[2];
            Vector2[] StartPos = new Vector2[2];
            for (int i = 0; i < 2; i++) {
                touchPos[i] = Input.GetTouch(i).position / ARCamera.pixelHeight * 800;
                if (Input.GetTouch(i).phase == TouchPhase.Began) {
                    StartPos[i] = Input.GetTouch(i).position / ARCamera.pixelHeight * 800;
                    // The baseline uses the first finger's current position, because StartPos[0]
                    // is only filled if that finger also began in this frame.
                    if (i == 1) touchdist = Vector2.Distance(touchPos[0], StartPos[1]);
                    // Zoom resumes from the card's current height rather than from Sc.
                    StartValue = -CardObjcet.localPosition.y;
                    Debug.Log("StartValue: " + StartValue);
                }
                if (Input.GetTouch(i).phase == TouchPhase.Ended) break;
                if (Input.GetTouch(i).phase == TouchPhase.Moved) {
                    deltaPos[i] = Input.GetTouch(i).deltaPosition / ARCamera.pixelHeight * 800;
                    if (i == 1 && touchdist > 0) {
                        float nowDist = Vector2.Distance(touchPos[0], touchPos[1]);
                        // Example: StartValue 3 and fingers spreading from 200 to 400 units gives
                        // Sc = 6.
                        Sc = StartValue * (nowDist / touchdist);
                        Sc = Mathf.Clamp(Sc, 1, 15);
                    }
                }
            }
        }
    }

    /// <summary>
    /// st indexes Angles and becomes NewState, so choosing state 2, 3, 5 or 6 also locks touch
    /// input.
    /// </summary>
    public void RotToFront(int st) {
        NewState = st;
        Vector3 angle = Angles[st];
        XAngle = angle.x;
        YAngle = angle.y;
        // C# % keeps the sign, so -390 becomes -30; this keeps the tween from spinning through
        // whole turns. Z is left unchanged.
        float val_X = XA2 % 360, val_Y = YA2 % 360;
        IsRoting = true;
        tp = TweenParameterExtension.StartTween(this, 0.5f, (obj, t, runstate) => {
            XA2 = Mathf.Lerp(val_X, XAngle, t);
            YA2 = Mathf.Lerp(val_Y, YAngle, t);
            ModelObj.localRotation = Quaternion.Inverse(Quaternion.Euler(new Vector3(XA2, YA2, ZA2)));
            // Keeps the label line start points on the model while it turns.
            Model.setLine();
        });
        tp.FinalAction = (o) => {
            // XA2 already equals XAngle at this point, so Update resumes smoothing without a jump.
            IsRoting = false;
        };
    }
}
