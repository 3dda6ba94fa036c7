// The console start: builds the Menu and Game scenes in code, as Unity's scene files would, and plays
// them frame by frame on the Unity stand-in in stubs/. The text view stands in for Unity's renderer.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using PlayerState;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

/// <summary>
/// Builds both scenes, keeps the scene's buttons and the highlighted one for Tab and Enter, and
/// draws the whole scene as text for the console loop.
/// </summary>
public static class Scenes
{
    // The scene's buttons in order, each with what pointing at it calls (its pointer-enter).
    public static readonly List<(Button button, Action enter)> Buttons = new List<(Button, Action)>();
    /// <summary>
    /// Null until the first Tab; the check in Enter uses Object's bool conversion, so a null or
    /// destroyed button clicks nothing.
    /// </summary>
    public static Button Highlighted;

    /// <summary>
    /// Must run before Engine.LoadScene, which calls the builder stored under the scene's name.
    /// </summary>
    public static void Register()
    {
        Engine.AddScene("Menu", BuildMenu);
        Engine.AddScene("Game", BuildGame);
    }

    // Tab: the highlight moves to the next active button.
    public static void Tab()
    {
        // Only buttons on active objects count, so Close, under the hidden controls panel, is
        // skipped until the panel opens.
        var active = Buttons.Where(b => b.button.gameObject.activeInHierarchy).ToList();
        if (active.Count == 0) return;
        // FindIndex gives -1 when nothing or a hidden button is highlighted, so the highlight
        // starts at the first active button; with Start, Controls, Sound and Quit active and Quit
        // highlighted, (3 + 1) % 4 picks Start.
        var next = active[(active.FindIndex(b => b.button == Highlighted) + 1) % active.Count];
        Highlighted = next.button;
        next.enter?.Invoke();
    }

    // Enter: clicks the highlighted button.
    public static void Enter()
    {
        if (Highlighted && Highlighted.gameObject.activeInHierarchy) Highlighted.onClick.Invoke();
    }

    /// <summary>
    /// The parent is set while the object is still at the origin, then x and y are written as the
    /// local position, so they count from the parent, or from the world origin when there is none.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, float x = 0, float y = 0)
    {
        var o = new GameObject(name);
        o.transform.parent = parent;
        o.transform.localPosition = new Vector3(x, y, 0);
        return o;
    }

