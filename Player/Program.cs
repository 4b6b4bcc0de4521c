// The start of the client: a console program that plays the host's part (Unity's player with the boot
// scene) and no more. It starts the Backend stand-in on 127.0.0.1, points the client at it (GAME_API_URL),
// builds the boot scene (BootScene.Build) and runs the engine's frame loop in real time, about 30 frames a
// second. Typed commands stand in for the touch screen; they are read on a background thread and handled
// between frames (their answers go to the console; the engine's log goes to Player.log in the persistent data
// folder, its warnings and errors to the error stream):
//   press <path>     touches the active object at the path as NGUI does: OnPress(true), OnClick, OnPress(false)
//   drag <from path> <to path>
//                    touches the object at the first path and drags it onto the object at the second (the touch
//                    lets go a frame later), as NGUI sends a drag: see Drag
//   type <path> <text>
//                    types the text into the input field at the path, as the touch keyboard does: the field
//                    gets the focus, its text becomes the typed one, and a frame later the keyboard's Done
//                    takes the focus away (see TypeText)
//   slide <path> <0..1>
//                    a touch on the slider (or bar) at the path, at that fraction of its length (see Slide)
//   move <x> <y>     holds the on-screen stick pushed toward (x, y) (x right, y up; a fraction of its reach,
//                    longer is cut to it) as a thumb dragging it would: OnPress(true), OnDrag; "move 0 0"
//                    lets it go. (The stick steers by how far the thumb is dragged, which press cannot give.)
//   screen           the texts on screen (labels, input fields, slider values) by top panel, and the objects that
//                    take a press
//   wait <seconds>   lets frames run before the next command
//   quit             quits the application (as its quit button does); the end of the input quits too
// A path goes from a root object ("/UI Root/UIShop/btnBack"); where active siblings share a name, "name[n]"
// picks the n-th of them (from 1), as the screen command writes them.
// Settings (environment variables): BACKEND_PORT (the Backend stand-in's port; default 8380, else a free
// one), UNITY_PERSISTENT_DATA_PATH and UNITY_PLAYERPREFS_PATH (where the client keeps its files; default
// PersistentData beside the program, under bin/), UNITY_DEVICE_ID (the device the client signs in as).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        private const float FrameTime = 1f / 30f;

        private static TextWriter _console;
        /// <summary>The end of a drag, due after the next frame.</summary>
        private static Action _release;

        public static void Main()
        {
            _console = Console.Out;
            var log = Path.Combine(Application.persistentDataPath, "Player.log");
            Console.SetOut(new StreamWriter(log) { AutoFlush = true });
            _console.WriteLine("log: " + log + "; commands: press <path>, drag <from path> <to path>, type <path> <text>, slide <path> <0..1>, move <x> <y>, screen, wait <seconds>, quit");
            System.Environment.SetEnvironmentVariable("GAME_API_URL", Backend.BackendServer.Start());
            var quit = false;
            Application.quitting += () => quit = true;
            BootScene.Build();

            var commands = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                    commands.Add(line);
                commands.Add("quit");
            }) { IsBackground = true }.Start();

            var clock = Stopwatch.StartNew();
            double last = 0, waitUntil = 0;
            while (!quit)
            {
                var now = clock.Elapsed.TotalSeconds;
                EngineLoop.Step((float)(now - last));
                last = now;
                if (_release != null)
                {
                    _release();
                    _release = null;
                }
                string command;
                while (!quit && now >= waitUntil && commands.TryTake(out command))
                    waitUntil = now + Handle(command.Trim());
                var rest = FrameTime - (clock.Elapsed.TotalSeconds - now);
                if (rest > 0)
                    Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
            Backend.BackendServer.Stop();
        }

        /// <summary>Carries out a command; the seconds to let run before the next one.</summary>
        private static double Handle(string command)
        {
            var space = command.IndexOf(' ');
            var name = space < 0 ? command : command.Substring(0, space);
            var argument = space < 0 ? "" : command.Substring(space + 1).Trim();
            double seconds;
            switch (name)
            {
                case "":
                    break;
                case "press":
                    if (!Press(argument))
                        _console.WriteLine("no active object at " + argument);
                    break;
                case "drag":
                    var paths = argument.Split(new[] {" /"}, StringSplitOptions.None);
                    _release = paths.Length == 2 ? Drag(paths[0], "/" + paths[1]) : null;
                    if (_release == null)
                    {
                        _console.WriteLine(paths.Length == 2 ? "no active object at one of the paths" : "drag <from path> <to path>");
                        break;
                    }
                    return FrameTime;
                case "type":
                    // The path may hold spaces too: it is the shortest start of the line that names an input field.
                    _release = null;
                    for (var at = argument.IndexOf(' '); at > 0 && _release == null; at = argument.IndexOf(' ', at + 1))
                        _release = TypeText(argument.Substring(0, at), argument.Substring(at + 1));
                    if (_release == null)
                    {
                        _console.WriteLine("type <path> <text>: no input field at the path");
                        break;
                    }
                    return FrameTime;
                case "slide":
                    var cut = argument.LastIndexOf(' ');
                    float fraction;
                    if (cut < 0 || !float.TryParse(argument.Substring(cut + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out fraction)
                        || !Slide(argument.Substring(0, cut), fraction))
                        _console.WriteLine("slide <path> <0..1>: no slider at the path");
                    break;
                case "move":
                    var xy = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    float x, y;
                    if (xy.Length != 2 || !float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                        || !float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                        _console.WriteLine("move <x> <y>");
                    else if (!Move(x, y))
                        _console.WriteLine("no stick on screen");
                    break;
                case "screen":
                    _console.Write(Screen());
                    break;
                case "wait":
                    if (double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                        return seconds;
                    _console.WriteLine("wait <seconds>");
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    _console.WriteLine("commands: press <path>, drag <from path> <to path>, type <path> <text>, slide <path> <0..1>, move <x> <y>, screen, wait <seconds>, quit");
                    break;
            }
            return 0;
        }

        /// <summary>A touch on the object at the path, as NGUI sends it; false if no active object is there.</summary>
        public static bool Press(string path)
        {
            var target = Find(path);
            if (target == null)
                return false;
            target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
            target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
            return true;
        }

        /// <summary>
        /// The thumb on the match's stick, held pushed toward (x, y) as a fraction of its reach, or let go
        /// for (0, 0); false if no stick is on screen.
        /// </summary>
        public static bool Move(float x, float y)
        {
            var stick = UnityEngine.Object.FindObjectsOfType<GameCore.UI.Map.UIJoyStick>().FirstOrDefault(j => j.enabled);
            if (stick == null)
                return false;
            var target = stick.gameObject;
            target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
            if (x == 0f && y == 0f)
                return true;
            target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
            target.SendMessage("OnDrag", new Vector2(x, y) * stick.radius, SendMessageOptions.DontRequireReceiver);
            return true;
        }

        /// <summary>
        /// A touch that presses the object at from and drags it onto the object at to, as NGUI sends it: the
        /// pressed object gets OnPress(true), OnDragStart and OnDrag with the way the touch moved (from the one
        /// object's position to the other's; the UI Root here is not scaled, so a pixel is a unit). The returned
        /// action is the release, which the caller runs after a frame has passed (NGUI's drag lasts frames): the
        /// pressed object gets OnDragEnd and OnPress(false), and the object under the touch OnDrop with it.
        /// Null if either object is not there.
        /// </summary>
        public static Action Drag(string from, string to)
        {
            var pressed = Find(from);
            var under = Find(to);
            if (pressed == null || under == null)
                return null;
            var way = under.transform.position - pressed.transform.position;
            pressed.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
            pressed.SendMessage("OnDragStart", SendMessageOptions.DontRequireReceiver);
            pressed.SendMessage("OnDrag", new Vector2(way.x, way.y), SendMessageOptions.DontRequireReceiver);
            return () =>
            {
                pressed.SendMessage("OnDragEnd", SendMessageOptions.DontRequireReceiver);
                pressed.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
                under.SendMessage("OnDrop", pressed, SendMessageOptions.DontRequireReceiver);
            };
        }

        /// <summary>
        /// Types into the input field at the path as the touch keyboard does: NGUI gives the touched field the
        /// focus (OnSelect(true)), the keyboard replaces its text with the typed one (one change), and the
        /// returned action, which the caller runs after a frame, is the keyboard's Done: the focus leaves the
        /// field (OnSelect(false)). Null if there is no active input field at the path.
        /// </summary>
        public static Action TypeText(string path, string text)
        {
            var field = Find(path);
            var input = field != null ? field.GetComponent<UIInput>() : null;
            if (input == null)
                return null;
            field.SendMessage("OnSelect", true, SendMessageOptions.DontRequireReceiver);
            input.value = text;
            return () => field.SendMessage("OnSelect", false, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// A touch on the slider (or progress bar) at the path, at that fraction of its length from its start:
        /// NGUI moves the slider there, which sets its value (0 to 1). False if there is none at the path.
        /// </summary>
        public static bool Slide(string path, float fraction)
        {
            var bar = Find(path);
            var slider = bar != null ? bar.GetComponent<UIProgressBar>() : null;
            if (slider == null)
                return false;
            slider.value = fraction;
            return true;
        }

        /// <summary>
        /// The active object at the path (from a root object); a part "name[n]" is the n-th of the active
        /// children of that name (from 1). Null if there is none. Unlike GameObject.Find, it makes nothing
        /// (a blank stand-in would make the children that a lookup asks for).
        /// </summary>
        public static GameObject Find(string path)
        {
            Transform at = null;
            foreach (var part in path.TrimStart('/').Split('/'))
            {
                var name = part;
                var n = 1;
                var open = part.LastIndexOf('[');
                if (open > 0 && part.EndsWith("]") && int.TryParse(part.Substring(open + 1, part.Length - open - 2), out n))
                    name = part.Substring(0, open);
                else
                    n = 1;
                at = Children(at).Where(t => t.name == name).Skip(n - 1).FirstOrDefault();
                if (at == null)
                    return null;
            }
            return at == null ? null : at.gameObject;
        }

        /// <summary>The active children of the object, or the active root objects for null.</summary>
        private static IEnumerable<Transform> Children(Transform t)
        {
            return t == null
                ? UnityEngine.Object.FindObjectsOfType<Transform>().Where(r => r.parent == null)
                : t.Cast<Transform>().Where(c => c.gameObject.activeInHierarchy);
        }

        /// <summary>
        /// What the screen shows: the texts of the active labels and input fields and the values of the sliders,
        /// grouped by their top panel (a child of /UI Root, else a root object), and the paths of the active
        /// objects that take a click.
        /// </summary>
        public static string Screen()
        {
            var text = new System.Text.StringBuilder();
            var labels = UnityEngine.Object.FindObjectsOfType<UILabel>().Where(l => l.enabled).Select(l => (at: l.transform, text: l.text))
                .Concat(UnityEngine.Object.FindObjectsOfType<UIInput>().Where(i => i.enabled).Select(i => (at: i.transform, text: i.value)))
                .Concat(UnityEngine.Object.FindObjectsOfType<UISlider>().Where(b => b.enabled)
                    .Select(b => (at: b.transform, text: b.value.ToString("0.##", CultureInfo.InvariantCulture))))
                .Where(l => !string.IsNullOrWhiteSpace(l.text)).ToList();
            // A touch lands on a collider: an object with a collider below it sends its clicks there.
            var buttons = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled && TakesClick(b.GetType()))
                .Select(b => b.transform).Distinct()
                .Where(b => b.GetComponentsInChildren<Collider>(true).All(c => c.transform == b)).ToList();
            foreach (var panel in labels.Select(l => l.at).Concat(buttons).Select(TopPanel).Distinct())
            {
                text.AppendLine(panel.name);
                foreach (var label in labels.Where(l => TopPanel(l.at) == panel))
                    text.AppendLine("  " + PathOf(label.at, panel) + ": " + label.text.Replace("\n", "\n    "));
                foreach (var button in buttons.Where(b => TopPanel(b) == panel))
                    text.AppendLine("  [press " + PathOf(button, null) + "]" + Pictures(button) + Place(button));
            }
            return text.ToString();
        }

        /// <summary>The names of the pictures shown on the object (its sprites and those below it), after a space.</summary>
        private static string Pictures(Transform t)
        {
            var names = t.GetComponentsInChildren<UI2DSprite>().Where(s => s.enabled && s.sprite2D != null).Select(s => s.sprite2D.name).Distinct();
            return string.Concat(names.Select(n => " " + n));
        }

        /// <summary>
        /// For an object that floats over something in the match (an ability's button over its target),
        /// where that is on screen from the character the camera shows, in metres, x right and y up (as
        /// move takes them); empty otherwise.
        /// </summary>
        private static string Place(Transform t)
        {
            var follow = t.GetComponentInParent<GameCore.UI.Common.Gizmos.UIFollowTarget>();
            if (follow == null || follow.target == null)
                return "";
            var shown = LevelController.instance.cameraController.currentPlayer;
            if (shown == null)
                return "";
            var offset = follow.target.position - shown.transform.position;
            return string.Format(CultureInfo.InvariantCulture, " at ({0:0.0}, {1:0.0})", offset.x, offset.z);
        }

        private static bool TakesClick(Type type)
        {
            for (; type != typeof(MonoBehaviour); type = type.BaseType)
                if (type.GetMethod("OnClick", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null)
                    return true;
            return false;
        }

        private static Transform TopPanel(Transform t)
        {
            while (t.parent != null && t.parent.parent != null)
                t = t.parent;
            return t.parent != null && t.parent.name == "UI Root" ? t : t.root;
        }

        /// <summary>
        /// The object's path below the panel, or from the root ("/A/B") when the panel is null; an object
        /// that has active siblings of the same name is "name[k]", the k-th of them.
        /// </summary>
        private static string PathOf(Transform t, Transform panel)
        {
            var path = Part(t);
            for (var p = t.parent; p != null && p != panel; p = p.parent)
                path = Part(p) + "/" + path;
            return panel == null ? "/" + path : path;
        }

        /// <summary>The object's name, with "[n]" when active siblings share it.</summary>
        private static string Part(Transform t)
        {
            var namesakes = Children(t.parent).Where(s => s.name == t.name).ToList();
            return namesakes.Count > 1 ? t.name + "[" + (namesakes.IndexOf(t) + 1) + "]" : t.name;
        }
    }
}
