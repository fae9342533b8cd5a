/*
 * Builds two scenes in code and registers them with Player: Loading under build index 0 and AR
 * under build index 1. Each builder creates its objects through Make, Ui, Points and MakeButton,
 * sets the components' public fields to point at one another and adds listeners to their events.
 * Loading connects a Json_Delta web component, which posts encrypted requests to ServerUrl, to a
 * ValidateController, whose Valid_Finish starts the loading screen's LoadSec. AR puts Control,
 * Model, Menu, Windown and WuKong on one Main object and places their targets with Spot, so that
 * every energy index from 0 to 9 means the same place on the card. ServerUrl is copied when
 * Loading runs, so it must be set before scene 0 is built.
 */
using System;
using BelteMex.Network;
using BelteMex.Operation;
using BelteMex.ProgramTool.Command;
using BelteMex.PropertyDrawerLib;
using BelteMex.Tween;
using DELTA;
using JalviLix.Web;
using QRCode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Example
{
    // The Unity project's two scenes (build indexes 0 and 1): the objects, their serialized fields and events.
    public static class Scenes
    {
        // Settings of this installation (DataSafe-wrapped encryption keys, not licence keys).
        public const string AesKey = "IW1Aj1tM9qsQuTpTfCpPkX0V175J4A/edfl18rpb8UJIlT/fna5N/w==";
        public const string RecordKey = "LbDBUIrtojJoyPrRuHfpInY2T6EYaGORO879OMQY+Yvorps+zI24qg==";
        /// <summary>
        /// Read only inside Loading, so a value assigned after scene 0 has been built does not
        /// reach the Json_Delta that was already made.
        /// </summary>
        public static string ServerUrl;

        /// <summary>
        /// Only hands over the two builder methods, keyed by build index; no object is created
        /// here.
        /// </summary>
        public static void Register()
        {
            Player.AddScene(0, Loading);
            Player.AddScene(1, AR);
        }

        /// <summary>
        /// The GameObject constructor adds the given components. The position is always applied as
        /// a local position, which for a root object is its world position; CardPa at (0,100,0)
        /// with CardObjcet at (0,1,0) puts the card at world (0,101,0).
        /// </summary>
        static Transform Make(string name, Transform parent, Vector3 position, params Type[] components)
        {
            Transform t = new GameObject(name, components).transform;
            if (parent != null)
            {
                // Assigning parent keeps the world pose, so the local rotation and scale are reset
                // afterwards; without this a child would carry the inverse of its parent's
                // rotation and scale.
                t.parent = parent;
                t.localRotation = Quaternion.identity;
                t.localScale = Vector3.one;
            }
            t.localPosition = position;
            return t;
        }

        /// <summary>
        /// RectTransform is put first so the GameObject is created with it instead of a plain
        /// Transform; the cast in the return depends on that entry. UI objects always start at
        /// local zero, and callers move them with anchoredPosition.
        /// </summary>
        static RectTransform Ui(string name, Transform parent, params Type[] components)
        {
            Type[] all = new Type[components.Length + 1];
            all[0] = typeof(RectTransform);
            components.CopyTo(all, 1);
            return (RectTransform)Make(name, parent, Vector3.zero, all);
        }

        /// <summary>
        /// Names get the index appended ("Target" gives Target0 to Target9), and each point gets
        /// its own copies of the components; an empty array gives an empty result.
        /// </summary>
        static Transform[] Points(string name, Transform parent, Vector3[] at, params Type[] components)
        {
            Transform[] points = new Transform[at.Length];
            for (int i = 0; i < at.Length; i++)
            {
                points[i] = Make(name + i, parent, at[i], components);
            }
            return points;
        }

        /// <summary>
        /// Listeners run in the order given, so the Cancel button calls check.Cancel before
        /// check.Continue.
        /// </summary>
        static Button MakeButton(string name, Transform parent, params UnityAction[] onClick)
        {
            Button button = Ui(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
            foreach (UnityAction action in onClick)
            {
                button.onClick.AddListener(action);
            }
            return button;
        }

        static AudioClip Clip(string name, float seconds)
        {
            // Mono clip at 44100 Hz with 44100 × seconds samples, truncated to int: 2 s gives
            // 88200 samples.
            return AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
        }

        /// <summary>
        /// Replaces Targets with a single entry, so any target set on the tween earlier is dropped.
        /// </summary>
        static void SetTween(Tween tween, float duration, TweenFunctionType curve, LoopType loop, Component target, Vector4 from, Vector4 to)
        {
            tween.Duration = duration;
            tween.CurveType = curve;
            tween.Loop = loop;
            tween.Targets = new[] { new TweenTarget { Target = target, From = from, To = to } };
        }

        static void Loading()
        {
            Camera uiCam = Make("UICam", null, Vector3.zero, typeof(Camera)).GetComponent<Camera>();
            RectTransform canvas = Ui("Canvas", null);
            LoadingSence loading = Make("Loading", null, Vector3.zero, typeof(LoadingSence)).GetComponent<LoadingSence>();
            loading.UICam = uiCam;
            loading.BGObjcet = Ui("BG", canvas, typeof(Image));
            loading.LoadingObject = Ui("LoadingObject", canvas).gameObject;
            loading.LoadPanel = Ui("LoadPanel", loading.LoadingObject.transform, typeof(Image)).GetComponent<Image>();
            loading.percent = Ui("Percent", loading.LoadingObject.transform, typeof(Text)).GetComponent<Text>();
            // Deactivated only after its children are made; the children keep their own active
            // flags and show again when LoadingObject is activated.
            loading.LoadingObject.SetActive(false);
            loading.BlackCover = Ui("BlackCover", canvas, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            loading.BlackCover.alpha = 0;
            loading.QuitCG = Ui("QuitHint", canvas, typeof(Text), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            loading.QuitCG.alpha = 0;
            // Stays hidden until OnQR_Code_Reset shows it, and is hidden again when
            // OnQR_Code_Finish fires.
            loading.QRCodeObject = Ui("QRCodeObject", canvas, typeof(QRCodeDecodeController)).gameObject;
            loading.QRCodeObject.SetActive(false);
            loading.Point = Ui("Point", canvas, typeof(Image)).gameObject;
            loading.Point.SetActive(false);

            // Checker and web component share one GameObject; the listeners below connect them in
            // both directions.
            Transform licence = Make("Licence", null, Vector3.zero, typeof(ValidateController), typeof(Json_Delta));
            ValidateController check = licence.GetComponent<ValidateController>();
            Json_Delta web = licence.GetComponent<Json_Delta>();
            // Copies the current ServerUrl; later changes to the static field are not seen.
            web.URL = ServerUrl;
            web.GET = false;
            web.POST = true;
            web.POST_Mode = Json_POST_Mode.ByToken;
            web.Encrypted = true;
            // Receives the wrapped key setting as it stands, the same form the WebServer
            // constructor takes.
            web.AES_KEY = AesKey;
            web.UseTimeOut = true;
            web.TimeOutValue = 10;
            // Licence responses, state responses and errors from the web component are each passed
            // to the matching handler on the checker.
            web.OnDELTA_Response.AddListener(check.On_DELTA_Response);
            web.OnSTATE_Response.AddListener(check.On_STATE_Response);
            web.OnError.AddListener(check.OnWebError);
            check.Web = web;
            check.ProductName = "悟空小學堂";
            check.AutoStart = true;
            check.PassValidate = false;
            check.Key = RecordKey;
            check.QRCodeController = loading.QRCodeObject.GetComponent<QRCodeDecodeController>();
            check.OnEvent.AddListener(Host.Dialog);
            check.NoticeResume.AddListener(check.Continue);
            check.OnQR_Code_Reset.AddListener(() => loading.QRCodeObject.SetActive(true));
            // The scanner object is hidden and the check continues whatever the result passed in.
            check.OnQR_Code_Finish.AddListener(ok =>
            {
                loading.QRCodeObject.SetActive(false);
                check.Continue();
            });
            // When validation finishes, the loading screen's LoadSec takes over.
            check.Valid_Finish.AddListener(loading.LoadSec);
            MakeButton("QR", canvas, check.UseLicenseKey);
            MakeButton("Trial", canvas, check.UseExpiration);
            MakeButton("OK", canvas, check.OK);
            MakeButton("Cancel", canvas, check.Cancel, check.Continue);
        }

        // Where Wukong works for energy i on the card: the sun above the middle, the others round the edge.
        static Vector3 Spot(int i)
        {
            float[] height = { 8, 4, 0.5f, 3, 3, 3, 1, 1, 2, 2 };
            // Angle in steps of π/5 (36°) and radius 12, except for index 0, which sits at the
            // centre. For i = 5: sin π ≈ 0, cos π = −1, height 3, giving (0, 3, −12); for i = 3
            // (108°): about (11.41, 3, −3.71). Any i outside 0 to 9 throws on height[i].
            double a = i * Math.PI / 5;
            float r = i == 0 ? 0 : 12;
            return new Vector3(r * (float)Math.Sin(a), height[i], r * (float)Math.Cos(a));
        }

        /// <summary>
        /// Repeated indexes give repeated points; HeatPath passes 9 twice with offset (0,−2,0), so
        /// both points are about (−7.05, 0, 9.71).
        /// </summary>
        static Vector3[] Spots(Vector3 offset, params int[] energies)
        {
            Vector3[] at = new Vector3[energies.Length];
            for (int i = 0; i < at.Length; i++)
            {
                at[i] = Spot(energies[i]) + offset;
            }
            return at;
        }

        static void AR()
        {
            // Placed at (0,50,−50) and pitched 45° down, so the view axis runs through the world
            // origin.
            Transform arCam = Make("ARCamera", null, new Vector3(0, 50, -50), typeof(Camera), typeof(MouseEventSystem));
            arCam.localEulerAngles = new Vector3(45, 0, 0);
            arCam.GetComponent<MouseEventSystem>().TargetCamera = arCam.GetComponent<Camera>();
            Camera uiCam = Make("UICam", null, Vector3.zero, typeof(Camera)).GetComponent<Camera>();
            // All five controllers share one GameObject, so each GetComponent below finds them on
            // main.
            Transform main = Make("Main", null, Vector3.zero, typeof(Control), typeof(Model), typeof(Menu), typeof(Windown), typeof(WuKong));
            Control control = main.GetComponent<Control>();
            Model model = main.GetComponent<Model>();
            Menu menu = main.GetComponent<Menu>();
            Windown window = main.GetComponent<Windown>();
            WuKong wukong = main.GetComponent<WuKong>();
            int[] all = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 };

            // The card: CardPa > CardObjcet > ModelObj, in the model's units (about 40 across).
            Transform cardPa = Make("CardPa", null, new Vector3(0, 100, 0));
            Transform card = Make("CardObjcet", cardPa, new Vector3(0, 1, 0));
            Transform modelObj = Make("ModelObj", card, Vector3.zero);
            wukong.Model = model;
            wukong.ModelObj = modelObj;
            wukong.WuKon = Make("Wukong", modelObj, new Vector3(0, 5, 0), typeof(Animator));
            wukong.WukongAnim = wukong.WuKon.GetComponent<Animator>();
            wukong.Transfiguration = Make("Transfiguration", wukong.WuKon, Vector3.zero, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            wukong.StartState = Make("StartState", modelObj, new Vector3(0, 5, 0));
            // Target i sits at Spot(i), so the energy index doubles as the array index; targets 0
            // and 3 are used as parents below.
            wukong.WukonTraget = Points("Target", modelObj, Spots(Vector3.zero, all));
            wukong.SunFlow = Make("SunFlow", wukong.WukonTraget[0], Vector3.zero, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            wukong.SunFlow.startSize = 7;
            // new Vector3[2] holds two zero vectors, so both particle systems sit on the sun
            // target itself.
            wukong.SolarPart = Array.ConvertAll(Points("SolarPart", wukong.WukonTraget[0], new Vector3[2], typeof(ParticleSystem)),
                t => t.GetComponent<ParticleSystem>());
            wukong.AirPath = Points("Air", modelObj, new[] { new Vector3(-6, 5, 0), new Vector3(-2, 5, 0), new Vector3(2, 5, 0), new Vector3(6, 5, 0) });
            wukong.MinePath = Points("Mine", modelObj, new[] { new Vector3(-11, 0, -3.5f), new Vector3(-10, -2, -3), new Vector3(-9, -3, -2.5f) });
            wukong.GasPath = Points("Gas", modelObj, new[] { new Vector3(7, 1, -9.5f), new Vector3(7, -1, -9), new Vector3(7, -2, -8) });
            wukong.MineGasPath = Points("MineGas", modelObj, new[] { new Vector3(-3, -4, -5), new Vector3(3, -4, -7) });
            // Parented to target 3, so these offsets move with Spot(3) and are not measured from
            // the card centre.
            wukong.NuclearPath = Points("Nuclear", wukong.WukonTraget[3], new[] { Vector3.zero, new Vector3(2, 1, 0), new Vector3(4, 0, 0) });
            wukong.HeatPath = Points("Heat", modelObj, Spots(new Vector3(0, -2, 0), 9, 9));
            wukong.NewMoveingOP = true;

            model.Control = control;
            model.WuKong = wukong;
            model.ModelObj = modelObj;
            Transform sea = Make("Sea", modelObj, Vector3.zero, typeof(Animator));
            model.SeaAnim = sea.GetComponent<Animator>();
            model.SeaBone = Make("SeaBone", sea, new Vector3(0, 0.3f, 0));
            model.Fossil = Make("Fossil", modelObj, new Vector3(2, -3, -8), typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>();
            model.FishPathPa = Make("FishPath", modelObj, Vector3.zero);
            model.ModelFish = new Fish[2];
            for (int f = 0; f < 2; f++)
            {
                // Centres (8, 0.2, 4) for f = 0 and (4, 0.2, 8) for f = 1.
                Vector3 centre = new Vector3(8 - 4 * f, 0.2f, 4 + 4 * f);
                Vector3[] at = new Vector3[5];
                for (int k = 0; k < 5; k++)
                {
                    // Points at radius 2 in 90° steps: k = 0 is +z, 1 is +x, 2 is −z, 3 is −x. For
                    // fish 0 this gives (8,0.2,6), (10,0.2,4), (8,0.2,2), (6,0.2,4).
                    at[k] = centre + 2 * new Vector3((float)Math.Sin(k * Math.PI / 2), 0, (float)Math.Cos(k * Math.PI / 2));
                }
                // The fifth point is copied from the first so the path closes exactly; sin and cos
                // of 2π would be off by rounding.
                at[4] = at[0];
                Fish fish = new Fish { FishObj = Make("Fish" + f, model.FishPathPa, at[0]), Path = Points("Fish" + f + "Path", model.FishPathPa, at) };
                for (int k = 0; k < 5; k++)
                {
                    // Yaw 90·(k % 4) + 90 gives 90, 180, 270, 360, 90, so the closing point faces
                    // the same way as the first.
                    fish.Path[k].localEulerAngles = new Vector3(0, 90 * (k % 4) + 90, 0);
                }
                model.ModelFish[f] = fish;
            }
            Transform exc = Make("Exclamation", modelObj, Vector3.zero, typeof(Animator), typeof(SphereCollider), typeof(MouseEventObject));
            exc.GetComponent<SphereCollider>().radius = 4;
            exc.GetComponent<MouseEventObject>().OnMouseDown.AddListener(model.ExcClick);
            exc.GetComponent<MouseEventObject>().OnMouseUp.AddListener(model.ExcMosUp);
            model.Exclamation = exc;
            model.ExclamationAnim = exc.GetComponent<Animator>();
            // Exclamation targets at energies 2, 3, 5 and 6, raised 4 above their spots.
            model.ExcTarget = Points("ExcTarget", modelObj, Spots(new Vector3(0, 4, 0), 2, 3, 5, 6));
            exc.gameObject.SetActive(false);

            menu.UICam = uiCam;
            menu.Control = control;
            menu.Model = model;
            menu.Windown = window;
            menu.CardPa = cardPa;
            menu.PromptObjcet = Make("Labels", modelObj, Vector3.zero).gameObject;
            // Label i sits 5 above Spot(i), and LineTarget i below sits on Spot(i) itself, so the
            // two arrays pair up by index.
            menu.Lab = Points("Lab", menu.PromptObjcet.transform, Spots(new Vector3(0, 5, 0), all), typeof(LineRenderer));
            menu.Line = Array.ConvertAll(menu.Lab, t => t.GetComponent<LineRenderer>());
            menu.LineTarget = Points("LineTarget", modelObj, Spots(Vector3.zero, all));
            menu.PromptObjcet.SetActive(false);
            // Deactivating modelObj hides everything built under it: Wukong, the sea, the fish,
            // the exclamation mark and the labels.
            modelObj.gameObject.SetActive(false);

            // The UI: three menu panels sliding in, ten energy buttons, the prompt button, the talk bubble.
            RectTransform canvas = Ui("Canvas", null, typeof(Tween));
            menu.MenuTween = canvas.GetComponent<Tween>();
            menu.MenuObj = new[] { Ui("MenuLeft", canvas), Ui("MenuRight", canvas), Ui("MenuBottom", canvas) };
            // Offsets off screen: the left panel 230 to the left, the right panel 230 to the
            // right, the bottom panel 170 down.
            Vector2[] hidden = { new Vector2(-230, 0), new Vector2(230, 0), new Vector2(0, -170) };
            menu.MenuTween.Duration = 0.6f;
            menu.MenuTween.CurveType = TweenFunctionType.easeOutBack;
            menu.MenuTween.Targets = new TweenTarget[3];
            for (int i = 0; i < 3; i++)
            {
                menu.MenuObj[i].anchoredPosition = hidden[i];
                // Each target runs from its hidden offset to (0,0), so all three panels move to
                // their anchors together in 0.6 s.
                menu.MenuTween.Targets[i] = new TweenTarget { Target = menu.MenuObj[i], From = new Vector4(hidden[i].x, hidden[i].y, 0, 0), To = new Vector4(0, 0, 0, 0) };
                menu.MenuObj[i].gameObject.SetActive(false);
            }
            menu.Btn = new Button[10];
            menu.BtnSw = new Menu.ButtonSwitch[10];
            for (int i = 0; i < 10; i++)
            {
                // Each lambda captures its own copy; the for loop variable is a single variable,
                // so capturing i directly would give TalkWindow(10) for every button.
                int st = i;
                // i / 5 puts buttons 0 to 4 on the left panel and 5 to 9 on the right; y runs 200,
                // 100, 0, −100, −200, so button 7 is on the right panel at y = 0.
                RectTransform slot = Ui("BtnSlot" + i, menu.MenuObj[i / 5]);
                slot.anchoredPosition = new Vector2(0, 200 - 100 * (i % 5));
                RectTransform back = Ui("BtnBack" + i, slot, typeof(Image), typeof(Tween));
                // Starts fully transparent; its tween runs the fourth value from 0 to 1 over 0.3
                // s.
                back.GetComponent<Image>().color = new Color(0, 0, 0, 0);
                SetTween(back.GetComponent<Tween>(), 0.3f, TweenFunctionType.linear, LoopType.None,
                    back.GetComponent<Image>(), new Vector4(1, 1, 1, 0), new Vector4(1, 1, 1, 1));
                menu.Btn[i] = MakeButton("Btn" + i, slot, () => menu.TalkWindow(st));
                // Holds one call, set_localScale with (1,1,1) on the icon, which gives back the
                // scale that the icon's ping-pong tween moves between 1 and 1.15.
                Transform off = Make("BtnOff" + i, menu.Btn[i].transform, Vector3.zero, typeof(ObjectCommand));
                Transform icon = Make("BtnIcon" + i, menu.Btn[i].transform, Vector3.zero, typeof(Image), typeof(Tween));
                SetTween(icon.GetComponent<Tween>(), 0.6f, TweenFunctionType.easeInOutQuad, LoopType.PingPong,
                    icon, new Vector4(1, 1, 1, 0), new Vector4(1.15f, 1.15f, 1, 0));
                off.GetComponent<ObjectCommand>().Commands = new[]
                {
                    new MethodCommand
                    {
                        CurrentComponent = icon,
                        TargetMethod = "set_localScale",
                        MethodInfo = "Void set_localScale(UnityEngine.Vector3)",
                        GenericTypes = new string[0],
                        Arguments = new[]
                        {
                            new MethodCommandArgument { Type = MethodCommandArgument.ArgType.Vector3, FloatValue = 1, FloatValue2 = 1, FloatValue3 = 1 }
                        }
                    }
                };
                menu.BtnSw[i] = new Menu.ButtonSwitch();
            }
            menu.PromptSp = new[] { new Sprite { name = "PromptOff" }, new Sprite { name = "PromptOn" } };
            // The prompt button goes on the bottom panel and starts with PromptSp[0], the off
            // sprite.
            menu.PromptIg = MakeButton("Prompt", menu.MenuObj[2], menu.PromptBtn).GetComponent<Image>();
            menu.PromptIg.sprite = menu.PromptSp[0];
            menu.TalkBack = Ui("TalkBack", canvas, typeof(Image));
            menu.TalkBack.sizeDelta = new Vector2(330, 10);
            menu.TalkText = Ui("TalkText", menu.TalkBack, typeof(Text)).GetComponent<Text>();
            menu.TalkBack.gameObject.SetActive(false);
            menu.ScanObjcet = Ui("Scan", canvas, typeof(Image)).gameObject;
            control.QuitCG = Ui("QuitHint", canvas, typeof(Text), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            control.QuitCG.alpha = 0;
            menu.BGMAudio = Make("BGM", main, Vector3.zero, typeof(AudioSource)).GetComponent<AudioSource>();
            menu.AsideAudio = Make("Aside", main, Vector3.zero, typeof(AudioSource)).GetComponent<AudioSource>();
            // One 2 s clip per energy index, in the same order as Scripts and Spot.
            menu.AsideAudioClip = new AudioClip[10];
            for (int i = 0; i < 10; i++)
            {
                menu.AsideAudioClip[i] = Clip("Aside" + i, 2);
            }
            menu.Scripts = new[] { "Solar", "Wind", "Tidal", "Nuclear", "Natural gas", "Biomass", "Hydraulic", "Coal mine", "Oil", "Geothermal heat" };

            // The info window: four windows (tidal, nuclear, biomass, hydraulic) of pages side by side, 1770 apart.
            window.Menu = menu;
            window.AudioSource = Make("WindowAudio", main, Vector3.zero, typeof(AudioSource)).GetComponent<AudioSource>();
            RectTransform frame = Ui("Window", canvas, typeof(CanvasGroup));
            window.WindowCG = frame.GetComponent<CanvasGroup>();
            window.BlakcCG = Ui("Black", frame, typeof(Image), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            window.WindowImage = Ui("WindowImage", frame, typeof(Image));
            RectTransform anim = Ui("Anim", window.WindowImage, typeof(CanvasGroup));
            window.AnimCG = anim.GetComponent<CanvasGroup>();
            window.AnimBlackObjcet = new[] { Ui("AnimBlack0", anim, typeof(Image)), Ui("AnimBlack1", anim, typeof(Image)) };
            window.Traget_Image = Ui("Pages", anim);
            window.Next = MakeButton("Next", anim, window.NextPage);
            window.Back = MakeButton("Back", anim, window.BackPage);
            MakeButton("Page", anim, window.PageAnimSpeed);
            MakeButton("Close", anim, menu.CloseWindow);
            window.WindowTarget = new RectTransform[10];
            for (int i = 0; i < 10; i++)
            {
                window.WindowTarget[i] = Ui("WindowTarget" + i, canvas);
                // Same y values as the button slots, with x = −560 for indexes 0 to 4 and 560 for
                // 5 to 9, so each target lines up beside the panel of its button.
                window.WindowTarget[i].anchoredPosition = new Vector2(i < 5 ? -560 : 560, 200 - 100 * (i % 5));
            }
            // One row per window; entry j is the number of Text messages on page j, so the windows
            // get 6, 9, 5 and 6 pages.
            int[][] messages =
            {
                new[] { 2, 2, 2, 2, 9, 9 },
                new[] { 2, 2, 2, 2, 2, 2, 7, 5, 9 },
                new[] { 2, 2, 2, 2, 2 },
                new[] { 2, 2, 4, 5, 9, 2 }
            };
            // Matches the longest window, row 1, which has 9 pages.
            window.TotalPages = 9;
            window.WindowWord = new WindowWord[4];
            for (int i = 0; i < 4; i++)
            {
                window.WindowWord[i] = new WindowWord { Word = new Word[messages[i].Length] };
                for (int j = 0; j < messages[i].Length; j++)
                {
                    RectTransform page = Ui("W" + i + "P" + j, window.Traget_Image);
                    // Pages are laid out 1770 apart along x: page 3 is at 5310.
                    page.anchoredPosition = new Vector2(1770 * j, 0);
                    // One 3 s clip per page; window 1, page 6 gets 7 Text objects, named W1P6M0 to
                    // W1P6M6.
                    Word word = new Word { Sce = page.gameObject, WordAudio = new[] { Clip("W" + i + "P" + j, 3) }, Message = new Text[messages[i][j]] };
                    for (int k = 0; k < word.Message.Length; k++)
                    {
                        word.Message[k] = Ui("W" + i + "P" + j + "M" + k, page, typeof(Text)).GetComponent<Text>();
                    }
                    window.WindowWord[i].Word[j] = word;
                }
            }

            control.Model = model;
            control.Menu = menu;
            control.ARCamera = arCam.GetComponent<Camera>();
            control.ARCT = Make("ARCT", null, Vector3.zero);
            control.ARCOMT = Make("ARCOMT", null, Vector3.zero);
            control.ModelObj = modelObj;
            control.CardObjcet = card;
            control.Angles = new Vector3[10];
            for (int i = 0; i < 10; i++)
            {
                // y = 36·i − 180: index 0 gives −180, 5 gives 0 and 9 gives 144. Each entry is
                // Spot's angle for that index minus 180°.
                control.Angles[i] = new Vector3(0, 36 * i - 180, 0);
            }
        }
    }
}