    static TextMeshProUGUI Text(string name, Transform parent, string text = "")
    {
        var t = Make(name, parent).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    /// <summary>
    /// A null click adds no listener; every button, clickable or not, joins Buttons so Tab can
    /// reach it.
    /// </summary>
    static Button MakeButton(string name, Transform parent, Action click, Action enter = null)
    {
        var b = Make(name, parent).AddComponent<Button>();
        if (click != null) b.onClick.AddListener(click);
        Buttons.Add((b, enter));
        return b;
    }

    static AudioClip Clip(string name) => new AudioClip { name = name };

    static void BuildMenu()
    {
        // Each build fills Buttons anew, since the last scene's buttons go with its objects.
        Buttons.Clear();
        Make("Main Camera").AddComponent<Camera>();
        Make("Director").AddComponent<PlayableDirector>();
        var loader = Make("Scene Loader");
        // While inactive its SceneLoader neither wakes nor updates; the GameStartClip timeline
        // lists it to be switched on when that one-second timeline ends.
        loader.SetActive(false);
        loader.AddComponent<SceneLoader>().SceneName = "Game";

        var menu = Make("Menu").AddComponent<MainMenu>();
        menu.ButtonHoverSound = Clip("Hover");
        menu.AudioToggleClip = Clip("Toggle");
        menu.GameStartClip = new PlayableAsset { duration = 1, activates = new[] { loader } };
        menu.ControlsPanel = Make("Controls Panel");
        menu.ControlsPanel.SetActive(false);
        Text("Controls", menu.ControlsPanel.transform, "A/D move, W rotate, S soft drop, Space hard drop, C swap; Tab and Enter pick a button");

        MakeButton("Start", null, menu.StartGame, menu.PlayButtonHoverSound);
        MakeButton("Controls", null, menu.OpenControlsPanel, menu.PlayButtonHoverSound);
        // The stored flag is read at click time: unset or 0 passes true and 1 passes false, since
        // PlayerPrefs gives 0 for a missing key.
        MakeButton("Sound", null, () => menu.SetSound(PlayerPrefs.GetInt("AUDIO_ENABLED") == 0), menu.PlayButtonHoverSound);
        MakeButton("Quit", null, menu.QuitGame, menu.PlayButtonHoverSound);
        MakeButton("Close", menu.ControlsPanel.transform, menu.CloseControlsPanel, menu.PlayButtonHoverSound);

        // Each face is a prefab, which the scene never finds or draws; a copy made from one is
        // live, and its text shows in the view's text list under the name Face.
        var face = Make("Face Picker").AddComponent<RandomFace>();
        face.faceSpawnLocation = Make("Face Spawn", face.transform).transform;
        face.faceGameObjects = new[] { "(^_^)", "(o_o)", "(>_<)", "(-_-)" }.Select(f =>
        {
            var prefab = Engine.Prefab("Face");
            prefab.AddComponent<TextMeshProUGUI>().text = f;
            return prefab;
        }).ToArray();
    }

    static void BuildGame()
    {
        Buttons.Clear();
        var camera = Make("Main Camera");
        camera.transform.position = new Vector3(4.5f, 11.5f, -10);
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraShake>();

        var board = Make("Board").AddComponent<Board>();
        board.SizeX = 10;
        board.SizeY = 24;
        board.HeaderSize = 4;
        // A cell or block whose name is one character is drawn as that character.
        board.EmptyCellGameObjects = new[] { Engine.Prefab("."), Engine.Prefab(",") };
        board.ClearRowEffect = Engine.Prefab("Clear Effect");

        var queue = Make("Shape Queue").AddComponent<ShapeQueue>();
        // Each string names the shape and its four blocks: "T -1 0 0 0 1 0 0 1" gives T blocks at
        // (-1,0), (0,0), (1,0) and (0,1) about the pivot.
        queue.Shapes = new[] { "I -1 0 0 0 1 0 2 0", "O 0 0 1 0 0 1 1 1", "T -1 0 0 0 1 0 0 1", "S -1 0 0 0 0 1 1 1",
            "Z -1 1 0 1 0 0 1 0", "J -1 1 -1 0 0 0 1 0", "L -1 0 0 0 1 0 1 1" }.Select(ShapePrefab).ToArray();
        // The queue at x 14 and the hold at x -4 fall inside the view's columns, -6 to 16, so
        // waiting and held shapes are drawn beside the board.
        queue.QueuePositions = new[] { Make("Next 1", null, 14, 20).transform, Make("Next 2", null, 14, 16).transform, Make("Next 3", null, 14, 12).transform };
        queue.SpawnPoint = Make("Spawn Point", null, 4, 21).transform;
        queue.HoldPosition = Make("Hold", null, -4, 20).transform;

        Make("Ghost Shape").AddComponent<GhostShape>();
        Make("Player State").AddComponent<PlayerStateManager>();
        var stats = Make("Stats").AddComponent<PlayerStatsUI>();
        stats.TimeText = Text("Time", stats.transform);
        stats.ScoreText = Text("Score", stats.transform);
        stats.LinesText = Text("Lines", stats.transform);
        stats.LevelText = Text("Level", stats.transform);
        var gameOverPanel = Make("Game Over Panel");
        gameOverPanel.SetActive(false);
        stats.GameOverScoreText = Text("Final Score", gameOverPanel.transform);

        var music = Make("Music");
        var audio = music.AddComponent<AudioManager>();
        audio.InitialAudioClip = Clip("Music");
        // Gives each public AudioClip[] field of AudioManager a one-clip array named after the
        // field, so no list is empty and none has to be named here.
        foreach (var list in typeof(AudioManager).GetFields().Where(f => f.FieldType == typeof(AudioClip[])))
        {
            list.SetValue(audio, new[] { Clip(list.Name) });
        }

        Make("Director").AddComponent<PlayableDirector>();
        var game = Make("Game Controller").AddComponent<GameController>();
        game.GameState = new GameState();
        game.KeyBindings = new PlayerKeyBindings { Left = KeyCode.A, Right = KeyCode.D, Rotate = KeyCode.W, SoftDrop = KeyCode.S, HardDrop = KeyCode.Space, SwapShape = KeyCode.C };
        game.CloudEffect = Engine.Prefab("Cloud Effect");
        game.StarsEffect = Engine.Prefab("Stars Effect");
        game.StarsEffect2 = Engine.Prefab("Stars Effect 2");
        // After half a second the timeline switches on the game over panel, and with it the final
        // score text and Restart.
        game.GameOverAnimationPlayable = new PlayableAsset { duration = 0.5f, activates = new[] { gameOverPanel } };
        game.BackgroundMusicObject = music;
        // GameController wires the click itself.
        game.RestartButton = MakeButton("Restart", gameOverPanel.transform, null);
    }

    // "I -1 0 0 0 ...": the shape's letter, then each block's place about the pivot.
    static Shape ShapePrefab(string blocks)
    {
        // Expects the letter, then x y pairs; i steps by two, so a string with nine parts yields
        // four blocks.
        string[] parts = blocks.Split(' ');
        var prefab = Engine.Prefab(parts[0]);
        for (int i = 1; i < parts.Length; i += 2)
        {
            // Each block is named with the shape's one letter, which View draws as that letter.
            Make(parts[0], prefab.transform, int.Parse(parts[i]), int.Parse(parts[i + 1]));
        }
        return prefab.AddComponent<Shape>();
    }

    public static string View()
    {
        var view = new StringBuilder();
        var cells = new Dictionary<(int, int), char>();
        // Cells first, then the ghost, then blocks, each drawn over the last.
        foreach (Transform t in Engine.Find<Transform>().Where(t => Name(t).Length == 1).OrderBy(t => ".,".Contains(Name(t)) ? 0 : IsGhost(t) ? 1 : 2))
        {
            Vector3 p = Vectorf.Round(t.position);
            // Ghost blocks keep their shape's letter as name, so they are told apart by their
            // parent and drawn as '+'.
            cells[((int)p.x, (int)p.y)] = IsGhost(t) ? '+' : Name(t)[0];
        }
        // Rows 23 down to 0, the board's 24 rows top first, across columns -6 to 16; with no
        // cells, as in the menu, the grid is skipped.
        for (int y = 23; cells.Count > 0 && y >= 0; y--)
        {
            for (int x = -6; x <= 16; x++) view.Append(cells.TryGetValue((x, y), out char c) ? c : ' ');
            view.AppendLine();
        }
        // Only texts on active objects are listed, so a panel's text appears once its panel is
        // switched on.
        foreach (TextMeshProUGUI t in Engine.Find<TextMeshProUGUI>())
        {
            view.AppendLine($"{Name(t)}: {t.text}");
        }
        foreach (var (button, _) in Buttons.Where(b => b.button.gameObject.activeInHierarchy))
        {
            // Both forms add three characters to the name, so moving the highlight does not shift
            // the row.
            view.Append(button == Highlighted ? $"[{button.gameObject.name}] " : $" {button.gameObject.name}  ");
        }
        return view.ToString();
    }

    /// <summary>
    /// Copies carry "(Clone)" after the original's name; stripping it lets copied cells and faces
    /// keep their names in the view.
    /// </summary>
    static string Name(Component c) => c.gameObject.name.Replace("(Clone)", "");

    static bool IsGhost(Transform t) => t.parent && t.parent.gameObject.name == "Ghost";
}

public static class Program
{
    public static void Main()
    {
        Scenes.Register();
        Engine.LoadScene("Menu");
        // Filled by the reader thread and drained one key per frame by the loop.
        var typed = new ConcurrentQueue<char>();
        bool inputEnded = false;
        // In a terminal keys come one at a time, unechoed; piped input is read as keys too.
        new Thread(() =>
        {
            // Piped input ends at end of stream (-1) and sets inputEnded; the terminal reader
            // never ends, so there only Quit stops the loop.
            if (Console.IsInputRedirected)
            {
                int c;
                while ((c = Console.In.Read()) >= 0) typed.Enqueue((char)c);
            }
            else
            {
                while (true) typed.Enqueue(Console.ReadKey(true).KeyChar);
            }
            inputEnded = true;
        }) { IsBackground = true }.Start();

        var keys = new[] { KeyCode.A, KeyCode.D, KeyCode.W, KeyCode.S, KeyCode.C, KeyCode.Space };
        KeyCode pressed = KeyCode.None;
        string shown = null;
        // With piped input the run stops once every key has been read and used.
        while (!Engine.QuitRequested && !(inputEnded && typed.IsEmpty))
        {
            // A terminal tells no key's release, so each key is held for one frame and let go the next.
            if (pressed != KeyCode.None)
            {
                Engine.Release(pressed);
                pressed = KeyCode.None;
            }
            else if (typed.TryDequeue(out char key))
            {
                // The index picks from keys in the same order: 'a' A, 'd' D, 'w' W, 's' S, 'c' C,
                // ' ' Space; ToLower lets capitals map too, and other characters give -1 and are
                // ignored.
                int k = "adwsc ".IndexOf(char.ToLower(key));
                if (key == '\t') Scenes.Tab();
                else if (key == '\r' || key == '\n') Scenes.Enter();
                else if (k >= 0) Engine.Press(pressed = keys[k]);
            }
            Engine.Frame();
            string view = Scenes.View();
            // Printed only when the text changes; clearing is left out when output is redirected,
            // so a log gets each distinct view in turn.
            if (view != shown)
            {
                if (!Console.IsOutputRedirected) Console.Clear();
                Console.WriteLine(view);
                shown = view;
            }
            // About one 1/60 s frame of wall time; engine time advances by its fixed step per
            // Frame whatever the sleep.
            Thread.Sleep(16);
        }
    }
}
