/*
 * Builds the display or screenshoter scene the way the engine would load it, then drives frames
 * and input from text actions. The constructor calls EngineLoop.Reset, settles the repository
 * root, names the project layers and orders InputController first, and all of this must happen
 * before a Start method builds a scene. Each scene is created fully inactive: a SceneContext
 * holding one installer, plus the scene objects. Activate then switches on the context before the
 * other objects. Run reads lines and hands each to Do, which turns the line into input state and
 * one or more EngineLoop.Step calls until Application.HasQuit is set.
 */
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

        /// <summary>
        /// Set by CreateContext to the context of the scene built last, so starting a second scene
        /// replaces it.
        /// </summary>
        public SceneContext Context { get; private set; }

        /// <summary>
        /// Do writes unknown actions and missing send targets here; replace it to capture those
        /// reports instead of printing them.
        /// </summary>
        public TextWriter Output { get; set; } = Console.Out;

        public Host()
        {
            EngineLoop.Reset();
            // When dataPath does not hold Displayer.sln, the parents of the executable's folder
            // are searched upward and the first one holding it becomes dataPath; if none does,
            // dataPath is left as it was.
            if (!File.Exists(Path.Combine(Application.dataPath, "Displayer.sln")))
            {
                // Started from elsewhere: the repository is the one the Player was built in.
                for (var folder = new DirectoryInfo(AppContext.BaseDirectory); folder != null; folder = folder.Parent)
                {
                    if (File.Exists(Path.Combine(folder.FullName, "Displayer.sln")))
                    {
                        Application.dataPath = folder.FullName;
                        break;
                    }
                }
            }
            for (int i = 0; i < ProjectLayers.Length; i++)
            {
                // Layers 0 to 7 are the engine's built-in ones, so the list starts at 8: Pickable
                // gets 8 and PickableCollider, the tenth entry, gets 17.
                LayerMask.SetLayerName(8 + i, ProjectLayers[i]);
            }
            // The input manager enables the next input mode in its Update, before the scripts that read it.
            EngineLoop.SetExecutionOrder(typeof(InputController), -100);
        }

        /// <summary>
        /// The display scene as Unity loads it: a SceneContext with the display installer, the GuidelineManager,
        /// the main camera and the scene's services. They are injected before they awake.
        /// </summary>
        public void CreateDisplayScene(Action<GameObject, SceneContext> beforeActivation = null)
        {
            // The context object is built first and stays inactive until Activate, so its
            // installer is in place before anything can resolve from it.
            var contextObject = CreateContext<DisplayInstaller>();
            // Index 1 must stay the camera, because the two steps below reach it by position;
            // every object here starts inactive, so the components added now do nothing until
            // Activate.
            GameObject[] sceneObjects =
            {
                NewSceneObject("GuidelineManager", typeof(GuidelineManager)),
                NewCamera(typeof(GuidelineCameraController), typeof(PostProcessingSwitch), typeof(OrbitCameraMode), typeof(PanCameraMode),
                    typeof(WalkCameraMode), typeof(ZoomCameraMode), typeof(AnimCameraMode), typeof(FreeCameraMode)),
                NewSceneObject("CollisionManager", typeof(CollisionManager)),
                NewSceneObject("ServicesManager", typeof(ServicesManager)),
                NewSceneObject("ErrorMonitorInitializer", typeof(ErrorMonitorInitializer)),
                NewSceneObject("MainThreadDispatcher", typeof(MainThreadDispatcher)),
                NewSceneObject("UIInit", typeof(UIInit))
            };
            // The GuidelineManager enables the camera controller once the managers exist.
            sceneObjects[1].GetComponent<GuidelineCameraController>().enabled = false;
            // The camera modes are off until the controller switches one on.
            foreach (CameraMode mode in sceneObjects[1].GetComponents<CameraMode>())
            {
                mode.enabled = false;
            }
            Activate(contextObject, sceneObjects, beforeActivation);
        }

        /// <summary>
        /// Starts the display program as the web page does: the scene, then the session string sent to the GuidelineManager.
        /// </summary>
        public void StartDisplay(string sessionString, Action<GameObject, SceneContext> beforeActivation = null)
        {
            // The first step gives the new scene a frame before SetClientSessionInfo is sent, and
            // the second runs the frame after the message, so Run starts reading actions only once
            // the session string has been handled for a frame.
            CreateDisplayScene(beforeActivation);
            EngineLoop.Step();
            // Found by name, so this must match the name given to the GuidelineManager object in
            // CreateDisplayScene.
            GameObject.Find("GuidelineManager").SendMessage("SetClientSessionInfo", sessionString);
            EngineLoop.Step();
        }

        /// <summary>
        /// The screenshoter scene: a SceneContext with the screenshoter installer, the ScreenshoterManager and its camera.
        /// </summary>
        public void StartScreenshoter(string jobFile, Action<GameObject, SceneContext> beforeActivation = null)
        {
            var contextObject = CreateContext<ScreenshoterInstaller>();
            GameObject[] sceneObjects =
            {
                NewSceneObject("ScreenshoterManager", typeof(ScreenshoterManager)),
                NewCamera(typeof(ScreenshoterCameraController)),
                NewSceneObject("CollisionManager", typeof(CollisionManager)),
                NewSceneObject("MainThreadDispatcher", typeof(MainThreadDispatcher))
            };
            Activate(contextObject, sceneObjects, beforeActivation);
            // One frame runs after activation so the manager returned by GetInstance exists before
            // the job is started.
            EngineLoop.Step();
            ScreenshoterManager.GetInstance().StartJob(jobFile);
        }

        private GameObject CreateContext<TInstaller>() where TInstaller : MonoInstaller
        {
            // Inactive while the installer is added, so the context sees its installer list
            // complete when Activate turns it on.
            var contextObject = new GameObject("SceneContext");
            contextObject.SetActive(false);
            Context = contextObject.AddComponent<SceneContext>();
            Context.Installers.Add(contextObject.AddComponent<TInstaller>());
            return contextObject;
        }

        private static GameObject NewSceneObject(string name, params Type[] components)
        {
            var sceneObject = new GameObject(name);
            sceneObject.SetActive(false);
            foreach (Type component in components)
            {
                sceneObject.AddComponent(component);
            }
            return sceneObject;
        }

        private static GameObject NewCamera(params Type[] components)
        {
            // Tagged MainCamera so code that looks up the main camera by that tag finds this
            // object.
            GameObject cameraObject = NewSceneObject("Main Camera", typeof(Camera));
            cameraObject.tag = "MainCamera";
            foreach (Type component in components)
            {
                cameraObject.AddComponent(component);
            }
            return cameraObject;
        }

        private void Activate(GameObject contextObject, GameObject[] sceneObjects, Action<GameObject, SceneContext> beforeActivation)
        {
            // Runs while every object is still inactive, so a caller can add bindings to the
            // context or change components before anything wakes.
            beforeActivation?.Invoke(contextObject, Context);
            // The context goes first so its installer has run before any scene object becomes
            // active.
            contextObject.SetActive(true);
            foreach (GameObject sceneObject in sceneObjects)
            {
                sceneObject.SetActive(true);
            }
        }

        /// <summary>
        /// Runs one action; false when the program should stop.
        /// </summary>
        public bool Do(string line)
        {
            // Runs of spaces count as one; a blank or whitespace-only line yields no words and
            // just advances one frame.
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                EngineLoop.Step();
                return !Application.HasQuit;
            }
            switch (words[0])
            {
                // No frame is stepped here; the return value at the end tells Run whether the quit
                // went through.
                case "quit":
                    Application.Quit();
                    break;
                case "frames":
                    // "frames 30" steps 30 frames, stopping early once the application quits; zero
                    // or a negative count steps none, and a missing or non-numeric count throws.
                    int count = int.Parse(words[1], CultureInfo.InvariantCulture);
                    for (int i = 0; i < count && !Application.HasQuit; i++)
                    {
                        EngineLoop.Step();
                    }
                    break;
                case "send":
                    // "send UIInit Show a b" calls Show on the object named UIInit with the
                    // argument "a b"; without a match only the report is written and no frame
                    // runs.
                    GameObject target = GameObject.Find(words[1]);
                    if (target == null)
                    {
                        Output.WriteLine("No object named " + words[1]);
                        break;
                    }
                    // Words after the method name are joined with single spaces, so repeated
                    // spaces inside the argument collapse; with no fourth word the message is sent
                    // with no argument.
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
                    // "key LeftControl+Z" parses each name ignoring case, holds the keys for one
                    // frame and releases them in reverse order for a second frame; an unknown key
                    // name throws before any key is pressed.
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
                    // "mouse 10 20 click 1" moves to (10, 20), holds button 1 for one frame and
                    // releases it on the next; "down" or "up" changes the button and steps one
                    // frame, and with no state the pointer only moves.
                    Input.SetMousePosition(new Vector3(
                        float.Parse(words[1], CultureInfo.InvariantCulture),
                        float.Parse(words[2], CultureInfo.InvariantCulture), 0));
                    // The button is read only when a state word comes before it, otherwise button
                    // 0 is used.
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
                    // Nothing is stepped for an unknown action, so the frame count stays as it
                    // was.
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
            // The loop ends on quit, at the end of the input, or when Do reports that the program
            // should stop.
            while (!Application.HasQuit && (line = input.ReadLine()) != null)
            {
                if (!Do(line))
                {
                    break;
                }
            }
            // Running out of input still ends through Quit, so the quit handling runs before the
            // exit code is read.
            if (!Application.HasQuit)
            {
                Application.Quit();
            }
            return Application.ExitCode;
        }
    }
}
