/*
 * Coordinates the UI around the shown model: showing and hiding it, per-state talk bubbles with
 * typed text and narration, button highlights, the info window and the prompt labels. ShowModel
 * and HideModel also drive Control, Model and WuKong. TalkWindow sends states 2, 3, 5 and 6 to
 * CloseTalk and all others to NormalTalk, which types Scripts[st] while Aside plays
 * AsideAudioClip[st]. The handles WindowIE, TWIE and ASIE are stopped before they are replaced, so
 * at most one of each runs. Background music drops to 0.3 volume during narration or an opening
 * window, and returns to 1 after.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using BelteMex.Tween;
using BelteMex.ProgramTool.Command;

public class Menu : MonoBehaviour {
    private TweenParameter tp, Audiotp;
    public Camera UICam;
    public Control Control;
    public Model Model;
    public Windown Windown;

    [System.Serializable]
    public class ButtonSwitch {
        public Tween UseTween,BackTween;
        public Image Back;
        [HideInInspector]
        public bool On=false;
        public ObjectCommand UnUse;
        public void Sw() {
            if (UseTween.IsPlaying) UseTween.StopTween();
            if(BackTween.IsPlaying)BackTween.StopTween ();
            if (On) {
                UseTween.StartTween ();
                BackTween.StartTween ();
            }
            else {
                UnUse.Invoke();
                Back.color = new Color(0, 0, 0, 0);
            }
        }
    }

    public Tween MenuTween;
    [HideInInspector]
    public ButtonSwitch[] BtnSw;
    public GameObject PromptObjcet;
    public Image PromptIg;
    public Sprite[] PromptSp;

    public GameObject ScanObjcet;
    public Transform CardPa;
    public Transform[] Lab;
    public Transform[] LineTarget;
    public LineRenderer[] Line;
    public RectTransform TalkBack;
    public RectTransform[] MenuObj;
    public Text TalkText;
    public Button[] Btn;
    public AudioSource BGMAudio, AsideAudio;
    public AudioClip[] AsideAudioClip;
    public string[] Scripts;
    public bool PromptOn = false;
    public bool WindowIsShow;
    public bool WindowIsPlaying;
    public static float tarSc;
    public bool IsShow = false;
    Vector2 WindowTraget;
    IEnumerator WindowIE,TWIE,ASIE;
    /// <summary>
    /// The last state sent to WuKong.WukonMove; 99 means none, so the first talk always moves
    /// WuKong.
    /// </summary>
    private int oldst=99;

    void Awake() {
        for (int i=0;i<Btn.Length;i++) {
            // Depends on the hierarchy: the parent's first child carries the back Tween and Image,
            // and the button's children 0 and 1 carry UnUse and the use Tween.
            BtnSw[i].BackTween = Btn[i].transform.parent.GetChild(0).GetComponent<Tween>();
            BtnSw[i].Back= Btn[i].transform.parent.GetChild(0).GetComponent<Image>();
            BtnSw[i].UnUse = Btn[i].transform.GetChild(0).GetComponent<ObjectCommand>();
            BtnSw[i].UseTween= Btn[i].transform.GetChild(1).GetComponent<Tween>();
        }
        for(int i = 0; i < Line.Length; i++) {
            // Only the start point is set here; Model.Update sets the other end at each label.
            Line[i].SetPosition(0, LineTarget[i].position);
        }
    }

    void Start () {
    }

    void ChangeBtn(int st) {
        ButtonSwitch b = BtnSw [st];
        b.Sw ();
    }

    public void ShowModel(int st) {
        ScanObjcet.SetActive(false);
        // LerpUnclamped lets easeOutBack carry the card past 0 before it settles, as it drops from
        // y = 100 over 1.2 s.
        tp = TweenParameterExtension.StartTween(this, 1.2f, (obj, t, runstate) => {
            CardPa.localPosition = Vector3.LerpUnclamped(new Vector3(0, 100, 0), Vector3.zero, t);
        });

        tp.CurveType = TweenFunctionType.easeOutBack;
        IsShow = true;
        Model.FishSLoopAnim(true);
        Model.ModelObj.gameObject.SetActive(true);
        foreach (RectTransform i in MenuObj) i.gameObject.SetActive(true);
        MenuTween.StartTween();

        // && binds tighter than ||, so WuKong starts its start state when st is 99, or when
        // Expiration_iOS is set and st is not 2; otherwise the talk bubble opens.
        if (st == 99|| DELTA.ValidateController.Expiration_iOS && st != 2) {
            Control.Model.WuKong.WKStartState();
        } else {
            TalkWindow(st);
        }
    }

    public void HideModel() {
        // The scan object returns only if the info window is not covering the screen.
        if (!WindowIsShow) ScanObjcet.SetActive(true);
        else ScanObjcet.SetActive(false);
        IsShow = false;
        // Resets the card and Control's targets so the next ShowModel starts from the default
        // pose.
        CardPa.localPosition = new Vector3(0, 100, 0);
        Control.XAngle = 0;
        Control.YAngle = 0;
        Control.Sc = 1;
        Control.NewState = 99;
        Control.CardObjcet.localPosition = new Vector3(0, 1f, 0);
        oldst = 99;
        Control.Model.WuKong.oldst = 99;
        Control.Model.WuKong.HideWuKongState();
        Model.ModelObj.gameObject.SetActive(false);
        Model.Exclamation.gameObject.SetActive(false);
        Model.FishSLoopAnim(false);
        if (MenuTween.IsPlaying) MenuTween.StopTween();
        // Returns the menu panels to fixed start positions before the next MenuTween.
        MenuObj[0].anchoredPosition = new Vector2(-230,0);
        MenuObj[1].anchoredPosition = new Vector2(230, 0);
        MenuObj[2].anchoredPosition = new Vector2(0, -170);
        // While the window is shown, narration and the lowered music volume are left as they are.
        if (WindowIsShow == false) {
            if (ASIE != null) {
                StopCoroutine(ASIE);
                ASIE = null;
            }
            AsideAudio.Stop();
            BGMAudio.volume = 1;
        }
        foreach (RectTransform i in MenuObj)
            i.gameObject.SetActive(false);
        TalkText.text = string.Empty;
        TalkBack.gameObject.SetActive(false);
        for (int i = 0; i < BtnSw.Length; i++) {
            BtnSw[i].On = false;
            ChangeBtn(i);
        }
        // PromptBtn toggles, so it is called only when the labels are on, which switches them off.
        if (PromptOn)
            PromptBtn();
    }

    public void TalkWindow(int st) {
        // Talk requests are dropped while WuKong is moving.
        if (!Control.Model.WuKong.WKIsMove) {
            if (ASIE != null) {
                StopCoroutine(ASIE);
                ASIE = null;
            }
            // WuKong moves only when the state changes, so repeated taps on one state replay the
            // talk in place.
            if (oldst != st) {

                oldst = st;
                Control.Model.WuKong.WukonMove(st);
            }
            if (st == 2 || st == 3 || st == 5 || st == 6)
                CloseTalk(st);
            else NormalTalk(st);
        }
    }

    public void PopWindow(int st) {
        // Ignored while the window is animating or already open.
        if (WindowIsPlaying) return;
        if (WindowIsShow == true) return;
        if (WindowIE != null) {
            StopCoroutine(WindowIE);
            WindowIE = null;
        }
        BGMAudio.volume = .3f;
        WindowIE = Windown.OpeningIE(st);
        StartCoroutine(WindowIE);
    }

    void CloseTalk(int st) {
        if (TWIE != null) {
            StopCoroutine(TWIE);
            TWIE = null;
        }       
        for (int i = 0; i < BtnSw.Length; i++) {
            BtnSw[i].On = false;
            ChangeBtn(i);
        }       
        // These states highlight their button, but collapse the bubble and stop narration instead
        // of talking.
        BtnSw [st].On = true;
        ChangeBtn(st);       
        AsideAudio.Stop();
        BGMAudio.volume = 1;

        Vector2 Size = TalkBack.sizeDelta;

        // The start height is read anew each step, so the bubble shrinks faster than linear yet
        // still ends at 10 when t is 1.
        tp = TweenParameterExtension.StartTween(this, 0.6f, (obj, t, runstate) => {
            Vector2 OriSize = TalkBack.sizeDelta;
            TalkBack.sizeDelta = Vector2.Lerp(new Vector2(OriSize.x, OriSize.y), new Vector2(OriSize.x, 10), t);
        });
        tp.FinalAction = (o) => { TalkBack.gameObject.SetActive(false); };
        tp.CurveType = TweenFunctionType.easeOutBack;
    }

    public void CloseWindow() {
        if (WindowIsPlaying) return; 
        if (!WindowIsShow) return;
        if (WindowIE != null) {
            StopCoroutine(WindowIE);
            WindowIE = null;
        }
        BGMAudio.volume = 1;
        if (!IsShow) ScanObjcet.SetActive(true);
        else ScanObjcet.SetActive(false);
        WindowIE = Windown.CloesingIE();
        StartCoroutine(WindowIE);
    }

    void NormalTalk(int st) {
        if (TWIE != null) {
            StopCoroutine(TWIE);
            TWIE = null;
        }
        TWIE = TalkWorld(st);
        TalkBack.gameObject.SetActive(true);

        for (int i = 0; i < BtnSw.Length; i++) {
            BtnSw[i].On = false;
            ChangeBtn(i);
        }
        BtnSw[st].On = true;
        ChangeBtn(st);

        float ir = 23f, DefaultY = 135, DefaultOffset = 80;
        // Estimates line count at 23 characters per line: a 50-character script gives r ≈ 2.17,
        // which truncates to 2, for a height of 135 + 160 = 295.
        float r = Scripts[st].Length / ir;
        Vector2 TarSize = new Vector2(330, DefaultY + DefaultOffset * (int)r);

        float dts = 0;
        float Default1 = 7.5f;
        float Default2 = 47.5f;
        if ((int)r == 0) dts = Default1;
        else dts = Default2 * (int)r;
        TalkText.text = string.Empty;

        // The tween is created unstarted so the actions can be attached before StartTween. The
        // first half holds the height at 10, and the second half grows it to TarSize.y.
        tp = TweenParameterExtension.CreateTween(this, 0.8f, (obj, t, runstate) => {
            Vector2 OriSize = TalkBack.sizeDelta;
            if (t <= 0.5f)
                TalkBack.sizeDelta = Vector2.Lerp(new Vector2(OriSize.x, 10), new Vector2(OriSize.x, 10), t / 0.5f);
            else
                TalkBack.sizeDelta = Vector2.Lerp(new Vector2(OriSize.x, 10), new Vector2(OriSize.x, TarSize.y), (t - 0.5f) / 0.5f);
        });
        tp.CurveType = TweenFunctionType.easeOutCubic;
        // Stops narration left from an earlier talk and restores the music.
        tp.StartAction = (op) => {
            if (AsideAudio.isPlaying) {
                AsideAudio.Stop();
                if (BGMAudio.volume != 1)
                    BGMAudio.volume = 1;
            }
        };
        tp.FinalAction = (o) => {
            // Typing begins only once the bubble is fully open.
            StartCoroutine(TWIE);
        };
        tp.StartTween();
    }

    IEnumerator TalkWorld(int st) {
        Aside(st);
        string recode = Scripts[st];
        string s = string.Empty;
        // One character every 0.04 s, so 50 characters take about 2 s.
        foreach (char tmp in recode) {
            s += tmp;
            TalkText.text = s;
            yield return new WaitForSeconds(0.04f);
        }
        float tt = 0;
        // Blinks a trailing underscore four times at 1.6 s per blink, then leaves the plain text.
        while (tt < 4) {
            TalkText.text = s + "_";
            yield return new WaitForSeconds(0.8f);
            TalkText.text = s;
            yield return new WaitForSeconds(0.8f);
            tt++;
        }
    }

    public void PromptBtn() {
        PromptOn = !PromptOn;
        PromptObjcet.SetActive(PromptOn);
        // PromptSp[0] is the off icon and PromptSp[1] is the on icon.
        if (!PromptOn) {
            PromptIg.sprite = PromptSp[0];
        }
        else
            PromptIg.sprite = PromptSp[1];
    }

    public void Aside(int st) {
        if (ASIE != null) {
            StopCoroutine(ASIE);
            ASIE = null;
        }
        ASIE = AsideIE(st);
        StartCoroutine(ASIE);
    }

    /// <summary>
    /// If this coroutine is stopped early, the volume restore at the end never runs, so HideModel
    /// and CloseTalk set the volume to 1 themselves.
    /// </summary>
    IEnumerator AsideIE(int st) {
        AsideAudio.Stop();
        BGMAudio.volume = .3f;
        AsideAudio.clip = AsideAudioClip[st];
        AsideAudio.Play();
        while (AsideAudio.isPlaying) {
            yield return new WaitForEndOfFrame();
        }
        BGMAudio.volume = 1;
    }
}
