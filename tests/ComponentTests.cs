/*
 * Drives scene components frame by frame and checks what they do to transforms, colours, texts,
 * pooled rows and callbacks. ComponentKit advances the engine in fixed steps with
 * PlayerLoop.RunFrame and reads and writes non-public fields by reflection. It also destroys test
 * objects and runs one short frame so they are gone before the next case. ComponentLogCapture
 * stands in for Console.Out while it lives, so Debug output can be searched, and it must be
 * disposed to put the previous writer back. Every test class joins the xunit "Engine" collection,
 * so these cases run one after another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Mapbox.Unity.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Shearing.Tests
{
    // Components that a scene or prefab attaches and nothing in src/ calls.
    static class ComponentKit
    {
        /// <summary>
        /// Runs Math.Round(seconds / step) frames of step seconds each, so time advances in whole
        /// steps: Run(0.5f) is 2 frames of 0.25, Run(10.25f) is 41, Run(0.5f, 0.1f) is 5.
        /// Math.Round sends halves to even, so a ratio of 2.5 gives 2 frames, and zero or negative
        /// seconds run nothing.
        /// </summary>
        public static void Run(float seconds, float step = 0.25f)
        {
            for (int i = (int)Math.Round(seconds / step); i > 0; i--) PlayerLoop.RunFrame(step);
        }

        /// <summary>
        /// Searches the runtime type only, public or not, so a private field declared on a base
        /// class is not found. A missing field makes GetField return null and the call throw
        /// NullReferenceException.
        /// </summary>
        public static T Get<T>(object o, string field)
        {
            return (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
        }

        public static void Set(object o, string field, object value)
        {
            o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, value);
        }

        // Hangs a UI part under another, as GetParent() finds it.
        public static void SetParent(UIBase child, UIBase parent)
        {
            // Taken from typeof(UIBase) rather than child.GetType(), because a non-public field of
            // a base class is not returned when searching a derived type.
            typeof(UIBase).GetField("parent", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(child, parent);
        }

        /// <summary>
        /// Object.Destroy only takes effect at the end of the frame, so one 0.01 s frame is run to
        /// make the objects really gone before the next case looks up objects by name.
        /// </summary>
        public static void Drop(params UnityEngine.Object[] objects)
        {
            foreach (UnityEngine.Object o in objects) UnityEngine.Object.Destroy(o);
            PlayerLoop.RunFrame(0.01f);
        }
    }

    // Debug's lines while it lives (Debug writes to Console.Out, also from other threads).
    sealed class ComponentLogCapture : TextWriter
    {
        readonly TextWriter console = Console.Out;
        readonly StringBuilder text = new StringBuilder();

        /// <summary>
        /// Redirects Console.Out at once; nested captures restore in reverse order, each to the
        /// writer it replaced.
        /// </summary>
        public ComponentLogCapture() { Console.SetOut(this); }
        public override Encoding Encoding { get { return Encoding.UTF8; } }
        /// <summary>
        /// Each write takes the builder's lock because Debug may write from other threads while a
        /// test reads Text.
        /// </summary>
        public override void Write(char value) { lock (text) text.Append(value); }
        public override void Write(string value) { lock (text) text.Append(value); }
        public string Text { get { lock (text) return text.ToString(); } }

        /// <summary>
        /// Polls every 10 ms until the deadline, then checks once more, so a line arriving during
        /// the last sleep still counts; a zero or negative wait is a single check.
        /// </summary>
        public bool WaitFor(string part, int milliseconds)
        {
            for (var until = DateTime.UtcNow.AddMilliseconds(milliseconds); DateTime.UtcNow < until; Thread.Sleep(10))
                if (Text.Contains(part)) return true;
            return Text.Contains(part);
        }

        /// <summary>
        /// Restores the saved writer, so console output after a using block goes where it went
        /// before the capture.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Console.SetOut(console);
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Shares the "Engine" collection with the other engine classes, so xunit never runs their
    /// frames at the same time.
    /// </summary>
    [Collection("Engine")]
    public class AnimatedComponentTests
    {
        static readonly Color Red = new Color(1, 0, 0, 1), Green = new Color(0, 1, 0, 1), Blue = new Color(0, 0, 1, 1);

        /// <summary>
        /// Samples at fixed times. At 0.5 s the rotation is 270° within 1°, and at 1 s the icon is
        /// at y 300 with scale 1.1. At 1.5 s it is at y 225 with scale 1.05. With durationTime 2
        /// the colour is the second at 2 s, the third at 4 s and the first again at 6 s.
        /// </summary>
        [Fact]
        public void LoadingIconBouncesSpinsAndCyclesItsColours()
        {
            GameObject go = GameObject.Find("ComponentTests.LoadAnim");
            var anim = go.AddComponent<LoadAnim>();
            Assert.Same(anim, LoadAnim.Instance);
            anim.colors = new[] { Red, Green, Blue };
            anim.durationTime = 2;
            anim.BeginLoad();
            Transform icon = anim.image.transform;
            Assert.Equal(Red, anim.image.color);
            ComponentKit.Run(0.5f);
            Assert.Equal(270f, icon.localEulerAngles.z, 1f);
            ComponentKit.Run(0.5f);
            // Tuples go through Near, which allows 0.01 on the height and 0.001 on the scale.
            Assert.Equal((300f, 1.1f), (icon.localPosition.y, icon.localScale.x), new Near());
            ComponentKit.Run(0.5f);
            Assert.Equal((225f, 1.05f), (icon.localPosition.y, icon.localScale.x), new Near());
            ComponentKit.Run(0.5f);
            Assert.Equal(Green, anim.image.color);
            ComponentKit.Run(2f);
            Assert.Equal(Blue, anim.image.color);
            ComponentKit.Run(2f);
            Assert.Equal(Red, anim.image.color);
            ComponentKit.Drop(go);
        }

        /// <summary>
        /// The three clouds start at whole-number heights in [-360, 360). After 40 frames they sit
        /// at x 2000, -2000, 2000 with unchanged heights. After 41 more they are back at ±50 with
        /// heights in [-360, 359].
        /// </summary>
        [Fact]
        public void CloudsDriftAcrossAndComeBackAtNewHeights()
        {
            GameObject go = GameObject.Find("ComponentTests.Clouds");
            var clouds = go.AddComponent<Random_cloud>();
            Transform[] t = { ComponentKit.Get<Transform>(clouds, "cloudTrans1"), ComponentKit.Get<Transform>(clouds, "cloudTrans2"), ComponentKit.Get<Transform>(clouds, "cloudTrans3") };
            float[] heights = t.Select(c => c.localPosition.y).ToArray();
            Assert.All(heights, y => Assert.True(y >= -360 && y < 360 && y == (float)Math.Round(y), "height " + y));
            ComponentKit.Run(10f);
            Assert.Equal(new[] { 2000f, -2000f, 2000f }, t.Select(c => c.localPosition.x).ToArray());
            Assert.Equal(heights, t.Select(c => c.localPosition.y).ToArray());
            ComponentKit.Run(10.25f);
            Assert.Equal(new[] { 50f, -50f, 50f }, t.Select(c => c.localPosition.x).ToArray());
            Assert.All(t, c => Assert.InRange(c.localPosition.y, -360f, 359f));
            // Assert.NotEqual on the arrays passes as soon as any one height differs.
            Assert.NotEqual(heights, t.Select(c => c.localPosition.y).ToArray());
            ComponentKit.Drop(go);
        }

        /// <summary>
        /// Over 150 frames of 0.1 s, a replay is seen whenever normalizedTime drops below the
        /// previous frame's value. Each gap since the last replay, or since the start for the first
        /// one, must lie between 1.85 and 5.05 s.
        /// </summary>
        [Fact]
        public void StarReplaysAtRandomSpotsAfterEachTwinkle()
        {
            GameObject go = GameObject.Find("ComponentTests.Star");
            var star = go.AddComponent<Random_star>();
            Animator anim = ComponentKit.Get<Animator>(star, "anim");
            Transform spot = ComponentKit.Get<Transform>(star, "starTrans");
            Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("star"));
            var spots = new List<Vector3> { spot.localPosition };
            var replays = new List<float>();
            float last = 0, played = 0;
            for (int frame = 1; frame <= 150; frame++)
            {
                PlayerLoop.RunFrame(0.1f);
                float n = anim.GetCurrentAnimatorStateInfo(0).normalizedTime;
                // Example: a drop seen at frame 25 records 2.5 − 0 = 2.5 s, moves played to 2.5
                // and keeps the star's position at that frame as a new spot.
                if (n < last)
                {
                    replays.Add(frame * 0.1f - played);
                    played = frame * 0.1f;
                    spots.Add(spot.localPosition);
                }
                last = n;
            }
            Assert.True(replays.Count >= 3, "replays: " + replays.Count);
            Assert.All(replays, gap => Assert.InRange(gap, 1.85f, 5.05f));
            // Every spot, the starting one included, needs a whole-number x within ±640 and y
            // within ±360, and at least two different spots must appear.
            Assert.All(spots, p => Assert.True(Math.Abs(p.x) <= 640 && Math.Abs(p.y) <= 360 && p.x == (float)Math.Round(p.x), "spot " + p));
            Assert.True(spots.Distinct().Count() > 1);
            ComponentKit.Drop(go);
        }

        /// <summary>
        /// The child rigidbodies are unconstrained after 1.75 s (7 frames) and fully frozen after
        /// 2.25 s, which brackets the two-second mark.
        /// </summary>
        [Fact]
        public void DebrisPiecesFreezeTwoSecondsAfterStart()
        {
            var go = new GameObject("ComponentTests.Debris");
            Rigidbody[] pieces = Enumerable.Range(0, 2).Select(i =>
            {
                var piece = new GameObject("piece" + i);
                piece.transform.SetParent(go.transform);
                return piece.AddComponent<Rigidbody>();
            }).ToArray();
            go.AddComponent<DebrisController>();
            ComponentKit.Run(1.75f);
            Assert.All(pieces, p => Assert.Equal(RigidbodyConstraints.None, p.constraints));
            ComponentKit.Run(0.5f);
            Assert.All(pieces, p => Assert.Equal(RigidbodyConstraints.FreezeAll, p.constraints));
            ComponentKit.Drop(go);
        }

        /// <summary>
        /// GetHashCode is 0 for every tuple, so the tolerance check in Equals is the only thing
        /// that separates values.
        /// </summary>
        sealed class Near : IEqualityComparer<(float, float)>
        {
            public bool Equals((float, float) a, (float, float) b) { return Math.Abs(a.Item1 - b.Item1) < 0.01f && Math.Abs(a.Item2 - b.Item2) < 0.001f; }
            public int GetHashCode((float, float) a) { return 0; }
        }
    }

    [Collection("Engine")]
    public class UIComponentTests
    {
        /// <summary>
        /// A press shrinks the button to 0.85 within 0.25 s and a release restores 1, checked to
        /// three decimals. Once the Button is not interactable, a press leaves the scale at 1.
        /// </summary>
        [Fact]
        public void ButtonShrinksWhilePressedOnlyWhenInteractable()
        {
            var go = new GameObject("ComponentTests.Press");
            Button button = go.AddComponent<Button>();
            var scale = go.AddComponent<UGUIButtonScale>();
            var press = new PointerEventData(EventSystem.current);
            scale.OnPointerDown(press);
            ComponentKit.Run(0.25f);
            Assert.Equal(0.85f, go.transform.localScale.x, 3);
            scale.OnPointerUp(press);
            ComponentKit.Run(0.25f);
            Assert.Equal(1f, go.transform.localScale.x, 3);
            button.interactable = false;
            scale.OnPointerDown(press);
            ComponentKit.Run(0.25f);
            Assert.Equal(1f, go.transform.localScale.x, 3);
            ComponentKit.Drop(go);
        }

        /// <summary>
        /// Home slides the first page from 0 to -1280 and the second from 1280 to 0; at 0.25 s
        /// neither has arrived, and at 0.5 s both have. NextPage reverses the move.
        /// </summary>
        [Fact]
        public void PagesSlideBetweenHomeAndNext()
        {
            GameObject first = new GameObject("ComponentTests.Page1"), second = new GameObject("ComponentTests.Page2");
            second.transform.localPosition = new Vector3(1280, 0, 0);
            UISwitch.Home(1280, first, second);
            ComponentKit.Run(0.25f);
            Assert.True(first.transform.localPosition.x > -1280 && second.transform.localPosition.x < 1280);
            ComponentKit.Run(0.25f);
            Assert.Equal((-1280f, 0f), (first.transform.localPosition.x, second.transform.localPosition.x));
            UISwitch.NextPage(1280, first, second);
            ComponentKit.Run(0.5f);
            Assert.Equal((0f, 1280f), (first.transform.localPosition.x, second.transform.localPosition.x));
            ComponentKit.Drop(first, second);
        }

        /// <summary>
        /// One drag is fed in directly: begin, move 120 up, end. Half a second later both pages
        /// must be back at their local origin and still active.
        /// </summary>
        [Fact]
        public void TurnablePageTakesADragAndLeavesItsPagesInPlace()
        {
            GameObject go = GameObject.Find("ComponentTests.Turnable");
            var page = go.AddComponent<TurnablePage>();
            GameObject front = ComponentKit.Get<GameObject>(page, "frontPage"), back = ComponentKit.Get<GameObject>(page, "backPage");
            var drag = new PointerEventData(EventSystem.current) { position = new Vector2(600, 300), delta = new Vector2(0, 120) };
            page.OnBeginDrag(drag);
            page.OnDrag(drag);
            page.OnEndDrag(drag);
            ComponentKit.Run(0.5f);
            Assert.Equal((Vector3.zero, Vector3.zero), (front.transform.localPosition, back.transform.localPosition));
            Assert.True(front.activeSelf && back.activeSelf);
            ComponentKit.Drop(go);
        }

        /// <summary>
        /// Two characters measure 28, while thirty report the 300 threshold instead of their full
        /// width.
        /// </summary>
        [Fact]
        public void ExtendedTextWidthIsCappedAtItsThreshold()
        {
            var go = new GameObject("ComponentTests.Text");
            var text = go.AddComponent<ExtendText>();
            text.text = "羊毛";
            Assert.Equal(28f, text.preferredWidth);
            text.text = new string('羊', 30);
            Assert.Equal(300f, text.preferredWidth);
            ComponentKit.Drop(go);
        }

        /// <summary>
        /// Each callback receives the box's own GameObject. OK with an empty field passes the
        /// placeholder "1", and Cancel after typing 5 passes "5", so typed text wins over the
        /// placeholder.
        /// </summary>
        [Fact]
        public void InputBoxButtonsCallBackWithTheInputOrThePlaceholder()
        {
            GameObject go = GameObject.Find("ComponentTests.InputBox");
            var box = go.AddComponent<InputBoxController>();
            var got = new List<(GameObject, string)>();
            box.SetInputBox("购买数量", "1", (o, s) => got.Add((o, "ok " + s)), (o, s) => got.Add((o, "cancel " + s)));
            Assert.Equal(("购买数量", "1"), (ComponentKit.Get<Text>(box, "title").text, ComponentKit.Get<Text>(box, "placeHolder").text));
            InputField input = ComponentKit.Get<InputField>(box, "inputField");
            box.OnEnsureButtonClick();
            input.text = "5";
            box.OnCancleButtonClick();
            Assert.Equal(new[] { (go, "ok 1"), (go, "cancel 5") }, got);
            ComponentKit.Drop(go);
        }

        /// <summary>
        /// Display called 0.25 s into a Hide must leave the panel active and at full scale a second
        /// later, so the pending hide does not finish. A second Hide is cut off 0.45 s in by
        /// Release, and the next frame must log no exception.
        /// </summary>
        [Fact]
        public void APanelShownAgainWhileHidingStaysAndReleaseStopsTheHide()
        {
            var ui = new UIBase();
            Transform root = GameObject.Find("ComponentTests.Panel").transform;
            ComponentKit.Set(ui, "_root", root);
            ui.Hide();
            ComponentKit.Run(0.25f);
            ui.Display();
            ComponentKit.Run(1f);
            Assert.Equal((true, true, 1f), (ui.IsActive, root.gameObject.activeSelf, root.localScale.x));
            ui.Hide();
            PlayerLoop.RunFrame(0.45f);
            using (var log = new ComponentLogCapture())
            {
                ui.Release();
                PlayerLoop.RunFrame(0.1f);
                Assert.DoesNotContain("Exception", log.Text);
            }
        }

        /// <summary>
        /// ShowErrorMessage creates UI_Message(Clone) under Canvas, and the sure and cancel buttons
        /// each call their callback with that panel.
        /// </summary>
        [Fact]
        public void MessageButtonsCallBackWithTheShownPanel()
        {
            var got = new List<GameObject>();
            CommonPageManager.ShowErrorMessage("是否删除好友", 1, got.Add, got.Add);
            GameObject panel = GameObject.Find("Canvas/UI_Message(Clone)");
            panel.transform.Find("Bg/Btn_sure").GetComponent<Button>().onClick.Invoke();
            panel.transform.Find("Bg/Btn_cancel").GetComponent<Button>().onClick.Invoke();
            Assert.Equal(new[] { panel, panel }, got);
        }

        /// <summary>
        /// Only the first task starts. Over five 0.1 s frames, its description appears across the
        /// five fields and the first field is enlarged. Calling a task's done starts the next one
        /// on the following frame, and after the last done the page's object is destroyed, which
        /// Unity's == reports as null.
        /// </summary>
        [Fact]
        public void LoadPageRunsItsTasksInTurnShowingEachDescription()
        {
            GameObject go = GameObject.Find("ComponentTests.LoadPage");
            var page = go.AddComponent<LoadPageController>();
            Text[] texts = new[] { "taskDescription", "taskDescriptionOne", "taskDescriptionTwo", "taskDescriptionThree", "taskDescriptionFour" }
                .Select(f => ComponentKit.Get<GameObject>(page, f).GetComponent<Text>()).ToArray();
            var started = new List<string>();
            Action mapDone = null, serverDone = null;
            page.BeginLoad(new LoadTask("载入地图数据", done => { started.Add("map"); mapDone = done; }),
                new LoadTask("连接服务器中", done => { started.Add("server"); serverDone = done; }));
            Func<string> shown = () => string.Concat(texts.Select(t => t.text));
            ComponentKit.Run(0.5f, 0.1f);
            // After five frames the first five characters of the first description are showing.
            Assert.Equal("载入地图数", shown());
            Assert.Equal(new[] { "map" }, started);
            Assert.True(texts[0].transform.localScale.x > 1f);
            mapDone();
            PlayerLoop.RunFrame(0.1f);
            Assert.Equal("连接服务器", shown());
            Assert.Equal(new[] { "map", "server" }, started);
            serverDone();
            PlayerLoop.RunFrame(0.1f);
            Assert.True(go == null);
        }

        /// <summary>
        /// 80 frames of 0.1 s make ten frames per simulated second, so the label must read FPS: 10.
        /// The GPS singleton's coordinates are overwritten for the check and restored in finally
        /// whatever the outcome.
        /// </summary>
        [Fact]
        public void FpsLabelShowsTheFrameRateAndTheGpsLocation()
        {
            var go = new GameObject("ComponentTests.FPS");
            var fps = go.AddComponent<ShowFPS>();
            GPSSystem gps = GPSSystem.Instance();
            float lon = ComponentKit.Get<float>(gps, "longitude"), lat = ComponentKit.Get<float>(gps, "latitude");
            ComponentKit.Set(gps, "longitude", 121.4737f);
            ComponentKit.Set(gps, "latitude", 31.2304f);
            try
            {
                ComponentKit.Run(8f, 0.1f);
                MethodInfo onGui = typeof(ShowFPS).GetMethod("OnGUI", BindingFlags.Instance | BindingFlags.NonPublic);
                string log;
                using (var capture = new ComponentLogCapture())
                {
                    for (int i = 0; i < 12; i++) onGui.Invoke(fps, null);
                    log = capture.Text;
                }
                // Splits on '\n' and trims '\r', so CRLF output compares the same; Last throws if
                // no label line was logged.
                string label = log.Split('\n').Last(l => l.StartsWith("GUILayout.Label")).TrimEnd('\r');
                // The doubled backslash means the logged text holds a literal backslash-n. The
                // coordinates show at two decimals: 121.4737 as 121.47 and 31.2304 as 31.23.
                Assert.Equal("GUILayout.Label  FPS: 10\\n(121.47, 31.23)", label);
            }
            finally
            {
                ComponentKit.Set(gps, "longitude", lon);
                ComponentKit.Set(gps, "latitude", lat);
                ComponentKit.Drop(go);
            }
        }
    }

    [Collection("Engine")]
    public class ScrollViewComponentTests
    {
        /// <summary>
        /// Sets up a 300×400 viewport with the content anchored and pivoted at its top edge, 400
        /// high at offset zero. The row template is 300×100, and the ScrollRect is added before the
        /// controller's Initial. The expected positions follow from these sizes: row n is centred
        /// at -(55 + 110n).
        /// </summary>
        static VerticalScrollViewController ScrollView(string name, out ScrollRect scroll, out RectTransform content, out GameObject row)
        {
            GameObject go = GameObject.Find(name);
            ((RectTransform)go.transform.Find("Viewport")).sizeDelta = new Vector2(300, 400);
            content = (RectTransform)go.transform.Find("Viewport/Content");
            content.anchorMin = new Vector2(0, 1);
            content.anchorMax = new Vector2(1, 1);
            content.pivot = new Vector2(0.5f, 1);
            content.sizeDelta = new Vector2(0, 400);
            content.anchoredPosition = Vector2.zero;
            scroll = go.AddComponent<ScrollRect>();
            row = GameObject.Find(name + ".Row");
            ((RectTransform)row.transform).sizeDelta = new Vector2(300, 100);
            var view = go.AddComponent<VerticalScrollViewController>();
            view.Initial(row, 10, PrefabAlign.MIDDLE, LoadDirection.DOWN);
            return view;
        }

        static float Y(GameObject row) { return ((RectTransform)row.transform).anchoredPosition.y; }

        /// <summary>
        /// Content grows only past the 400 viewport: three rows stay at 400, and four give 4 × 110
        /// + 10 = 450.
        /// </summary>
        [Fact]
        public void RowsAddedBackAndFrontStackInOrderAndArePooled()
        {
            VerticalScrollViewController view = ScrollView("ComponentTests.List", out ScrollRect scroll, out RectTransform content, out GameObject template);
            List<GameObject> rows = Enumerable.Range(0, 3).Select(i => view.AddPrefabBack()).ToList();
            Assert.Equal(new[] { -55f, -165f, -275f }, rows.Select(Y).ToArray());
            Assert.All(rows, r => Assert.True(r.transform.parent == content && ((RectTransform)r.transform).anchoredPosition.x == 0));
            GameObject front = view.AddPrefabFront();
            ComponentKit.Run(0.5f);
            Assert.Equal(new[] { -55f, -165f, -275f, -385f }, new[] { front }.Concat(rows).Select(Y).ToArray());
            Assert.Equal((1f, 450f), (front.transform.localScale.x, content.rect.height));
            // Index 1 is rows[0], because the front row now holds index 0. The removed row is
            // deactivated for reuse, and the rest close up.
            view.DeletePrefabAtIndex(1);
            ComponentKit.Run(0.5f);
            Assert.False(rows[0].activeSelf);
            Assert.Equal(new[] { -55f, -165f, -275f }, new[] { front, rows[1], rows[2] }.Select(Y).ToArray());
            Assert.Equal(400f, content.rect.height);
            view.RecycleAll();
            Assert.All(rows.Skip(1).Append(front), r => Assert.False(r.activeSelf));
            GameObject again = view.AddPrefabBack();
            // The first row taken back from the pool is the one recycled first, rows[0].
            Assert.Same(rows[0], again);
            // GetComponentsInChildren skips inactive objects by default, so the count of 1 covers
            // only active direct children of content.
            Assert.Equal((true, -55f, 1), (again.activeSelf, Y(again), content.GetComponentsInChildren<RectTransform>().Count(r => r.parent == content)));
            ComponentKit.Drop(scroll.gameObject, template);
        }

        /// <summary>
        /// Five rows make the content 5 × 110 + 10 = 560 high, which is 160 past the viewport. The
        /// loader takes two rows while the index is below 7 and one after, and it reports how many
        /// it used through done.
        /// </summary>
        [Fact]
        public void PullingPastTheEndLoadsMoreRowsUntilTheSourceRunsOut()
        {
            VerticalScrollViewController view = ScrollView("ComponentTests.Feed", out ScrollRect scroll, out RectTransform content, out GameObject template);
            for (int i = 0; i < 5; i++) view.AddPrefabBack();
            var asked = new List<int>();
            var loaded = new List<GameObject>();
            view.SetAutoLoad((index, rows, done) =>
            {
                asked.Add(index);
                int n = index < 7 ? 2 : 1;
                loaded.AddRange(rows.Take(n));
                done(n);
            }, 2);
            // An elastic drag moves the content beyond its end; the ScrollRect reports a normalized y below 0.
            Action<float> pull = beyond =>
            {
                // Places the content beyond past its end and reports the matching normalized
                // value: with 560-high content, pull(150) reports -150/160 and pull(250) reports
                // -250/160.
                content.anchoredPosition = new Vector2(0, content.rect.height - 400 + beyond);
                scroll.onValueChanged.Invoke(new Vector2(0, -beyond / (content.rect.height - 400)));
            };
            pull(150);
            Assert.Empty(asked);
            pull(250);
            // The first ask starts at index 5, the rows already present. The loaded rows land at
            // -(55 + 110 × 5) and one step below, and the height becomes 7 × 110 + 10 = 780.
            Assert.Equal(new[] { 5 }, asked);
            Assert.Equal(new[] { -605f, -715f }, loaded.Select(Y).ToArray());
            Assert.Equal(780f, content.rect.height);
            using (var log = new ComponentLogCapture())
            {
                // This third pull asks nothing and only logs the message checked here.
                pull(250);
                Assert.Contains("界面数据已经加载完成", log.Text);
            }
            pull(250);
            // The fourth pull asks from index 7. The single row returned lands at -825, leaving
            // eight active rows under content.
            Assert.Equal(new[] { 5, 7 }, asked);
            Assert.Equal(-825f, Y(loaded[2]));
            Assert.Equal(8, content.GetComponentsInChildren<RectTransform>().Count(r => r.parent == content));
            ComponentKit.Drop(scroll.gameObject, template);
        }

        /// <summary>
        /// Rows from a pull land after the front row and the four back rows, and a row added at the
        /// back afterwards goes after them, giving eight centres from -55 to -825 in list order.
        /// </summary>
        [Fact]
        public void RowsLoadedByAPullFollowRowsAddedAtTheFrontAndComeBeforeLaterOnes()
        {
            VerticalScrollViewController view = ScrollView("ComponentTests.Board", out ScrollRect scroll, out RectTransform content, out GameObject template);
            List<GameObject> rows = Enumerable.Range(0, 4).Select(i => view.AddPrefabBack()).ToList();
            rows.Insert(0, view.AddPrefabFront());
            ComponentKit.Run(0.5f);
            view.SetAutoLoad((index, fresh, done) => { rows.AddRange(fresh); done(2); }, 2);
            content.anchoredPosition = new Vector2(0, content.rect.height - 400 + 250);
            // With 560-high content this reports -250/160, the same pull that loaded rows in the
            // previous test.
            scroll.onValueChanged.Invoke(new Vector2(0, -250 / (content.rect.height - 400)));
            rows.Add(view.AddPrefabBack());
            Assert.Equal(new[] { -55f, -165f, -275f, -385f, -495f, -605f, -715f, -825f }, rows.Select(Y).ToArray());
            ComponentKit.Drop(scroll.gameObject, template);
        }
    }

    public class ComponentTestsBeacon : MonoBehaviour
    {
    }

    public class ComponentTestsRegistry
    {
    }

    /// <summary>
    /// Instance is expected to stay null until an asset of this type is loaded from Resources.
    /// </summary>
    public class ComponentTestsAsset : SingletonScriptableObject<ComponentTestsAsset>
    {
    }

    [Collection("Engine")]
    public class MapboxUtilityComponentTests
    {
        /// <summary>
        /// For a MonoBehaviour, Singleton builds one GameObject named with a leading underscore and
        /// HideAndDontSave flags, and it returns the same component each time. For a plain class it
        /// returns one non-null instance each time.
        /// </summary>
        [Fact]
        public void SingletonsAreMadeOnceOnAHiddenObjectOrAsAPlainInstance()
        {
            ComponentTestsBeacon beacon = Singleton<ComponentTestsBeacon>.Instance;
            Assert.Equal(("_ComponentTestsBeacon", HideFlags.HideAndDontSave), (beacon.gameObject.name, beacon.gameObject.hideFlags));
            Assert.Same(beacon, Singleton<ComponentTestsBeacon>.Instance);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<ComponentTestsBeacon>());
            ComponentTestsRegistry registry = Singleton<ComponentTestsRegistry>.Instance;
            Assert.NotNull(registry);
            Assert.Same(registry, Singleton<ComponentTestsRegistry>.Instance);
        }

        /// <summary>
        /// Depends on order: the first assert holds only while nothing in the process has loaded
        /// this asset.
        /// </summary>
        [Fact]
        public void ScriptableSingletonIsTheLoadedAsset()
        {
            Assert.Null(ComponentTestsAsset.Instance);
            var asset = Resources.Load<ComponentTestsAsset>("ComponentTests/Asset");
            Assert.Same(asset, ComponentTestsAsset.Instance);
        }

        /// <summary>
        /// The URL goes into the non-public _url field, and the click must show up as an
        /// Application.OpenURL line carrying it.
        /// </summary>
        [Fact]
        public void UrlButtonOpensItsUrl()
        {
            var go = new GameObject("ComponentTests.Url");
            var open = go.AddComponent<OpenUrlOnButtonClick>();
            ComponentKit.Set(open, "_url", "https://www.mapbox.com/about/maps/");
            using (var log = new ComponentLogCapture())
            {
                go.GetComponent<Button>().onClick.Invoke();
                Assert.Contains("Application.OpenURL https://www.mapbox.com/about/maps/", log.Text);
            }
            ComponentKit.Drop(go);
        }

        /// <summary>
        /// The pref starts at 1 and the stored value is false, so one click must write 0. GetInt's
        /// default of 1 makes a missing key fail too.
        /// </summary>
        [Fact]
        public void TelemetryButtonSetsLocationCollectionAndSavesPrefs()
        {
            var go = new GameObject("ComponentTests.Telemetry");
            var telemetry = go.AddComponent<TelemetryConfigurationButton>();
            PlayerPrefs.SetInt("MapboxLocationCollection", 1);
            ComponentKit.Set(telemetry, "_booleanValue", false);
            go.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(0, PlayerPrefs.GetInt("MapboxLocationCollection", 1));
            ComponentKit.Drop(go);
        }
    }
}
