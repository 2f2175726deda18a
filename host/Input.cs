// The host's input: a user's taps, drags, keys and the app going to the background, read from the
// file GAME_INPUT names, and the app closing as the engine closes it when the host stops.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static partial class Program
{
    /// <summary>
    /// A user's actions, one a line, done in order between the engine's frames: tap PATH, tap PATH until PATH, tap? PATH
    /// (only if shown now), drag PATH PATH, swipe PATH PIXELS (sideways, to the left if negative),
    /// hold PATH FRAMES, key KEYCODE, type TEXT, pause, resume, wait FRAMES. A path names an object by the end of its path
    /// in the scene (names joined with '/'); a tap, drag or hold waits until the object is shown.
    /// </summary>
    public sealed class UserInput
    {
        readonly IEnumerator<object> m_frames;

        /// <summary>What fails the run if it stops now: an object waited for and not shown yet, or a line that is no action.</summary>
        public string Failure { get; private set; }

        public UserInput(TextReader lines)
        {
            m_frames = Run(lines);
        }

        /// <summary>Does what is due before the next frame; false once every action is done.</summary>
        public bool Frame()
        {
            return m_frames.MoveNext();
        }

        /// <summary>Each action, then a frame or more for the game to see it (each yield is one frame).</summary>
        IEnumerator<object> Run(TextReader lines)
        {
            for (string line; (line = lines.ReadLine()) != null; )
            {
                string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length == 0)
                    continue;
                KeyCode key;
                int frames, pixels;
                // A tapped object's path (or a typed text) is the rest of the line: names may hold spaces (a window's "Background Collider").
                string path = line.Trim().Substring(w[0].Length).Trim();
                int until = path.IndexOf(" until ");
                IEnumerable<object> action =
                    w[0] == "tap" && until > 0 ? TapUntil(path.Substring(0, until).Trim(), path.Substring(until + 7).Trim())
                    : w[0] == "tap" && w.Length >= 2 ? Press(path, path, 0)
                    : w[0] == "tap?" && w.Length >= 2 ? (Find(path) != null ? Press(path, path, 0) : new object[0])
                    : w[0] == "drag" && w.Length == 3 ? Press(w[1], w[2], 0)
                    : w[0] == "swipe" && w.Length >= 3 && int.TryParse(w[w.Length - 1], out pixels) ? Press(path.Substring(0, path.LastIndexOf(' ')).Trim(), null, 0, pixels)
                    : w[0] == "hold" && w.Length == 3 && int.TryParse(w[2], out frames) ? Press(w[1], w[1], frames)
                    : w[0] == "key" && w.Length == 2 && Enum.TryParse(w[1], out key) ? Key(key)
                    : w[0] == "type" && w.Length >= 2 ? Type(path)
                    : (w[0] == "pause" || w[0] == "resume") && w.Length == 1 ? Pause(w[0] == "pause")
                    : w[0] == "wait" && w.Length == 2 && int.TryParse(w[1], out frames) ? Frames(frames)
                    : null;
                if (action == null)
                {
                    Failure = "no such action: " + line;
                    yield break;
                }
                foreach (object frame in action)
                    yield return frame;
            }
        }

        /// <summary>
        /// A finger on the first object, moved to the second (the same one for a tap) and sideways by swipe pixels, kept down a number of
        /// frames (a long press) and lifted. On a UI object it goes through the UI kit's camera; on the world,
        /// through the mouse and touches at the objects' screen positions, which is what the world's input reads
        /// through the main camera.
        /// </summary>
        IEnumerable<object> Press(string fromPath, string toPath, int holdFrames, int swipe = 0)
        {
            GameObject from, to;
            while ((from = Find(fromPath)) == null || (to = Find(toPath ?? fromPath)) == null)
            {
                Failure = "never shown: " + (from == null ? fromPath : toPath);
                yield return null;
            }
            Failure = null;
            Console.WriteLine(holdFrames > 0 ? "Host: hold " + PathOf(from.transform) + " " + holdFrames
                : swipe != 0 ? "Host: swipe " + PathOf(from.transform) + " " + swipe
                : from == to ? "Host: tap " + PathOf(from.transform) : "Host: drag " + PathOf(from.transform) + " " + PathOf(to.transform));
            // An object a camera holds (the booster, under the booster camera) is pressed through that camera, unless it is the UI kit's.
            Camera view = NGUITools.FindInParents<Camera>(from);
            if (view != null && view.GetComponent<UICamera>() != null)
                view = null;
            UICamera ui = view == null && NGUITools.FindInParents<UIRoot>(from) != null ? UICamera.FindCameraForLayer(from.layer) : null;
            if (ui != null && holdFrames > 0)
            {
                ui.SimulateOnPressEvent(from, true);
                for (int i = 0; i < holdFrames; i++)
                    yield return null;
                ui.SimulateOnPressEvent(from, false);
            }
            else if (ui != null && from == to)
                ui.SimulateOnClickEvent(from);
            else if (ui != null)
            {
                ui.SimulateOnPressEvent(from, true);
                UICamera.Notify(from, "OnDrag", (Vector2)(ui.cachedCamera.WorldToScreenPoint(to.transform.position) - ui.cachedCamera.WorldToScreenPoint(from.transform.position)));
                UICamera.Notify(to, "OnDrop", from);
                ui.SimulateOnPressEvent(to, false);
            }
            if (ui != null)
            {
                yield return null;
                yield break;
            }
            view = view ?? Camera.main;
            Vector3 start = view.WorldToScreenPoint(from.transform.position);
            Vector3 end = view.WorldToScreenPoint(to.transform.position) + new Vector3(swipe, 0f, 0f);
            Finger(start, true, TouchPhase.Began);
            yield return null;
            for (int i = 0; i < holdFrames; i++)
            {
                Finger(start, true, TouchPhase.Stationary);
                yield return null;
            }
            const int moves = 10;
            for (int i = 1; (from != to || swipe != 0) && i <= moves; i++)
            {
                Finger(Vector3.Lerp(start, end, (float)i / moves), true, TouchPhase.Moved);
                yield return null;
            }
            Finger(end, false, TouchPhase.Ended);
            yield return null;
            Engine.SetTouches();
        }

        /// <summary>
        /// Taps the first object whenever it is shown, half a second apart, until the second is shown (a battle's
        /// ability slot until its end window shows: how many turns a battle takes is not known beforehand).
        /// </summary>
        IEnumerable<object> TapUntil(string path, string endPath)
        {
            while (Find(endPath) == null)
            {
                Failure = "never shown: " + endPath;
                if (Find(path) == null)
                {
                    yield return null;
                    continue;
                }
                foreach (object frame in Press(path, path, 0))
                    yield return frame;
                for (int i = 0; i < 15; i++)
                    yield return null;
            }
            Failure = null;
        }

        static void Finger(Vector3 at, bool down, TouchPhase phase)
        {
            Engine.SetMousePosition(at);
            Engine.SetMouseButton(0, down);
            Engine.SetTouches(new Touch { position = at, phase = phase });
        }

        /// <summary>Down for a frame, up for the next: GetKeyDown in the first, GetKeyUp in the second.</summary>
        static IEnumerable<object> Key(KeyCode key)
        {
            Console.WriteLine("Host: key " + key);
            Engine.SetKey(key, true);
            yield return null;
            Engine.SetKey(key, false);
            yield return null;
        }

        /// <summary>The text typed in one frame, as the engine gives typed characters to scripts (Input.inputString).</summary>
        static IEnumerable<object> Type(string text)
        {
            Console.WriteLine("Host: type " + text);
            Engine.SetInputString(text);
            yield return null;
        }

        static IEnumerable<object> Pause(bool paused)
        {
            Console.WriteLine(paused ? "Host: pause" : "Host: resume");
            Engine.ApplicationPause(paused);
            yield return null;
        }

        static IEnumerable<object> Frames(int count)
        {
            Console.WriteLine("Host: wait " + count);
            for (int i = 0; i < count; i++)
                yield return null;
        }
    }

    /// <summary>
    /// The first object shown whose path in the scene ends with the given one. A last name that starts with '*'
    /// stands for any object whose name ends with the rest (the world's cell markers, named by their cell,
    /// show where the offered block fits, which the block drawn decides).
    /// </summary>
    static GameObject Find(string path)
    {
        int slash = path.LastIndexOf('/');
        string last = path.Substring(slash + 1), parent = slash < 0 ? "" : "/" + path.Substring(0, slash);
        foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
            if ((last.StartsWith("*") ? t.name.EndsWith(last.Substring(1)) : t.name == last)
                && ("/" + (t.parent == null ? "" : PathOf(t.parent))).EndsWith(parent) && Shown(t.gameObject))
                return t.gameObject;
        return null;
    }

    static string PathOf(Transform t)
    {
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }

    /// <summary>
    /// Shown as a user sees it: an active object of the world seen by a main camera; a UI object where the UI
    /// kit's camera takes touches on it: its collider on, the form (window, button) it belongs to on and
    /// unlocked, and the window it is in open.
    /// </summary>
    static bool Shown(GameObject go)
    {
        if (!go.activeInHierarchy)
            return false;
        if (NGUITools.FindInParents<UIRoot>(go) == null)
            return Camera.main != null;
        Collider collider = go.GetComponent<Collider>();
        UIForm form = NGUITools.FindInParents<UIForm>(go);
        UIWindow window = NGUITools.FindInParents<UIWindow>(go);
        return UICamera.FindCameraForLayer(go.layer) != null && (collider == null || collider.enabled)
            && (form == null || form.enabled && !form.isLocked) && (window == null || window.isActive());
    }

    /// <summary>The user's actions from the file GAME_INPUT names; none without it.</summary>
    static UserInput OpenInput()
    {
        string file = Environment.GetEnvironmentVariable("GAME_INPUT");
        return new UserInput(string.IsNullOrEmpty(file) ? (TextReader)new StringReader("") : File.OpenText(file));
    }

    /// <summary>When the host stops, the app closes as the engine closes it; an object the input waited for and never saw fails the run.</summary>
    static int Close(UserInput input)
    {
        Engine.Quit();
        if (input.Failure == null)
            return 0;
        Console.WriteLine("Host: " + input.Failure);
        return 1;
    }
}
