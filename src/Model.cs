/*
 * Animates the model scene. Each fish loops along a Catmull-Rom path. The exclamation mark and
 * prompt labels turn to face the AR camera, and the label lines are redrawn. Sea height and a
 * WuKong target are tweened between day and night, and sea animations are triggered. Start builds
 * one looping 20.5 s tween per fish, which FishSLoopAnim runs or stops when Menu shows or hides
 * the model. Exc pops up the exclamation mark at a target, and ExcMosUp opens the Menu window for
 * WuKong's current state.
 */
using UnityEngine;
using BelteMex.Tween;

using System.Xml.Serialization;

public class Model : MonoBehaviour {
    private TweenParameter tp;

    public Control Control;
    public WuKong WuKong;
    public Fish[] ModelFish;
    public SkinnedMeshRenderer Fossil;
    public Animator ExclamationAnim, SeaAnim;
    public Transform Exclamation,ModelObj;
    public Transform SeaBone,FishPathPa;
    public Transform[] ExcTarget;
    private Transform ExcObj, ARCam;
    Vector3[] SeaPos = new Vector3[2];
    Vector3[] WKPos = new Vector3[2];

    public bool IsNight { get; set; }

    /// <summary>
    /// Catmull-Rom interpolation: the first and last points only shape the curve, which runs from
    /// pts[1] to pts[n-2], so at least four points are needed. With 6 points there are 3 sections;
    /// t = 0.5 gives currPt 1 and u = 0.5, halfway between pts[2] and pts[3]. At t = 1, currPt is
    /// clamped to the last section with u = 1.
    /// </summary>
    static Vector3 Interp(Vector3[] pts, float t) {
        int numSections = pts.Length - 3;
        int currPt = Mathf.Min(Mathf.FloorToInt(t * numSections), numSections - 1);
        float u = t * numSections - currPt;

        Vector3 a = pts[currPt];
        Vector3 b = pts[currPt + 1];
        Vector3 c = pts[currPt + 2];
        Vector3 d = pts[currPt + 3];

        return .5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
    }

    void Awake() {
        // Runs before Start, which reads each fish's PathPos and PathRot.
        for(int i = 0; i < ModelFish.Length; i++) {
            ModelFish[i].FishSwimPath();
        }
    }

    void Start() {
        for (int i = 0; i < ModelFish.Length; i++) {
            // The per-iteration local lets each lambda capture its own fish.
            Fish F = ModelFish[i];
            // A linear tween looping every 20.5 s; FishSLoopAnim starts and stops it.
            F.FTween= TweenParameterExtension.CreateTween(this, 20.5f, (o, t, s) => {
                F.FishObj.localPosition = Interp(F.PathPos, t);
                F.FishObj.localEulerAngles = Interp(F.PathRot, t);
            }, TweenFunctionType.linear, null, 0f, LoopType.Loop, 0f, 1f, false);
        }

        ExcObj = ExclamationAnim.transform;
        ARCam = Control.ARCamera.transform;

        SeaPos[0] = SeaBone.localPosition;
        // The night sea height is fixed at y = 1.03.
        SeaPos[1] = new Vector3(0, 1.03f, 0);

        WKPos[0] = WuKong.WukonTraget[2].localPosition;
        // The night WuKong target is the day position raised to y = 1.7.
        WKPos[1] = WKPos[0];
        WKPos[1].y = 1.7f;
    }
    
    void Update () {
        if (Exclamation.gameObject.activeSelf) {
            ExcObj.LookAt(ARCam,ARCam.up);            
        }
        if (Control.Menu.PromptOn) {

            for (int i=0;i<Control.Menu.Lab.Length;i++) {
                Control.Menu.Lab [i].LookAt (ARCam, ARCam.up);
                // Each line runs from its LineTarget to its label, and is redrawn every frame
                // while the labels are shown.
                Control.Menu.Line [i].SetPosition (1, Control.Menu.Lab [i].position);
                Control.Menu.Line [i].SetPosition (0, Control.Menu.LineTarget [i].position);
            }



        }
	}

    public void FishSLoopAnim(bool b) {
        for(int i = 0; i < ModelFish.Length; i++) {
            Fish F = ModelFish[i];
            // FTween is null until Start has run.
            if (F.FTween != null) {
                if (b) {
                    F.FTween.StartTween();
                } else {
                    F.FTween.StopTween();
                }
            }
        }
    }

    public void setLine() {
        if (Control.Menu.PromptOn) {
            for (int i = 0; i < Control.Menu.Line.Length; i++) {
                Control.Menu.Line[i].SetPosition(0, Control.Menu.LineTarget[i].position);
            }
        }
    }

    public void Gas() {
        SeaAnim.SetTrigger("natural_gas");
    }
    public void Oil() {
        SeaAnim.SetTrigger("oil");
    }
    public void Tidal_ToNight() {
        IsNight = true;
        SeaAnim.SetTrigger("changeNight");
        tp = TweenParameterExtension.StartTween(this, 1.2f, (obj, t, runstate) => {
            SeaBone.localPosition = Vector3.Lerp(SeaPos[0], SeaPos[1], t);
            WuKong.WukonTraget[2].localPosition = Vector3.Lerp(WKPos[0], WKPos[1], t);
        });
    }
    public void Tidal_ToMorning() {
        SeaAnim.SetTrigger("ChangeLight");
        tp = TweenParameterExtension.StartTween(this, 1.2f, (obj, t, runstate) => {
            // Both tidal tweens start from fixed endpoints, so switching in mid-tween snaps to
            // that endpoint first.
            SeaBone.localPosition = Vector3.Lerp(SeaPos[1], SeaPos[0], t);
            WuKong.WukonTraget[2].localPosition = Vector3.Lerp(WKPos[1], WKPos[0], t);
        });
    }
    public void Exc(int st) {
        Exclamation.gameObject.SetActive(true);
        Exclamation.localPosition = ExcTarget[st].localPosition;
        Collider Col= ExcObj.GetComponent<Collider> ();
        // The collider stays off while the mark grows, so it cannot be clicked until the pop-up
        // finishes.
        Col.enabled = false;
        TweenParameter a=TweenParameterExtension.StartTween(this, 0.8f, (obj, t, runstate) => {
            // easeOutBack with LerpUnclamped overshoots past 0.35 before settling.
            ExcObj.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one * 0.35f, t);
        });
        a.CurveType = TweenFunctionType.easeOutBack;
        a.FinalAction = (o) => {
            Col.enabled =true;
        };

    }

    public void ExcClick() {
        ExclamationAnim.SetTrigger("Chack");
    }


    public void ExcMosUp() {
        // Opens the info window for the state WuKong is currently in.
        Control.Menu.PopWindow(WuKong.NowSt);
    }

}
