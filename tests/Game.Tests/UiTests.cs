using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Windows and form controls as the player works them, through the touches sent to them.
    public class UiTests
    {
        // The prefab's inspector links: a private serialized field of a script.
        private static void Link(object owner, string field, object value)
        {
            owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .SetValue(owner, value);
        }

        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.parent = parent.transform;
            go.AddComponent<BoxCollider>();
            return go.AddComponent<T>();
        }

        private static UICamera UiCamera()
        {
            var go = new GameObject("ui camera");
            go.AddComponent<Camera>();
            return go.AddComponent<UICamera>();
        }

        // The world share question under the UI root as its prefab holds it: not animated, no
        // background collider, its two buttons linked.
        private static WorldShareConfirmWindow ShareConfirm(GameObject root, out UIButton2 no)
        {
            var go = new GameObject("ShareConfirm");
            go.SetActive(false);
            go.transform.parent = root.transform;
            var window = go.AddComponent<WorldShareConfirmWindow>();
            window.createBackgroundCollider = false;
            window.animationType = UIWindow.AnimationType.None;
            Link(window, "m_yesButtonObj", Child<UIButton2>(go, "yes"));
            no = Child<UIButton2>(go, "no");
            Link(window, "m_noButtonObj", no);
            go.SetActive(true);
            return window;
        }

        // The world share question: its "no" button, pressed and released by the player, runs the
        // caller's callback and closes the window.
        [Fact]
        public void WorldShareConfirm_NoButton_RunsTheCallbackAndClosesTheWindow()
        {
            var root = new GameObject("ui root");
            EoUIRoot.uiRoot = root.AddComponent<UIRoot>();
            var camera = UiCamera();

            var window = ShareConfirm(root, out var no);
            var go = window.gameObject;

            int calls = 0;
            window.setContent(() => calls++);
            window.show(UIWindow.WindowMode.NotAnimated);
            Assert.True(window.isActive());

            camera.SimulateOnClickEvent(no.gameObject);

            Assert.Equal(1, calls);
            Assert.True(window.isIdle());

            EoUIRoot._activeWindows.Clear();
            Object.DestroyImmediate(go);
            Object.DestroyImmediate(camera.gameObject);
            Object.DestroyImmediate(root);
        }

        // The host's input file: "tap" waits while the window is not shown, then presses and
        // releases the button through the UI camera, which runs the caller's callback.
        [Fact]
        public void HostInput_TapOnAWindowsButton_WaitsUntilTheWindowIsShownAndClicksIt()
        {
            var root = new GameObject("UIRoot");
            EoUIRoot.uiRoot = root.AddComponent<UIRoot>();
            var camera = UiCamera();
            var window = ShareConfirm(root, out _);
            int calls = 0;
            window.setContent(() => calls++);
            var input = new Program.UserInput(new StringReader("tap ShareConfirm/no"));

            Assert.True(input.Frame());
            Engine.Step();
            Assert.Equal("never shown: ShareConfirm/no", input.Failure);
            window.show(UIWindow.WindowMode.NotAnimated);
            while (input.Frame())
                Engine.Step();

            Assert.Equal(1, calls);
            Assert.True(window.isIdle());
            Assert.Null(input.Failure);

            EoUIRoot._activeWindows.Clear();
            Object.DestroyImmediate(camera.gameObject);
            Object.DestroyImmediate(root);
        }

        // The story dialog: a tap on either close button (form buttons whose clicks the panel takes
        // through its event listener) closes the dialog.
        [Fact]
        public void StoryDialogPanel_CloseButtons_CloseTheDialog()
        {
            var camera = UiCamera();
            var go = new GameObject("story dialog");
            go.SetActive(false);
            var panel = go.AddComponent<StoryDialogPanel>();
            var left = Child<UIButton>(go, "left close");
            var right = Child<UIButton>(go, "right close");
            Link(panel, "_leftCloseButton", left);
            Link(panel, "_rightCloseButton", right);
            go.SetActive(true);

            int closed = 0;
            panel.onClose += () => closed++;

            camera.SimulateOnClickEvent(left.gameObject);
            camera.SimulateOnClickEvent(right.gameObject);

            Assert.Equal(2, closed);

            Object.DestroyImmediate(go);
            Object.DestroyImmediate(camera.gameObject);
        }

        // A tutorial focus on a checkbox hands the player's tap on the focus to the checkbox, as a
        // press and release: the box turns on, its listener hears a change made by the user, and
        // the focus goes away.
        [Fact]
        public void FocusEffect_TapOnAFocusedCheckbox_ChecksItAsTheUser()
        {
            var checkboxGo = new GameObject("checkbox");
            checkboxGo.AddComponent<BoxCollider>();
            var checkbox = checkboxGo.AddComponent<UICheckbox>();
            bool? state = null;
            UICheckbox.Source? source = null;
            checkbox.onStateChange = (s, src) => { state = s; source = src; };

            var focusGo = new GameObject("focus");
            focusGo.SetActive(false);
            var focus = focusGo.AddComponent<FocusEffect>();
            var focusCollider = focusGo.AddComponent<BoxCollider>();
            Link(focus, "m_collider", focusCollider);
            Link(focus, "m_meshRenderers", new MeshRenderer[0]);
            Link(focus, "m_effect", Child<UIWidget>(focusGo, "effect").gameObject);
            var camera = UiCamera();
            focusGo.SetActive(true);
            focus.ClickEnabled = true;
            focus.ClickColliderOnly = false;
            focus.SetUIForm(checkbox);

            focus.OnButtonClick(focusGo);

            Assert.True(checkbox.isChecked);
            Assert.Equal(true, state);
            Assert.Equal(UICheckbox.Source.User, source);
            Assert.False(focusGo.activeSelf);

            Object.DestroyImmediate(focusGo);
            Object.DestroyImmediate(checkboxGo);
            Object.DestroyImmediate(camera.gameObject);
        }

        // A focus effect as its prefab holds it, shown, with its blackout on.
        private static FocusEffect Focus(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var focus = go.AddComponent<FocusEffect>();
            Link(focus, "m_collider", go.AddComponent<BoxCollider>());
            Link(focus, "m_meshRenderers", new MeshRenderer[0]);
            Link(focus, "m_effect", Child<UIWidget>(go, "effect").gameObject);
            go.SetActive(true);
            var blackout = Child<UITexture>(go, "blackout");
            blackout.material = new Material((Shader)null);
            Link(focus, "m_blackout", blackout);
            return focus;
        }

        // Two focus effects hidden by the same click each fade their blackout out and go away.
        [Fact]
        public void FocusEffect_TwoEffectsHiddenTogether_BothFadeOutAndGoAway()
        {
            var first = Focus("first");
            var second = Focus("second");

            first.Hide();
            second.Hide();
            for (int i = 0; i < 20; i++)
            {
                Engine.Step();
            }

            Assert.False(first.gameObject.activeSelf);
            Assert.False(second.gameObject.activeSelf);

            Object.DestroyImmediate(first.gameObject);
            Object.DestroyImmediate(second.gameObject);
        }

        // A tutorial focus on a button after one on a block that stays until the block is placed:
        // the player's tap on the focused button closes the focus.
        [Fact]
        public void FocusEffect_ButtonFocusedAfterABlockWithAHideCondition_ClosesOnTheTap()
        {
            var camera = UiCamera();
            var main = new GameObject("main camera");
            main.tag = "MainCamera";
            main.AddComponent<Camera>();
            var focus = Focus("focus");
            focus.ClickEnabled = true;
            var root = new GameObject("ui root");
            root.AddComponent<UIRoot>();
            var block = new GameObject("block");
            var button = Child<UIButton2>(root, "button");

            focus.SetGameObject(block, () => false);
            focus.SetUIForm(button);
            focus.OnButtonClick(focus.Collider.gameObject);
            for (int i = 0; i < 20; i++)
            {
                Engine.Step();
            }

            Assert.False(focus.gameObject.activeSelf);

            foreach (var go in new[] { focus.gameObject, root, block, main, camera.gameObject })
            {
                Object.DestroyImmediate(go);
            }
        }

        // A focus moved from a button onto a button in the middle of the screen, at the world's
        // origin, goes onto it.
        [Fact]
        public void FocusEffect_MovedOntoAButtonAtTheOrigin_GoesOntoIt()
        {
            var camera = UiCamera();
            var focus = Focus("focus");
            var root = new GameObject("ui root");
            root.AddComponent<UIRoot>();
            var left = Child<UIButton2>(root, "left");
            left.transform.localPosition = new Vector3(-100f, 0f, 0f);
            var middle = Child<UIButton2>(root, "middle");

            focus.SetUIForm(left);
            focus.SetUIForm(middle);

            Assert.Equal(middle.transform.position, focus.transform.GetChild(0).position);

            foreach (var go in new[] { focus.gameObject, root, camera.gameObject })
            {
                Object.DestroyImmediate(go);
            }
        }

        // A window's show clip set to twice its speed: the time its form waits for it is half the
        // clip's length, when the clip is over.
        [Fact]
        public void WindowAnimation_ClipAtTwiceItsSpeed_LastsHalfItsLength()
        {
            var go = new GameObject("animated");
            var clips = go.AddComponent<UIWindowAnimation>();
            clips.onShowClip = new UIWindowAnimation.AnimEvent(new AnimationClip("show", 2f), true, 0, 0) { speed = 2f };

            Assert.Equal(1f, clips.getAnimationDuration(UIForm.Event.showEvent));
            Assert.Equal(1f, clips.onEvent(UIForm.Event.showEvent));
            for (int i = 0; i < 11; i++)
                Engine.Step(0.1f);
            Assert.False(clips.isPlaying());

            Object.DestroyImmediate(go);
        }
    }
}
