/*
 * Runs the game from a command script. Main reads the --prefs and --seed flags and calls Start,
 * which resets the engine, registers and loads the scene that GameScene.Build makes, and runs one
 * frame. Command then handles each script line, either by running frames of pointer input through
 * Play and Click or by calling engine pause, remote parameters or the ad fill flag directly. After
 * each command it prints the line together with Status. Play and Click share the static Input
 * fields and reset them after their frames.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CrossRoad;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace CrossRoadExample
{
    /// <summary>
    /// The host's part: loads the game scene and plays it frame by frame on script commands,
    /// printing one status line of what the screen shows after each.
    /// </summary>
    public static class Game
    {
        public static void Start(string prefsFile = null, int? seed = null)
        {
            // Reset comes first so that each Start begins from a fresh engine. A given seed is
            // applied before the scene loads, so random draws from then on repeat for the same
            // seed.
            Engine.Reset();
            if (seed.HasValue)
            {
                Random.InitState(seed.Value);
            }
            PlayerPrefs.UseFile(prefsFile);
            Engine.RegisterScene(GameScene.Name, GameScene.Build);
            Engine.LoadScene(GameScene.Name);
            Engine.Frame();
        }

        /// <summary>Plays the frames of that many seconds with the pointer held down off the UI, or not.</summary>
        public static void Play(float seconds, bool held = false)
        {
            Input.pointerOverUI = false;
            Input.pointerHeld = held;
            // Runs frames at 60 per second, rounded, with at least one frame. For example, 0.5 s
            // gives 30 frames, and the 0 that tap passes gives one.
            for (var i = 0; i < Math.Max(1, (int)Math.Round(seconds * 60)); i++)
            {
                Engine.Frame();
            }
            // The pointer is released afterwards, so a hold does not carry into the next command.
            Input.pointerHeld = false;
        }

        /// <summary>A UI button press: the public method on the active component of that type, inside a frame.</summary>
        public static void Click(string typeAndMethod)
        {
            // The argument is split at dots: "Type.Method" gives the type name and the method
            // name, and any further parts are ignored. First throws if the game's assembly has no
            // type with that simple name.
            var parts = typeAndMethod.Split('.');
            var type = typeof(GameManager).Assembly.GetTypes().First(t => t.Name == parts[0]);
            // Picks the first enabled instance that FindObjectsOfType returns.
            var target = Object.FindObjectsOfType<MonoBehaviour>().FirstOrDefault(b => type.IsInstanceOfType(b) && b.enabled);
            if (target == null)
            {
                Console.WriteLine("no active " + parts[0] + " to click");
                return;
            }
            Input.pointerHeld = false;
            Input.pointerOverUI = true;
            // The pointer counts as over the UI only for this one frame, and the method runs
            // inside that frame. GetMethod finds only a public instance method that takes no
            // parameters; any other name gives null, and the Invoke call then throws.
            Engine.Frame(() => type.GetMethod(parts[1], BindingFlags.Public | BindingFlags.Instance, Type.EmptyTypes).Invoke(target, null));
            Input.pointerOverUI = false;
        }

        public static void Command(string line)
        {
            // Text after # is dropped, and empty words are removed, so a blank or comment-only
            // line does nothing and prints nothing.
            var words = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            var arg = words.Length > 1 ? words[1] : null;
            switch (words[0])
            {
                case "wait": Play(float.Parse(arg)); break;
                case "hold": Play(float.Parse(arg), true); break;
                case "tap": Play(0, true); break;
                case "click": Click(arg); break;
                case "key":
                    // Enum.Parse throws for a name that KeyCode does not define. The pressed key
                    // is then given one frame.
                    Input.PressKey(Enum.Parse<KeyCode>(arg));
                    Play(0);
                    break;
                case "pause": Engine.ApplicationPause(true); break;
                case "resume": Engine.ApplicationPause(false); break;
                // The value word is optional; without it the parameter is set to null.
                case "param": PluginManager.SetRemoteParameter(arg, words.Length > 2 ? words[2] : null); break;
                case "noads": PluginManager.Fill = false; break;
                // An unknown command throws, and Main does not catch it, so the script stops
                // there.
                default: throw new ArgumentException("unknown command: " + line);
            }
            Console.WriteLine("> " + line.Trim() + " | " + Status());
        }

        /// <summary>What the screen shows.</summary>
        public static string Status()
        {
            // Returns early while no level time has passed, before reading any of the panels.
            if (Time.timeSinceLevelLoad == 0)
            {
                return "scene loading";
            }
            var bar = GamePanel.Instance.progressBar;
            var gameOver = (GameOverPanel)UI.Instance.gameoverPanel;
            var gauge = Object.FindObjectOfType<NitroProgress>();
            var cars = Object.FindObjectsOfType<Vehicle>().Where(v => !v.isDamaged).ToList();
            var popup = GamePanel.Instance.startLevelPopup;
            // If the game-over panel is active, shows its score, a NEW BEST mark and the level
            // text when those are active. Otherwise shows "game" if the game panel is active, and
            // "none" if neither is.
            var panel = gameOver.gameObject.activeSelf
                ? "game over: score " + gameOver.score.text + (gameOver.newbest.gameObject.activeSelf ? " NEW BEST" : "") + (gameOver.levelText.gameObject.activeSelf ? ", " + gameOver.levelText.text : "")
                : GamePanel.Instance.gameObject.activeSelf ? "game" : "none";
            if (popup.gameObject.activeSelf)
            {
                // Names the location of the first LocationScript found under the popup's names
                // set.
                panel += ", start popup " + popup.names.GetComponentsInChildren<LocationScript>().First().location;
            }
            if (GamePanel.Instance.changeLevelPopup.activeSelf)
            {
                panel += ", new location banner";
            }
            if (PlayerTraffic.Ins.privilegedCars.Any(x => x != null))
            {
                panel += ", police car";
            }
            if (GameManager.Ins.CurrentCity.enemyLanes.Any(x => x.laneBlocked))
            {
                panel += ", roads blocked";
            }
            // Prints level as the lvl1 and lvl2 texts joined by >, fill as the bar's x scale, and
            // nitro as the number of active gauge bars out of 10. The light shows green only when
            // the current city's first player lane has its green lamp active. The car counts
            // include only vehicles that are not damaged.
            return string.Format("t {0:F1} | score {1} | level {2}>{3} fill {4:F2} | nitro {5}/10{6} | {7} | light {8} | cars {9} player, {10} enemy | sign {11} | water {12} | camera {13}",
                Time.timeSinceLevelLoad, LevelManager.Ins.scoreText.text, bar.lvl1.text, bar.lvl2.text, bar.fillBar.transform.localScale.x,
                gauge.bars.Count(b => b.activeSelf), PlayerTraffic.NitroActivated ? " ON" : "", panel,
                GameManager.Ins.CurrentCity != null && GameManager.Ins.CurrentCity.playerLanes[0].greenLight.activeSelf ? "green" : "red",
                cars.Count(v => v.isPlayer), cars.Count(v => !v.isPlayer), GameManager.Ins.CurrentCity.GetComponentInChildren<LevelText>().level.text,
                Object.FindObjectOfType<EnviromentManager>().waterMaterial.mainTexture?.name, Camera.main.transform.position);
        }

        public static void Main(string[] args)
        {
            string prefs = null, script = null;
            int? seed = null;
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    // Each flag takes the next argument as its value. Any other argument is the
                    // script path, and the last one wins. With no script path, commands are read
                    // from standard input.
                    case "--prefs": prefs = args[++i]; break;
                    case "--seed": seed = int.Parse(args[++i]); break;
                    default: script = args[i]; break;
                }
            }
            Start(prefs, seed);
            var input = script == null ? Console.In : new StreamReader(script);
            for (var line = input.ReadLine(); line != null; line = input.ReadLine())
            {
                Command(line);
            }
        }
    }
}
