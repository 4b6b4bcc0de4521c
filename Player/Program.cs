// The start of the client: a console program that plays the host's part (Unity's player with the boot
// scene) and no more. It starts the Backend stand-in on 127.0.0.1, points the client at it (GAME_API_URL),
// builds the boot scene (BootScene.Build) and runs the engine's frame loop in real time, about 30 frames a
// second. Typed commands stand in for the touch screen; they are read on a background thread and handled
// between frames (their answers go to the console; the engine's log goes to Player.log in the persistent data
// folder, its warnings and errors to the error stream):
//   press <path>     touches the active object at the path as NGUI does: OnPress(true), OnClick, OnPress(false)
//   screen           the texts on screen (labels, input fields) by top panel, and the objects that take a press
//   wait <seconds>   lets frames run before the next command
//   quit             quits the application (as its quit button does); the end of the input quits too
// Settings (environment variables): BACKEND_PORT (the Backend stand-in's port; default 8380, else a free
// one), UNITY_PERSISTENT_DATA_PATH and UNITY_PLAYERPREFS_PATH (where the client keeps its files; default
// PersistentData beside the program, under bin/), UNITY_DEVICE_ID (the device the client signs in as).
using System;
using System.Collections.Concurrent;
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

        public static void Main()
        {
            _console = Console.Out;
            var log = Path.Combine(Application.persistentDataPath, "Player.log");
            Console.SetOut(new StreamWriter(log) { AutoFlush = true });
            _console.WriteLine("log: " + log + "; commands: press <path>, screen, wait <seconds>, quit");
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
                    _console.WriteLine("commands: press <path>, screen, wait <seconds>, quit");
                    break;
            }
            return 0;
        }

        /// <summary>A touch on the object at the path, as NGUI sends it; false if no active object is there.</summary>
        public static bool Press(string path)
        {
            var target = GameObject.Find(path);
            if (target == null)
                return false;
            target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
            target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
            target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
            return true;
        }

        /// <summary>
        /// What the screen shows: the texts of the active labels and input fields, grouped by their top panel
        /// (a child of /UI Root, else a root object), and the paths of the active objects that take a click.
        /// </summary>
        public static string Screen()
        {
            var text = new System.Text.StringBuilder();
            var labels = UnityEngine.Object.FindObjectsOfType<UILabel>().Where(l => l.enabled).Select(l => (at: l.transform, text: l.text))
                .Concat(UnityEngine.Object.FindObjectsOfType<UIInput>().Where(i => i.enabled).Select(i => (at: i.transform, text: i.value)))
                .Where(l => !string.IsNullOrWhiteSpace(l.text)).ToList();
            var buttons = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled && TakesClick(b.GetType()))
                .Select(b => b.transform).Distinct().ToList();
            foreach (var panel in labels.Select(l => l.at).Concat(buttons).Select(TopPanel).Distinct())
            {
                text.AppendLine(panel.name);
                foreach (var label in labels.Where(l => TopPanel(l.at) == panel))
                    text.AppendLine("  " + PathOf(label.at, panel) + ": " + label.text.Replace("\n", "\n    "));
                foreach (var button in buttons.Where(b => TopPanel(b) == panel))
                    text.AppendLine("  [press " + PathOf(button, null) + "]");
            }
            return text.ToString();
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

        /// <summary>The object's path below the panel, or from the root ("/A/B") when the panel is null.</summary>
        private static string PathOf(Transform t, Transform panel)
        {
            var path = t.name;
            for (var p = t.parent; p != null && p != panel; p = p.parent)
                path = p.name + "/" + path;
            return panel == null ? "/" + path : path;
        }
    }
}
