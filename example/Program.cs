// The start: does the engine's part for the scripts in src/. It builds level 0 with blank
// placeholder art, feeds the mouse from its arguments, runs frames of 1/60 s and prints the
// screen as text once a second of game time.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs the game headless: turns the arguments into timed input events and registers BuildLevel as
/// level 0. It then steps frames until game time reaches the limit, firing due events before each
/// frame and printing a status line at each whole second.
/// </summary>
public static class Program {

    /// <summary>
    /// Layer index of every protagonist. The masks in BuildLevel shift 1 by it, which gives 256 for
    /// this layer alone.
    /// </summary>
    public const int CharactersLayer = 8;

    /// <summary>
    /// Each entry must equal the class name of a protagonist built in BuildLevel, because
    /// Protagonist&lt;T&gt; names objects after their type and both BuildLevel and Status look them
    /// up by these strings. If an entry finds no active object, BuildLevel fails with a
    /// NullReferenceException when it reparents that object.
    /// </summary>
    private static readonly string[] ProtagonistNames = {
        "PBird", "PBurglar", "PCouple", "PFalling", "PMaid", "PPizzaGuy" };

    private const string Usage =
        "usage: example [--seconds S] [--seed N] [T:move:X,Y] [T:scroll:D] [T:click] ...";

    public static int Main(string[] args) {
        float seconds = 75.0f;
        // Pending events as (game time, action) pairs in argument order. They need not be sorted,
        // because every frame scans the whole list.
        List<KeyValuePair<float, Action>> input = new List<KeyValuePair<float, Action>>();

        try {
            for(int i = 0; i < args.Length; i++) {
                if(args[i] == "--seconds") {
                    // args[++i] takes the following argument. If it is missing, the
                    // IndexOutOfRangeException is a SystemException, as are FormatException and
                    // OverflowException from parsing, so each of them ends in the usage message.
                    seconds = Number(args[++i]);
                } else if(args[i] == "--seed") {
                    UnityEngine.Random.InitState(int.Parse(args[++i], CultureInfo.InvariantCulture));
                } else {
                    // The time is the text before the first colon. For "2.5:move:960,540" the
                    // mouse moves to pixel (960, 540) before the first frame whose game time
                    // reaches 2.5 s.
                    input.Add(new KeyValuePair<float, Action>(Number(args[i].Split(':')[0]), Act(args[i])));
                }
            }
        } catch(SystemException) {
            Console.Error.WriteLine(Usage);
            return 2;
        }

        Application.Start(BuildLevel);
        // The mouse starts at the screen centre, which is (960, 540) for 1920 x 1080, counted in
        // pixels from the bottom left.
        Input.mousePosition = new Vector3(Screen.width / 2, Screen.height / 2);

        for(int shown = 0; Time.time < seconds;) {
            // This is the time the coming frame will have, because RunFrame advances Time.time
            // before scripts run. An event is due when its time is at most this value.
            float now = Time.time + Time.deltaTime;
            // Runs each due action once and drops it, keeping later ones. If two moves fall in the
            // same frame, the later-listed one wins. Scroll and click last only that frame,
            // because RunFrame clears them.
            input.RemoveAll(e => {
                if(e.Key > now) {
                    return false;
                }
                e.Value();
                return true;
            });

            Application.RunFrame();

            // shown is the last whole second printed, so a frame that overshoots still gives only
            // one line. Truncating to an int keeps the next print at the following whole second.
            if(Time.time >= shown + 1) {
                shown = (int)Time.time;
                Console.WriteLine(Status());
            }
        }
        return 0;
    }

    private static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

    /// <summary>
    /// Parses the argument at start, so a malformed one stops the run before any frame. Any shape
    /// other than T:move:X,Y, T:scroll:D or T:click falls through to the FormatException.
    /// </summary>
    private static Action Act(string arg) {
        string[] parts = arg.Split(':');
        if(parts.Length == 3 && parts[1] == "move") {
            string[] xy = parts[2].Split(',');
            if(xy.Length == 2) {
                Vector3 pos = new Vector3(Number(xy[0]), Number(xy[1]));
                return () => Input.mousePosition = pos;
            }
        } else if(parts.Length == 3 && parts[1] == "scroll") {
            float delta = Number(parts[2]);
            return () => Input.scrollWheel = delta;
        } else if(parts.Length == 2 && parts[1] == "click") {
            return () => Input.mouseDown = true;
        }
        throw new FormatException(arg);
    }

    private static string Status() {
        // Six characters wide with two decimals, so 3 s prints as "  3.00s". Hidden objects drop
        // out of the line, because GameObject.Find skips inactive ones.
        string line = string.Format(CultureInfo.InvariantCulture, "{0,6:F2}s", Time.time);

        GameObject finder = GameObject.Find("Viewfinder");
        if(finder != null) {
            line += string.Format(CultureInfo.InvariantCulture, " finder {0} x{1:F2}",
                finder.transform.position, finder.transform.localScale.x);
        }
        foreach(string name in ProtagonistNames) {
            GameObject go = GameObject.Find(name);
            if(go != null) {
                line += " " + name + " " + go.transform.position;
            }
        }
        GameObject countdown = GameObject.Find("Countdown");
        Text text = countdown == null ? null : countdown.GetComponent<Text>();
        if(text != null && text.enabled) {
            line += " countdown " + text.text;
        }
        return line;
    }

