/*
 * Steps a scene frame by frame and turns text commands into simulated input or inspection. Start
 * hooks console logging for scene loads and quit once, then loads the scene. Frame advances one
 * frame and, when Paced is set, sleeps so real time keeps to Player.Step per frame. Run parses one
 * command line and drives the rest: key, mouse and touch commands set input on Player and run the
 * frames that carry it, click invokes a Button directly, and show reads a member path by
 * reflection through Show and Member. Exceptions from a command are printed rather than thrown.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading;
using DELTA;
using JalviLix.Web;
using QRCode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    // The Unity player's part: plays a scene, runs frames (paced to the clock or not) and turns typed commands into input.
    public static class Host
    {
        /// <summary>
        /// When true, Frame sleeps after each frame so frames follow the wall clock at Player.Step
        /// seconds apiece.
        /// </summary>
        public static bool Paced;
        /// <summary>
        /// Guards the event hookups in Start, so starting a scene again does not add the console
        /// handlers a second time.
        /// </summary>
        static bool registered;
        static readonly Stopwatch clock = Stopwatch.StartNew();
        /// <summary>
        /// Clock time, in seconds, by which the current frame should be finished; only Frame moves
        /// it.
        /// </summary>
        static double due;

        public static void Start(int scene)
        {
            if (!registered)
            {
                registered = true;
                Scenes.Register();
                SceneManager.sceneLoaded += (s, mode) => Console.WriteLine("scene " + s.buildIndex + " loaded");
                Application.quitting += () => Console.WriteLine("quit");
            }
            Player.LoadScene(scene);
        }

        public static void Frame()
        {
            Player.Frame();
            if (Paced)
            {
                // Advances the deadline by one step but never leaves it more than 0.1 s behind the
                // clock, so after a stall only about 0.1 s of frames run unslept to catch up. With
                // Step 0.02, due 1.00 and the clock at 1.50, due becomes 1.40 and no sleep
                // happens.
                due = Math.Max(due + Player.Step, clock.Elapsed.TotalSeconds - 0.1);
                // Time left to the deadline, truncated to whole milliseconds; zero or negative
                // means the frame is late and the next one starts at once.
                int ms = (int)((due - clock.Elapsed.TotalSeconds) * 1000);
                if (ms > 0)
                {
                    Thread.Sleep(ms);
                }
            }
        }

        public static void Wait(float seconds)
        {
            // Converts seconds to a frame count, e.g. 1 s at a 0.02 s step gives 50 frames; a zero
            // or negative count runs none, and a quit ends the wait early.
            for (int n = (int)Math.Round(seconds / Player.Step); n > 0 && !Player.HasQuit; n--)
            {
                Frame();
            }
        }

        // ValidateController.OnEvent: the dialog and the buttons it offers.
        public static void Dialog(ValidateController.ActionType action, Json_Delta.DELTA_Response_CODE code, ValidateController.MessageBoxType box)
        {
            // The action picks the button set first; the box type matters only for other actions,
            // and anything unmatched prints empty brackets.
            string buttons = action == ValidateController.ActionType.OnShowQRCodeButton ? "QR"
                : action == ValidateController.ActionType.OnShowExpirationButton ? "Trial"
                : box == ValidateController.MessageBoxType.OKCancel ? "OK Cancel"
                : box == ValidateController.MessageBoxType.OK ? "OK" : "";
            Console.WriteLine("dialog " + action + " " + code + " [" + buttons + "]");
        }

        // Runs one typed command; false for quit.
        public static bool Run(string line)
        {
            // Words are split on runs of spaces; rest keeps everything after the first word, inner
            // spaces included, so names with spaces reach click, show and scan whole.
            string[] w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string rest = w.Length > 1 ? line.Trim().Substring(w[0].Length).Trim() : "";
            // Missing arguments, bad numbers and missing objects throw inside this block and are
            // printed by the catch, so the command loop keeps going.
            try
            {
                switch (w.Length == 0 ? "" : w[0])
                {
                    case "":
                        break;
                    case "wait":
                        Wait(F(w[1]));
                        break;
                    case "click":
                        Click(rest);
                        break;
                    case "key":
                        // Key names match KeyCode ignoring case; the key is held for one frame and
                        // released on the next.
                        KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), rest, true);
                        Player.SetKey(key, true);
                        Frame();
                        Player.SetKey(key, false);
                        Frame();
                        break;
                    case "mouse":
                        Vector3 at = new Vector3(F(w[1]), F(w[2]), 0);
                        Player.SetMouse(at, true);
                        Frame();
                        Player.SetMouse(at, false);
                        Frame();
                        break;
                    case "drag":
                        // Three frames: a touch starts at the screen centre, jumps by (x, y) with
                        // that same delta, and lifts there; the touches are then cleared without
                        // another frame.
                        Touches(Touch(0, 0, 0, 0, 0, TouchPhase.Began));
                        Touches(Touch(0, F(w[1]), F(w[2]), F(w[1]), F(w[2]), TouchPhase.Moved));
                        Touches(Touch(0, F(w[1]), F(w[2]), 0, 0, TouchPhase.Ended));
                        Player.Touches = new Touch[0];
                        break;
                    case "pinch":
                        // Two fingers on the horizontal line through the centre spread from the
                        // first distance to the second. For "pinch 100 300", d1 = 50 and d2 = 150:
                        // fingers start at -50 and 50, move to -150 and 150 with deltas -100 and
                        // 100, then lift.
                        float d1 = F(w[1]) / 2, d2 = F(w[2]) / 2;
                        Touches(Touch(0, -d1, 0, 0, 0, TouchPhase.Began), Touch(1, d1, 0, 0, 0, TouchPhase.Began));
                        Touches(Touch(0, -d2, 0, d1 - d2, 0, TouchPhase.Moved), Touch(1, d2, 0, d2 - d1, 0, TouchPhase.Moved));
                        Touches(Touch(0, -d2, 0, 0, 0, TouchPhase.Ended), Touch(1, d2, 0, 0, 0, TouchPhase.Ended));
                        Player.Touches = new Touch[0];
                        break;
                    case "card":
                        // The first Menu found gets the number; if there is none the call throws
                        // and the error is printed.
                        Object.FindObjectOfType<Menu>().ShowModel(int.Parse(rest));
                        break;
                    case "lost":
                        Object.FindObjectOfType<Menu>().HideModel();
                        break;
                    case "scan":
                        Object.FindObjectOfType<QRCodeDecodeController>().Scan(rest);
                        break;
                    case "show":
                        Console.WriteLine(rest + " = " + Show(rest));
                        break;
                    case "quit":
                        return false;
                    default:
                        Console.WriteLine("unknown command: " + line);
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(line + ": " + e.Message);
            }
            return true;
        }

        static float F(string s)
        {
            // Invariant culture, so a dot is the decimal mark whatever the machine's locale.
            return float.Parse(s, CultureInfo.InvariantCulture);
        }

        // A UI click reaches a Button that is active, interactable and not under a CanvasGroup that lets clicks through.
        static void Click(string name)
        {
            // Unknown names and objects without a Button print a message; a button that is
            // inactive or not interactable is ignored silently.
            GameObject go = Player.Find(name);
            Button button = go == null ? null : go.GetComponent<Button>();
            if (button == null)
            {
                Console.WriteLine("no button " + name);
                return;
            }
            if (!button.interactable || !go.activeInHierarchy)
            {
                return;
            }
            // Walks from the button up to the root; a CanvasGroup anywhere on that chain with
            // blocksRaycasts off stops the click.
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && !group.blocksRaycasts)
                {
                    return;
                }
            }
            // Calls the listeners directly, so no pointer events run.
            button.onClick.Invoke();
        }

        // A finger at (x, y) from the middle of the screen, moved by (dx, dy) since the last frame.
        static Touch Touch(int finger, float x, float y, float dx, float dy, TouchPhase phase)
        {
            // Offsets are from the screen centre: on an 800 by 600 screen, x = -50 and y = 0 give
            // (350, 300).
            Vector2 at = new Vector2(Player.ScreenWidth / 2f + x, Player.ScreenHeight / 2f + y);
            return new Touch { fingerId = finger, position = at, deltaPosition = new Vector2(dx, dy), phase = phase };
        }

        static void Touches(params Touch[] touches)
        {
            // The touches are the input for one frame; the array stays on Player until replaced.
            Player.Touches = touches;
            Frame();
        }

        // Object/Component.member[.member...]: fields or properties, public or not; an array member may take [index].
        public static object Show(string path)
        {
            // Text before the first slash names the object; with no slash the object itself is
            // returned.
            int slash = path.IndexOf('/');
            GameObject go = Player.Find(slash < 0 ? path : path.Substring(0, slash));
            if (go == null)
            {
                return "no object";
            }
            object o = go;
            string[] members = slash < 0 ? new string[0] : path.Substring(slash + 1).Split('.');
            int first = 0;
            // Only the short type name is compared, e.g. "Camera" in "Main
            // Camera/Camera.fieldOfView"; if no component matches, the first member is read from
            // the GameObject instead.
            foreach (Component c in go.GetComponents<Component>())
            {
                if (members.Length > 0 && c.GetType().Name == members[0])
                {
                    o = c;
                    first = 1;
                    break;
                }
            }
            // Stops at the first null value, which is returned as the string "null".
            for (int i = first; i < members.Length && o != null; i++)
            {
                o = Member(o, members[i]);
            }
            return o == null ? "null" : o;
        }

        static object Member(object o, string name)
        {
            int index = -1, bracket = name.IndexOf('[');
            if (bracket >= 0)
            {
                // Takes the text between the bracket and the last character, so "items[2]" reads
                // index 2 of items; the value is indexed through IList, which arrays implement.
                index = int.Parse(name.Substring(bracket + 1, name.Length - bracket - 2));
                name = name.Substring(0, bracket);
            }
            const BindingFlags any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
            object value = null;
            // Each type is searched for its own members only, moving to the base type when none is
            // found, so private members declared on base classes are reachable; on one type a
            // field wins over a property of the same name.
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, any | BindingFlags.DeclaredOnly);
                PropertyInfo property = t.GetProperty(name, any | BindingFlags.DeclaredOnly);
                if (field != null || property != null)
                {
                    value = field != null ? field.GetValue(o) : property.GetValue(o, null);
                    return index < 0 ? value : ((IList)value)[index];
                }
            }
            // Caught and printed by Run.
            throw new MissingMemberException(o.GetType().Name, name);
        }
    }
}
