// Stand-in for the Unity player: starts the engine stand-in, loads scene 0 and carries out typed commands.
// Time is simulated: commands run frames, nothing waits on the wall clock. The tests drive the game through it.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.StandIn;

namespace KosanAdam.Player
{
    public sealed class Player
    {
        static readonly Vector2 Centre = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);

        public Player(string prefsFile, RuntimePlatform platform, string webFolder) { Engine.Boot(prefsFile, platform, webFolder); }

        public bool Quit => Engine.QuitRequested;

        // Carries out one command line; false once the program should end.
        public bool Run(string line)
        {
            string[] words = line.Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return !Quit;
            string arg = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0].ToLowerInvariant())
            {
                case "wait": Engine.Run(Number(arg)); break;
                case "frames": for (int i = 0, n = (int)Number(arg); i < n && !Quit; i++) Engine.Frame(); break;
                case "tap": if (Key(arg, true)) { Engine.Frame(); Key(arg, false); Engine.Frame(); } break;
                case "hold": if (Key(arg, true)) Engine.Frame(); break;
                case "release": if (Key(arg, false)) Engine.Frame(); break;
                case "swipe": Swipe(arg); break;
                case "touch": if (arg.Length == 0) Touch(0, Centre); else Fingers((int)Number(arg)); break;
                case "click": Report(Ui.Click(arg)); Engine.Frame(); break;
                case "set":
                    {
                        int space = arg.LastIndexOf(' ');
                        Report(space < 0 ? "usage: set NAME VALUE" : Ui.SetSlider(arg.Substring(0, space).Trim(), Number(arg.Substring(space + 1))));
                        Engine.Frame();
                        break;
                    }
                case "screen": foreach (string text in Ui.VisibleTexts()) Engine.Print("  " + text.Replace("\n", " / ")); break;
                case "objects": Objects(); break;
                case "background": Engine.SetFocus(false); Engine.Frame(); break;
                case "foreground": Engine.SetFocus(true); Engine.Frame(); break;
                case "quit": Application.Quit(); break;
                default: Engine.Print("? unknown command: " + words[0]); break;
            }
            return !Quit;
        }

        static float Number(string s) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : 0f;
        static void Report(string problem) { if (problem != null) Engine.Print("? " + problem); }

        static bool Key(string name, bool down)
        {
            if (InputDevices.SetKey(name.ToLowerInvariant(), down)) return true;
            Engine.Print("? no key '" + name + "'");
            return false;
        }

        // A one-finger stroke from the centre of the screen, over a few frames.
        static void Swipe(string direction)
        {
            Vector2 d = direction switch { "left" => new Vector2(-1f, 0f), "right" => new Vector2(1f, 0f), "up" => new Vector2(0f, 1f), "down" => new Vector2(0f, -1f), _ => Vector2.zero };
            if (d == Vector2.zero) { Engine.Print("? swipe left/right/up/down"); return; }
            for (int step = 0; step <= 4; step++) { InputDevices.SetTouch(0, true, Centre + d * (60f * step)); Engine.Frame(); }
            InputDevices.SetTouch(0, false, Centre + d * 240f);
            Engine.Frame();
        }

        static void Touch(int finger, Vector2 at)
        {
            InputDevices.SetTouch(finger, true, at); Engine.Frame();
            InputDevices.SetTouch(finger, false, at); Engine.Frame();
        }

        // N fingers held side by side on the touchscreen until the next 'touch N' (0 lifts them all).
        static void Fingers(int n)
        {
            for (int i = 0; i < Touchscreen.current.touches.Count; i++) InputDevices.SetTouch(i, i < n, Centre + new Vector2(100f * i, 0f));
            Engine.Frame();
        }

        static void Objects()
        {
            Engine.Print("timeScale " + Time.timeScale.ToString("0.00", CultureInfo.InvariantCulture));
            foreach (GameObject root in UnityEngine.SceneManagement.SceneManager.GetActiveScene().GetRootGameObjects())
                Objects(root.transform, "");
        }

        // The scene's objects in the world (the UI is what 'screen' shows), with their positions.
        static void Objects(Transform t, string parent)
        {
            GameObject go = t.gameObject;
            if (!go.activeSelf || t is RectTransform) return;
            string path = parent + go.name;
            var line = new StringBuilder("  " + path + " " + t.position);
            if (go.GetComponent<Camera>() is Camera cam && cam.enabled) line.Append(" rotation " + t.eulerAngles);
            if (go.GetComponent<Animator>() is Animator anim && anim.enabled) line.Append(" playing " + Describe.AnimatorState(anim));
            Engine.Print(line.ToString());
            foreach (Transform child in t) Objects(child, path + "/");
        }
    }
}