    /// <summary>
    /// Level 0: the house front, the viewfinder, the protagonists and the game's controllers. The
    /// main camera sees 17.78 x 10 units; each protagonist's sprite is sized so that framing it
    /// whole at zoom 1 (7.68 x 4.32 units) comes near its motive's best heat.
    /// </summary>
    public static void BuildLevel() {
        // At the default orthographic size of 5, this camera sees 10 units high and 10 x 1920 /
        // 1080 ≈ 17.78 units wide; the background and flash sprites match that exactly.
        GameObject mainCamera = new GameObject("Main Camera");
        mainCamera.transform.position = new Vector3(0, 0, -10);
        Camera.main = mainCamera.AddComponent<Camera>();
        Sprite(new GameObject("Background"), 17.78f, 10.0f, new Color(0.4f, 0.6f, 0.8f), 0);

        // The protagonists are made before their controller so that they start before it hides them.
        Transform[] ground = { Point("Ground L", -2.5f, -2.2f), Point("Ground R", 2.0f, -2.2f) };

        PBird bird = Protagonist<PBird>(0.28f, 0.28f);
        bird.SpawnPoints = new[] { Point("Sky L", -5.0f, 3.5f), Point("Sky R", 4.0f, 3.8f) };
        Protagonist<PBurglar>(0.8f, 1.64f).SpawnPoints = ground;
        PCouple couple = Protagonist<PCouple>(0.7f, 1.27f);
        couple.SpawnPoints = ground;
        couple.KissSprite = new Sprite(0.7f, 1.27f);
        PFalling falling = Protagonist<PFalling>(0.9f, 1.48f);
        falling.SpawnPoint = Point("Window", 1.5f, 4.2f);
        falling.Particles = new GameObject("Particles").AddComponent<ParticleSystem>();
        falling.Particles.transform.position = new Vector3(1.5f, -2.5f);
        Protagonist<PMaid>(0.6f, 1.52f).SpawnPoints = ground;
        PPizzaGuy pizzaGuy = Protagonist<PPizzaGuy>(2.0f, 1.5f);
        pizzaGuy.SpawnPoints = new[] { Point("Street", -1.0f, -3.8f) };
        pizzaGuy.LeaveClip = new AudioClip();

        GameObject viewfinder = new GameObject("Viewfinder");
        viewfinder.transform.position = new Vector3(0, 0, -10);
        Camera photoCamera = viewfinder.AddComponent<Camera>();
        viewfinder.AddComponent<Viewfinder>();

        GameObject protagonists = new GameObject("Protagonists");
        ProtagonistController protagonistCtrl = protagonists.AddComponent<ProtagonistController>();
        protagonistCtrl.MaxEvents = 3;
        protagonistCtrl.Protagonists = new GameObject[ProtagonistNames.Length];
        for(int i = 0; i < ProtagonistNames.Length; i++) {
            // Find sees only active objects, so this relies on no protagonist being hidden yet.
            // Reparenting under Protagonists lets SendMessageUpwards from a protagonist reach
            // ProtagonistController.
            protagonistCtrl.Protagonists[i] = GameObject.Find(ProtagonistNames[i]);
            protagonistCtrl.Protagonists[i].transform.parent = protagonists.transform;
        }

        GameObject flash = new GameObject("Flash");
        Sprite(flash, 17.78f, 10.0f, new Color(1, 1, 1, 0), 0);
        flash.AddComponent<AudioSource>();
        FlashController flashCtrl = flash.AddComponent<FlashController>();
        flashCtrl.PictureFrame = new GameObject("PictureFrame");
        // 8 x 4.6 is the 7.68 x 4.32 zoom-1 frame plus a margin of 0.16 units at each side and
        // 0.14 at top and bottom.
        Sprite(flashCtrl.PictureFrame, 8.0f, 4.6f, new Color(0.9f, 0.9f, 0.9f), 0);

        SceneController sceneCtrl = new GameObject("GameController").AddComponent<SceneController>();
        sceneCtrl.PhotoCamera = photoCamera;
        sceneCtrl.ProtagonistCtrl = protagonistCtrl;
        sceneCtrl.FlashCtrl = flashCtrl;
        // << binds tighter than |, so this is 1 | 256 = 257, which means layer 0 plus the
        // characters. The heatmap mask below is 256 alone.
        sceneCtrl.PhotoLayers = 1 | 1 << CharactersLayer;
        sceneCtrl.HeatmapLayers = 1 << CharactersLayer;

        GameObject countdown = new GameObject("Countdown");
        countdown.AddComponent<Text>();
        countdown.AddComponent<AudioSource>();
        CountDown countDown = countdown.AddComponent<CountDown>();
        countDown.TimeOut = 60.0f;
        countDown.ShowTimerBefore = 15.0f;
    }

    // The script comes first: ProtagonistController scores the first behaviour.
    private static T Protagonist<T>(float width, float height) where T : MonoBehaviour, new() {
        GameObject go = new GameObject(typeof(T).Name);
        go.layer = CharactersLayer;
        T script = go.AddComponent<T>();
        Sprite(go, width, height, new Color(1, 0.3f, 0.2f), 10);
        go.AddComponent<AudioSource>();
        return script;
    }

    private static void Sprite(GameObject go, float width, float height, Color color, int order) {
        SpriteRenderer rend = go.AddComponent<SpriteRenderer>();
        rend.sprite = new Sprite(width, height);
        rend.material.color = color;
        rend.sortingOrder = order;
    }

    private static Transform Point(string name, float x, float y) {
        GameObject go = new GameObject(name);
        go.transform.position = new Vector3(x, y);
        return go.transform;
    }
}
