/*
 * Each test starts scene 1 through StartAR, which keeps the Main object's Menu, Control, WuKong,
 * Model and Windown components in fields. It then drives the scene with command strings passed to
 * Run (card, lost, wait, click, drag, pinch, mouse) and checks the components' public state. Later
 * Run calls continue the same scene, so what a command leaves behind depends on every command
 * before it. Some tests also set switches directly between commands, such as
 * ValidateController.Expiration_iOS or wukong.NewMoveingOP, or feed raw touches through
 * Player.Touches and Host.Frame.
 */
using System.Linq;
using DELTA;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    // Scene 1 (card, Wukong, menu, info window, touch, labels) through the example's typed commands.
    public class ARSceneTests : SceneTest
    {
        /// <summary>
        /// Set only by StartAR, from the scene's object named Main, so every test calls StartAR
        /// before using them.
        /// </summary>
        Menu menu;
        Control control;
        WuKong wukong;
        Model model;
        Windown window;

        /// <summary>
        /// Starts scene 1 before the lookups so that they find its Main object, then runs the given
        /// commands in order. Called with no commands it only starts the scene, which lets
        /// WukongPath_ByWhereFromAndTo set NewMoveingOP before any card is shown.
        /// </summary>
        void StartAR(params string[] lines)
        {
            Host.Start(1);
            menu = Get<Menu>("Main");
            control = Get<Control>("Main");
            wukong = Get<WuKong>("Main");
            model = Get<Model>("Main");
            window = Get<Windown>("Main");
            Run(lines);
        }

        /// <summary>
        /// Distance between two points, so tests can compare against a tolerance they choose, such
        /// as 0.01, where the Vector3 == operator allows only 1e-5.
        /// </summary>
        static float Off(Vector3 a, Vector3 b)
        {
            return Vector3.Distance(a, b);
        }

        [Fact]
        public void CardShowsTheModel_WukongCirclesTheStartOrFlies()
        {
            StartAR("wait 0.1");
            // The fish position is read before any card, so the NotEqual below shows that the fish
            // moved once card 99 had shown the model.
            Vector3 fish = Find("Fish0").transform.localPosition;
            Run("card 99", "wait 2");
            Assert.True(menu.IsShow);
            Assert.True(Find("ModelObj").activeSelf);
            Assert.True(Off(Vector3.zero, Find("CardPa").transform.localPosition) < 0.01f);
            Assert.All(menu.MenuObj, m => Assert.Equal(Vector2.zero, m.anchoredPosition));
            Assert.NotEqual(fish, Find("Fish0").transform.localPosition);
            Assert.Equal("StartState", wukong.WuKon.parent.name);
            // Card 99 leaves Wukong under StartState, which turns, so its y angle must differ half
            // a second later.
            float turn = wukong.StartState.localEulerAngles.y;
            Run("wait 0.5");
            Assert.NotEqual(turn, wukong.StartState.localEulerAngles.y);
            // After lost, card 1 must take him to Target1 within six seconds.
            Run("lost", "card 1", "wait 6");
            Assert.Equal("Target1", wukong.WuKon.parent.name);
        }

        // On the iOS trial a card other than the tidal one only shows the start.
        [Theory]
        [InlineData(1, "StartState")]
        [InlineData(2, "Target2")]
        public void Card_OnTheIOSTrial_OnlyTidalFlies(int card, string parent)
        {
            // Static switch set before StartAR so that the cards are handled with it on: card 1
            // then keeps Wukong at StartState, while card 2 still takes him to Target2.
            ValidateController.Expiration_iOS = true;
            StartAR("card " + card, "wait 6");
            Assert.Equal(parent, wukong.WuKon.parent.name);
        }

        [Fact]
        public void LostResetsEverything()
        {
            // Each command before lost changes something the assertions check (card 1 shows the
            // model and moves Wukong, Prompt turns the labels on, the drag turns the model), so
            // they test a reset and not untouched defaults.
            StartAR("card 1", "wait 6", "click Prompt", "drag 100 50", "lost");
            Assert.False(menu.IsShow);
            // The three menu items' positions, in MenuObj order, once hidden; while the model is
            // shown they sit at zero.
            Assert.Equal(new[] { new Vector2(-230, 0), new Vector2(230, 0), new Vector2(0, -170) }, menu.MenuObj.Select(m => m.anchoredPosition));
            Assert.All(menu.MenuObj, m => Assert.False(m.gameObject.activeSelf));
            Assert.All(menu.BtnSw, b => Assert.False(b.On));
            Assert.Equal(0f, menu.BtnSw[1].Back.color.a);
            Assert.False(menu.PromptOn);
            Assert.False(Find("ModelObj").activeSelf);
            Assert.False(Find("TalkBack").activeSelf);
            Assert.True(Find("Scan").activeSelf);
            Assert.Equal(new Vector3(0, 100, 0), Find("CardPa").transform.localPosition);
            Assert.Equal("ModelObj", wukong.WuKon.parent.name);
            Assert.Equal(new Vector3(0, 5, 0), wukong.WuKon.localPosition);
            // 99 is the state after lost, while the energy buttons set 0 to 9; the angle and the
            // scale go back to 0 and 1.
            Assert.Equal(99, control.NewState);
            Assert.Equal(0f, control.YAngle);
            Assert.Equal(1f, control.Sc);
        }

        // Both flight modes reach the energy; the narration types while the aside plays (music lowered).
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MenuButtonFliesWukongAndNarrates(bool newMoving)
        {
            StartAR("card 99", "wait 1");
            wukong.NewMoveingOP = newMoving;
            // At 0.9 seconds the flight is still under way and the narration is only partway: one
            // to four letters typed, all a prefix of "Solar".
            Run("click Btn0", "wait 0.9");
            Assert.True(wukong.WKIsMove);
            string typed = menu.TalkText.text;
            Assert.True(typed.Length > 0 && typed.Length < 5 && "Solar".StartsWith(typed), typed);
            Assert.True(menu.AsideAudio.isPlaying);
            Assert.Equal("Aside0", menu.AsideAudio.clip.name);
            // Background music is lowered to 0.3 while the aside plays and is back at 1 once the
            // six further seconds have passed.
            Assert.Equal(0.3f, menu.BGMAudio.volume);
            Run("wait 6");
            Assert.False(wukong.WKIsMove);
            Assert.Equal("Target0", wukong.WuKon.parent.name);
            // The typed text may carry trailing underscores, so they are trimmed before comparing.
            Assert.Equal("Solar", menu.TalkText.text.TrimEnd('_'));
            Assert.Equal(1f, menu.BGMAudio.volume);
        }

        /// <summary>
        /// Joins the waypoint names with spaces, or gives "-" for a null path; a path of Wukong
        /// then Target1 gives "Wukong Target1".
        /// </summary>
        static string Names(Transform[] path)
        {
            return path == null ? "-" : string.Join(" ", path.Select(t => t.name));
        }

        // The way from one energy to the next: over the air, down into the mine (7) or the gas field (4), or under
        // ground between them; the new mode flies it in two legs.
        [Theory]
        [InlineData(true, 99, 1, "Wukong Air0 Air1 Air2 Air3 | Wukong Target1")]
        [InlineData(true, 99, 7, "Wukong Air0 Air1 Air2 Air3 | Wukong Mine0 Mine1 Mine2")]
        [InlineData(true, 99, 4, "Wukong Air0 Air1 Air2 Air3 | Wukong Gas0 Gas1 Gas2")]
        [InlineData(true, 7, 4, "Wukong MineGas1 MineGas0 Gas2 | -")]
        [InlineData(true, 4, 7, "Wukong MineGas0 MineGas1 Mine2 | -")]
        [InlineData(true, 7, 1, "Wukong Mine2 Mine1 Mine0 Air0 Air1 Air2 Air3 | Wukong Target1")]
        [InlineData(true, 4, 1, "Wukong Gas2 Gas1 Gas0 Air0 Air1 Air2 Air3 | Wukong Target1")]
        [InlineData(false, 99, 1, "Wukong Air0 Air1 Air2 Air3 Target1")]
        [InlineData(false, 99, 7, "Wukong Air0 Air1 Air2 Air3 Target7 Mine0 Mine1 Mine2")]
        [InlineData(false, 99, 4, "Wukong Air0 Air1 Air2 Air3 Target4 Gas0 Gas1 Gas2")]
        [InlineData(false, 7, 4, "Wukong MineGas1 MineGas0 Gas2")]
        [InlineData(false, 4, 7, "Wukong MineGas0 MineGas1 Mine2")]
        [InlineData(false, 7, 1, "Wukong Mine2 Mine1 Mine0 Air0 Air1 Air2 Air3 Target1")]
        [InlineData(false, 4, 1, "Wukong Gas2 Gas1 Gas0 Air0 Air1 Air2 Air3 Target1")]
        public void WukongPath_ByWhereFromAndTo(bool newMoving, int from, int to, string path)
        {
            StartAR();
            wukong.NewMoveingOP = newMoving;
            Run("card " + from, "wait 6", "click Btn" + to, "wait 1");
            // For the new mode the two legs are joined with " | " and a null second leg shows as
            // "-". For example, 7 to 4 gives "Wukong MineGas1 MineGas0 Gas2 | -".
            Assert.Equal(path, newMoving ? Names(wukong.path_1) + " | " + Names(wukong.path_2) : Names(wukong.path));
        }

        // Sent again to where he stands (the mine or the gas field), Wukong leaves their waypoints where they are.
        [Theory]
        [InlineData(7)]
        [InlineData(4)]
        public void WukongMove_ToWhereHeStands_KeepsTheMineAndGasWaypoints(int st)
        {
            StartAR("card " + st, "wait 6");
            // Local positions of every MinePath and GasPath waypoint, captured after he has
            // reached st and before the move is asked for again.
            Vector3[] waypoints = wukong.MinePath.Concat(wukong.GasPath).Select(t => t.localPosition).ToArray();
            wukong.NewMoveingOP = false;
            // WukonMove is called directly, with the old mode, rather than through a button click.
            wukong.WukonMove(st);
            Run("wait 1");
            Assert.Equal(waypoints, wukong.MinePath.Concat(wukong.GasPath).Select(t => t.localPosition));
        }

        // What each energy does once Wukong is there; the model turns its side to the front; 2, 3, 5, 6 close the talk
        // and show the exclamation mark instead.
        [Theory]
        [InlineData(0, "Target0", "fly", "")]
        [InlineData(1, "Target1", "fan", "")]
        [InlineData(2, "Target2", "Swim_2", "changeNight")]
        [InlineData(3, "Target3", "Transport_1", "")]
        [InlineData(4, "Gas2", "Fly_tap", "natural_gas")]
        [InlineData(5, "Target5", "Watering", "")]
        [InlineData(6, "Target6", "Swim", "")]
        [InlineData(7, "Mine2", "Mining", "")]
        [InlineData(8, "Target8", "fly", "oil")]
        [InlineData(9, "Target9", "Washa", "")]
        public void Energy_ActsTurnsToFrontAndTalksOrShowsTheMark(int st, string parent, string trigger, string seaTrigger)
        {
            // Seven seconds after the click Wukong has arrived and acted. Energies 4 and 7 end at
            // the last gas or mine waypoint rather than at a Target.
            StartAR("card 99", "wait 1", "click Btn" + st, "wait 7");
            Assert.Equal(parent, wukong.WuKon.parent.name);
            // Only the last Wukong trigger is compared. SeaAnim's triggers are compared whole, so
            // every energy other than 2, 4 and 8 must leave them empty.
            Assert.Equal(trigger, wukong.WukongAnim.Triggers.Last());
            Assert.Equal(seaTrigger, string.Join(" ", model.SeaAnim.Triggers));
            // The sun flow size is 21 only at energy 0 and 7 otherwise. The fossil blend shape is
            // raised only at 4, and the sea bone sits at 1.03 for the tidal energy 2 and at 0.3
            // otherwise, to three decimals.
            Assert.Equal(st == 0 ? 21 : 7, wukong.SunFlow.startSize);
            Assert.Equal(st == 4, model.Fossil.GetBlendShapeWeight(0) > 0);
            Assert.Equal(st == 2 ? 1.03f : 0.3f, model.SeaBone.localPosition.y, 3);
            Assert.Equal(st, control.NewState);
            Assert.False(control.IsRoting);
            // The model must turn so that its rotation maps forward to the same direction as the
            // inverse of Euler(Angles[st]) does, within 0.01; only the forward axis is checked, so
            // roll is not.
            Vector3 front = Quaternion.Inverse(Quaternion.Euler(control.Angles[st])) * Vector3.forward;
            Assert.True(Off(front, control.ModelObj.localRotation * Vector3.forward) < 0.01f);
            // At 2, 3, 5 and 6 the talk box is closed, the text is empty and no aside clip is set.
            // The other energies show Scripts[st] and play the clip named Aside plus the number.
            bool mark = st == 2 || st == 3 || st == 5 || st == 6;
            Assert.Equal(mark, model.Exclamation.gameObject.activeSelf);
            Assert.Equal(!mark, menu.TalkBack.gameObject.activeSelf);
            Assert.Equal(mark ? "" : menu.Scripts[st], menu.TalkText.text.TrimEnd('_'));
            Assert.Equal(mark ? null : "Aside" + st, menu.AsideAudio.clip == null ? null : menu.AsideAudio.clip.name);
            Assert.True(menu.BtnSw[st].On);
            // The rest runs only for the tidal energy.
            if (st != 2) return;
            // Another energy ends the tidal night: the sea and Target2 go back to morning.
            Assert.Equal(1.7f, wukong.WukonTraget[2].localPosition.y, 3);
            // Target2 sits at 1.7 during the night and must come back to 0.5, and ChangeLight
            // follows changeNight in the sea's triggers.
            Run("click Btn0", "wait 8");
            Assert.Equal("changeNight ChangeLight", string.Join(" ", model.SeaAnim.Triggers));
            Assert.Equal(0.3f, model.SeaBone.localPosition.y, 3);
            Assert.Equal(0.5f, wukong.WukonTraget[2].localPosition.y, 3);
        }

        // The chosen button lights up (icon pulses, back fades in); the one before goes off, its icon reset by ObjectCommand.
        [Fact]
        public void ButtonHighlight_FollowsTheChosenEnergy()
        {
            StartAR("card 99", "wait 1", "click Btn0", "wait 4.3");
            Transform icon0 = Find("BtnIcon0").transform, icon1 = Find("BtnIcon1").transform;
            // After 4.3 seconds icon 0 is pulsing, so its scale is not one.
            Assert.NotEqual(Vector3.one, icon0.localScale);
            // Then, 0.45 seconds after Btn1, button 0 is off with a clear back and its icon back
            // at scale one, while button 1 is on, fully opaque behind, and pulsing.
            Run("click Btn1", "wait 0.45");
            Assert.False(menu.BtnSw[0].On);
            Assert.Equal(new Color(0, 0, 0, 0).ToString(), menu.BtnSw[0].Back.color.ToString());
            Assert.Equal(Vector3.one, icon0.localScale);
            Assert.True(menu.BtnSw[1].On);
            Assert.Equal(1f, menu.BtnSw[1].Back.color.a);
            Assert.NotEqual(Vector3.one, icon1.localScale);
        }

        [Fact]
        public void TappingTheExclamationOpensItsWindow()
        {
            // The mouse tap at 640, 297 must land on the exclamation mark that energy 2 shows.
            // That opens window number 0, while PopWindow(5) in a later test opens number 2.
            StartAR("card 99", "wait 1", "click Btn2", "wait 8", "mouse 640 297", "wait 3");
            Assert.Contains("Chack", model.ExclamationAnim.Triggers);
            Assert.True(menu.WindowIsShow);
            Assert.Equal(0, window.Val);
            Assert.Equal("潮汐能", Get<Text>("W0P0M0").text);
            string typing = Get<Text>("W0P0M1").text;
            // Three seconds after the tap the second message is still being typed: the text is a
            // prefix of its script and shorter than ten letters.
            Assert.True(typing.Length > 0 && window.WindowWord[0].Word[0].Script[1].StartsWith(typing) && typing.Length < 10, typing);
            Assert.True(window.AudioSource.isPlaying);
            Assert.Equal("W0P0", window.AudioSource.clip.name);
        }

        // Biomass's window (5 pages): Next stops on the last page, Back on the first; Page shows a page whole; Close.
        [Fact]
        public void PagesStopAtTheEnds_PageShowsAll_CloseCloses()
        {
            StartAR("wait 0.1");
            // PopWindow is called directly, with no card or button, and three seconds later the
            // window is on its first page with Back disabled.
            menu.PopWindow(5);
            Run("wait 3");
            Assert.Equal(2, window.Val);
            Assert.True(window.Next.interactable);
            Assert.False(window.Back.interactable);
            // Page shows the page whole: each message's text equals its script at once, without
            // typing.
            Run("click Page");
            Assert.Equal(window.WindowWord[2].Word[0].Script, window.WindowWord[2].Word[0].Message.Select(m => m.text));
            // Four Nexts walk pages 0 to 4, and each page moves the image 1770 to the left, so the
            // last page sits at -7080. Back then needs four clicks to return to page 0.
            for (int i = 0; i < 4; i++)
            {
                Run("click Next", "wait 1.5");
            }
            Assert.Equal(4, window.PageNum);
            Assert.Equal(-1770 * 4, window.Traget_Image.anchoredPosition.x, 1);
            Assert.False(window.Next.interactable);
            Assert.True(window.Back.interactable);
            for (int i = 0; i < 4; i++)
            {
                Run("click Back", "wait 1.5");
            }
            Assert.Equal(0, window.PageNum);
            Assert.True(window.Next.interactable);
            Assert.False(window.Back.interactable);
            // Close hides the window, fades it to alpha 0, stops it catching raycasts and stops
            // its audio.
            Run("click Close", "wait 2");
            Assert.False(menu.WindowIsShow);
            Assert.Equal(0f, window.WindowCG.alpha);
            Assert.False(window.WindowCG.blocksRaycasts);
            Assert.False(window.AudioSource.isPlaying);
            // The window's own close closes it too.
            menu.PopWindow(5);
            Run("wait 3");
            window.WindowCloesing();
            Run("wait 2");
            Assert.False(menu.WindowIsShow);
            Assert.Equal(0f, window.WindowCG.alpha);
        }

        // One finger turns the model; a pinch zooms by the fingers' spread, held to 1..15.
        [Fact]
        public void DragTurns_PinchZoomsWithinOneToFifteen()
        {
            StartAR("card 99", "wait 2", "drag 100 50", "wait 1");
            // The drag turns by 800 degrees per 720 pixels, with the vertical move going to XAngle
            // and the horizontal one to YAngle: 50 pixels give about 55.56 and 100 give about
            // 111.11.
            Assert.Equal(50 / 720f * 800, control.XAngle, 2);
            Assert.Equal(100 / 720f * 800, control.YAngle, 2);
            // The model's rotation must map forward like the inverse of Euler(XAngle, YAngle, 0)
            // does, within 0.05.
            Vector3 turned = Quaternion.Inverse(Quaternion.Euler(control.XAngle, control.YAngle, 0)) * Vector3.forward;
            Assert.True(Off(turned, control.ModelObj.localRotation * Vector3.forward) < 0.05f);
            // Spreading from 100 to 300 pixels triples the scale from 1 to 3, and the card moves
            // to y -3. From 10 to 300 is thirtyfold, past 15, and from 300 to 10 is a thirtieth,
            // below 1, so those two end on the bounds.
            Run("pinch 100 300", "wait 2");
            Assert.Equal(3f, control.Sc, 2);
            Assert.Equal(-3f, control.CardObjcet.localPosition.y, 1);
            Run("pinch 10 300", "wait 2");
            Assert.Equal(15f, control.Sc);
            Run("pinch 300 10", "wait 2");
            Assert.Equal(1f, control.Sc);
            // A second finger that comes later, and then moves alone, zooms by its spread from the first.
            Touch first = new Touch { position = new Vector2(600, 360), phase = TouchPhase.Began };
            Player.Touches = new[] { first };
            Host.Frame();
            first.phase = TouchPhase.Stationary;
            Player.Touches = new[] { first, new Touch { fingerId = 1, position = new Vector2(700, 360), phase = TouchPhase.Began } };
            Host.Frame();
            // Only the second finger moves, from 700 to 900, so the spread from the first grows
            // from 100 to 300. The scale goes from the 1 left by the last pinch to 3.
            Player.Touches = new[] { first, new Touch { fingerId = 1, position = new Vector2(900, 360), phase = TouchPhase.Moved } };
            Host.Frame();
            Assert.Equal(3f, control.Sc, 2);
        }

        // While Wukong works at 2, 3, 5 or 6 touch does nothing.
        [Theory]
        [InlineData(1, false)]
        [InlineData(2, true)]
        [InlineData(3, true)]
        [InlineData(5, true)]
        [InlineData(6, true)]
        public void Touch_IsBlockedForEnergies2356(int st, bool blocked)
        {
            StartAR("card 99", "wait 1", "click Btn" + st, "wait 5", "drag 100 50", "pinch 100 300");
            // For energy 1 the drag adds about 111.11 to Angles[1].y and the pinch gives 3. At a
            // blocked energy, YAngle stays at Angles[st].y and the scale stays at 1.
            Assert.Equal(control.Angles[st].y + (blocked ? 0 : 100 / 720f * 800), control.YAngle, 2);
            Assert.Equal(blocked ? 1f : 3f, control.Sc, 2);
        }

        // Labels on: shown, facing the camera, lines from their spots to them as the model turns; off again.
        [Fact]
        public void PromptTogglesLabelsThatFaceTheCamera()
        {
            // Labels are turned on before the drag, so they must follow the model's turn.
            StartAR("card 99", "wait 2", "click Prompt", "drag 100 50", "wait 0.3");
            Assert.True(menu.PromptOn);
            Assert.True(menu.PromptObjcet.activeSelf);
            Assert.Equal("PromptOn", menu.PromptIg.sprite.name);
            Transform cam = control.ARCamera.transform;
            for (int i = 0; i < 10; i++)
            {
                Transform lab = menu.Lab[i];
                // A label faces the camera when its forward axis points from it to the camera.
                // Each line runs from its LineTarget (point 0) to the label (point 1), and ten
                // labels are checked.
                Assert.True(Off((cam.position - lab.position).normalized, lab.forward) < 0.01f);
                Assert.True(Off(lab.position, menu.Line[i].GetPosition(1)) < 0.01f);
                Assert.True(Off(menu.LineTarget[i].position, menu.Line[i].GetPosition(0)) < 0.01f);
            }
            Run("click Prompt");
            Assert.False(menu.PromptOn);
            Assert.False(menu.PromptObjcet.activeSelf);
            Assert.Equal("PromptOff", menu.PromptIg.sprite.name);
        }
    }
}
