using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Zenject;

namespace Player
{
    /// <summary>
    /// The host's part of Unity: creates the scene as Unity would load it, runs the frames and feeds the input
    /// (keys, mouse, SendMessage) one action a line.
    /// </summary>
    public class Host
    {
        /// <summary>The project's own layers (Unity's project settings), from layer 8 on.</summary>
        private static readonly string[] ProjectLayers =
        {
            "Pickable", "PickableCamRaycastInvisible", "PickableInvisible", "CamRaycastInvisible", "Invisible",
            "SnapCollider", "ManipGizmo", "Ruler", "AlwaysVisible", "PickableCollider"
        };

        public const int MaxFramesPerAction = 100000;

        public SceneContext Context { get; private set; }

        public TextWriter Output { get; set; } = Console.Out;

        public Host()
        {
            EngineLoop.Reset();
            for (int i = 0; i < ProjectLayers.Length; i++)
            {
                LayerMask.SetLayerName(8 + i, ProjectLayers[i]);
            }
        }

        /// <summary>
        /// The display scene: a SceneContext with the display installer; its objects are injected before they awake.
        /// </summary>
        public void CreateDisplayScene()
        {
            var contextObject = new GameObject("SceneContext");
            contextObject.SetActive(false);
            Context = contextObject.AddComponent<SceneContext>();
            Context.Installers.Add(contextObject.AddComponent<DisplayInstaller>());
            contextObject.SetActive(true);
        }

        public void StartDisplay(string sessionString)
        {
            CreateDisplayScene();
            EngineLoop.Step();
        }

        /// <summary>
        /// Runs one action; false when the program should stop.
        /// </summary>
        public bool Do(string line)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                EngineLoop.Step();
                return !Application.HasQuit;
            }
            switch (words[0])
            {
                case "quit":
                    Application.Quit();
                    break;
                case "frames":
                    int count = int.Parse(words[1], CultureInfo.InvariantCulture);
                    for (int i = 0; i < count && !Application.HasQuit; i++)
                    {
                        EngineLoop.Step();
                    }
                    break;
                case "send":
                    GameObject target = GameObject.Find(words[1]);
                    if (target == null)
                    {
                        Output.WriteLine("No object named " + words[1]);
                        break;
                    }
                    string argument = words.Length > 3 ? string.Join(" ", words.Skip(3)) : null;
                    if (argument == null)
                    {
                        target.SendMessage(words[2]);
                    }
                    else
                    {
                        target.SendMessage(words[2], argument);
                    }
                    EngineLoop.Step();
                    break;
                case "key":
                    KeyCode[] keys = words[1].Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k, true)).ToArray();
                    foreach (KeyCode key in keys)
                    {
                        Input.SetKey(key, true);
                    }
                    EngineLoop.Step();
                    foreach (KeyCode key in keys.Reverse())
                    {
                        Input.SetKey(key, false);
                    }
                    EngineLoop.Step();
                    break;
                case "mouse":
                    Input.SetMousePosition(new Vector3(
                        float.Parse(words[1], CultureInfo.InvariantCulture),
                        float.Parse(words[2], CultureInfo.InvariantCulture), 0));
                    int button = words.Length > 4 ? int.Parse(words[4], CultureInfo.InvariantCulture) : 0;
                    string state = words.Length > 3 ? words[3] : null;
                    if (state == "down" || state == "click")
                    {
                        Input.SetMouseButton(button, true);
                    }
                    if (state == "click")
                    {
                        EngineLoop.Step();
                    }
                    if (state == "up" || state == "click")
                    {
                        Input.SetMouseButton(button, false);
                    }
                    EngineLoop.Step();
                    break;
                default:
                    Output.WriteLine("Unknown action: " + line);
                    break;
            }
            return !Application.HasQuit;
        }

        /// <summary>
        /// Reads the actions until quit or the end of the input; returns the program's exit code.
        /// </summary>
        public int Run(TextReader input)
        {
            string line;
            while (!Application.HasQuit && (line = input.ReadLine()) != null)
            {
                if (!Do(line))
                {
                    break;
                }
            }
            if (!Application.HasQuit)
            {
                Application.Quit();
            }
            return Application.ExitCode;
        }
    }
}
