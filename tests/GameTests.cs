/*
 * Drives the game through a static engine: scenes are loaded by name, keys are pressed and
 * released, and time passes only when Engine.Frame is called. Helpers read private fields by
 * reflection and capture audio cues from Console.Error, so tests can check hidden state and
 * sounds. Each test runs on its own: the constructor registers the scenes first, and most game
 * tests then call Game to get past the start delay. Helpers such as ShapeAt and Lock place blocks
 * directly on the board to build walls, floors and full rows.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using PlayerState;
using TMPro;
using UnityEngine;
using Xunit;

// The stand-in's engine state is static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The jobs of shared/JOBS.md, run through the scenes that the console start builds, then the rules they
// rest on.
public class GameTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the scenes are registered before every test.
    /// </summary>
    public GameTests() => Scenes.Register();

    /// <summary>
    /// Zero or a negative count advances nothing.
    /// </summary>
    static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Engine.Frame();
    }

    /// <summary>
    /// The key is down for one frame and up for the next, so a tap counts as one press rather than
    /// a held key.
    /// </summary>
    static void Tap(KeyCode key)
    {
        Engine.Press(key);
        Engine.Frame();
        Engine.Release(key);
        Engine.Frame();
    }

    static void Click(string button)
    {
        // Tab runs before the first check, so a button that is already highlighted is reached only
        // after the focus cycles back to it. If no object with that name is ever highlighted, the
        // loop doesn't end. No frame passes here.
        do Scenes.Tab(); while (Scenes.Highlighted.gameObject.name != button);
        Scenes.Enter();
    }

    /// <summary>
    /// First throws if no object of the type exists.
    /// </summary>
    static T One<T>() => Engine.Find<T>().First();

    /// <summary>
    /// Reads a private instance field declared on the owner's own type. If no such field exists,
    /// GetField yields null and GetValue throws.
    /// </summary>
    static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

    /// <summary>
    /// Gives null when no text object has that name; tests use this to check that a panel is
    /// closed.
    /// </summary>
    static string Text(string name) => Engine.Find<TextMeshProUGUI>().FirstOrDefault(t => t.gameObject.name == name)?.text;

    /// <summary>
    /// Audio cues are written to Console.Error. Each call swaps in a new writer, so only sounds
    /// made after the call are seen.
    /// </summary>
    static StringWriter Sounds()
    {
        var sounds = new StringWriter();
        Console.SetError(sounds);
        return sounds;
    }

    static GameController Game()
    {
        Engine.LoadScene("Game");
        // Past the start delay: the first shape is out and has taken its first step.
        Frames(62);
        // The same controller is later checked for destruction after a restart.
        return One<GameController>();
    }

    /// <summary>
    /// This is null before the first shape leaves the queue.
    /// </summary>
    static Shape Active => Field<Shape>(One<GameController>(), "_activeShape");

    /// <summary>
    /// Single throws unless exactly one shape is named Ghost.
    /// </summary>
    static Shape Ghost => Engine.Find<Shape>().Single(s => s.gameObject.name == "Ghost");

    /// <summary>
    /// This is the stored score, which can differ from the Score text while the display is still
    /// counting up.
    /// </summary>
    static int Score() => Field<PlayerStats>(One<PlayerStateManager>(), "_playerStats").Score;

    /// <summary>
    /// World positions are rounded and sorted by x and then y, so two shapes compare cell by cell
    /// whatever the order of their children.
    /// </summary>
    static (float x, float y)[] Blocks(Shape shape) =>
        shape.transform.Cast<Transform>().Select(t => Vectorf.Round(t.position)).Select(p => (p.x, p.y)).OrderBy(p => p).ToArray();

    /// <summary>
    /// Cells are measured from the pivot: a block at (5, 19) on a shape at (4, 19) gives (1, 0).
    /// </summary>
    static (float x, float y)[] Offsets(Shape shape) =>
        Blocks(shape).Select(b => (b.x - shape.transform.position.x, b.y - shape.transform.position.y)).OrderBy(p => p).ToArray();

    /// <summary>
    /// Each new child is added last under the shape, so Last is the child just created. The shape
    /// is not put on the board.
    /// </summary>
    static Shape ShapeAt(params (float x, float y)[] cells)
    {
        var shape = new GameObject("Test Shape").AddComponent<Shape>();
        foreach (var (x, y) in cells)
        {
            new GameObject("#").transform.parent = shape.transform;
            shape.transform.Cast<Transform>().Last().position = new Vector3(x, y, 0);
        }
        return shape;
    }

    /// <summary>
    /// The cells become occupied on the board, which is how tests build walls, floors and full
    /// rows.
    /// </summary>
    static Shape Lock(params (float x, float y)[] cells)
    {
        Shape shape = ShapeAt(cells);
        One<Board>().LockShapeToGrid(shape);
        return shape;
    }

    [Fact]
    public void MenuShowsARandomFaceAndStartLoadsTheGame()
    {
        // Each load checks every spawned face against the prefab texts and keeps the first face's
        // text.
        var faces = Enumerable.Range(0, 20).Select(_ =>
        {
            Engine.LoadScene("Menu");
            Engine.Frame();
            var picker = One<RandomFace>();
            Assert.All(picker.faceSpawnLocation.Cast<Transform>(), face => Assert.Contains(face.gameObject.GetComponent<TextMeshProUGUI>().text,
                picker.faceGameObjects.Select(f => f.GetComponent<TextMeshProUGUI>().text)));
            return Text("Face(Clone)");
        }).ToList();
        Assert.True(faces.Distinct().Count() > 1);

        // The scene change waits: the menu is still loaded after 30 frames and the game is loaded
        // by frame 65.
        Click("Start");
        Frames(30);
        Assert.Equal("Menu", Engine.Scene);
        Frames(35);
        Assert.Equal("Game", Engine.Scene);
    }

    [Fact]
    public void MenuControlsSoundSettingAndQuit()
    {
        Engine.LoadScene("Menu");
        // Audio starts off, so opening and closing Controls makes no sound.
        PlayerPrefs.SetInt("AUDIO_ENABLED", 0);
        var sounds = Sounds();
        Click("Controls");
        Assert.Contains("Space hard drop", Text("Controls"));
        Click("Close");
        Assert.Null(Text("Controls"));
        Assert.Equal("", sounds.ToString());

        // Turning sound on plays Toggle, and moving the focus plays Hover. Once sound is off
        // again, another click adds nothing to the output.
        Click("Sound");
        Assert.Equal(1, PlayerPrefs.GetInt("AUDIO_ENABLED"));
        Assert.Contains("Toggle", sounds.ToString());
        Scenes.Tab();
        Assert.Contains("Hover", sounds.ToString());
        Click("Sound");
        Assert.Equal(0, PlayerPrefs.GetInt("AUDIO_ENABLED"));
        int heard = sounds.ToString().Length;
        Click("Controls");
        Assert.Equal(heard, sounds.ToString().Length);

        Assert.False(Engine.QuitRequested);
        Click("Quit");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void ShapesComeFromTheQueueAndFallARowAStep()
    {
        Engine.LoadScene("Game");
        var queue = One<ShapeQueue>();
        // After 6 frames the first shape waits in the front queue slot. By frame 16 it is at the
        // spawn point, and three shapes fill the queue.
        Frames(6);
        Assert.Null(Active);
        Shape first = Engine.Find<Shape>().Single(s => s.transform.position.Equals(queue.QueuePositions[0].position));
        Frames(10);
        Assert.Same(first, Active);
        Assert.Equal(queue.SpawnPoint.position, first.transform.position);
        Assert.Equal(3, Engine.Find<Shape>().Count(s => queue.QueuePositions.Any(p => p.position.Equals(s.transform.position))));

        // At frame 62 the shape is at row 20, and one step later, 32 frames on, it is at row 19.
        Frames(46);
        Assert.Equal(20, first.transform.position.y);
        Frames(32);
        Assert.Equal(19, first.transform.position.y);

        Shape next = Engine.Find<Shape>().Single(s => s.transform.position.Equals(queue.QueuePositions[0].position));
        // After a hard drop the shape stays active for at least 30 frames before it locks and the
        // next one comes in.
        Tap(KeyCode.Space);
        Frames(30);
        Assert.Same(first, Active);
        Frames(14);
        Assert.Same(next, Active);
    }

    [Fact]
    public void MovesOneColumnAPressAndRotatesRightUnlessBlocked()
    {
        Game();
        Shape shape = Active;
        float x = shape.transform.position.x;
        // Each tap moves the shape one column.
        Tap(KeyCode.D);
        Assert.Equal(x + 1, shape.transform.position.x);
        Tap(KeyCode.A);
        Assert.Equal(x, shape.transform.position.x);
        // Held down, it repeats at KeyRepeatRateInterval rather than every frame.
        Engine.Press(KeyCode.D);
        Frames(10);
        Engine.Release(KeyCode.D);
        Engine.Frame();
        Assert.InRange(shape.transform.position.x, x + 2, x + 4);

        var offsets = Offsets(shape);
        Tap(KeyCode.W);
        // A right turn maps each offset (x, y) to (y, -x); for example (1, 0) becomes (0, -1).
        Assert.Equal(offsets.Select(o => (o.y, -o.x)).OrderBy(o => o), Offsets(shape));

        // Ten taps to the left stop at the wall, so the lowest column is 0.
        for (int i = 0; i < 10; i++) Tap(KeyCode.A);
        Assert.Equal(0, Blocks(shape).Min(b => b.x));

        // Every cell around it filled: the turn is undone.
        var blocks = Blocks(shape);
        // Columns 0 to 4 and the five rows around the pivot are filled, leaving out the shape's
        // own cells.
        Lock(Enumerable.Range(0, 5).SelectMany(dx => Enumerable.Range(-2, 5).Select(dy => ((float)dx, shape.transform.position.y + dy)))
            .Where(c => !blocks.Contains(c)).ToArray());
        Tap(KeyCode.W);
        Assert.Equal(blocks, Blocks(shape));
    }

    [Fact]
    public void DropsScoreAndLandWhereTheGhostShowed()
    {
        Game();
        Shape shape = Active;
        Lock((4, 5));
        float y = shape.transform.position.y;
        int score = Score();
        Engine.Press(KeyCode.S);
        Frames(12);
        Engine.Release(KeyCode.S);
        Engine.Frame();
        int fallen = (int)(y - shape.transform.position.y);
        // Holding S for 12 frames drops the shape 3 to 5 rows, scoring one point for each row.
        Assert.InRange(fallen, 3, 5);
        Assert.Equal(score + fallen, Score());
        // The step already due after the release.
        Frames(4);

        var ghost = Blocks(Ghost);
        y = shape.transform.position.y;
        score = Score();
        var sounds = Sounds();
        Tap(KeyCode.Space);
        Assert.Equal(ghost, Blocks(shape));
        // The count includes the failed step below the resting place.
        Assert.Equal(score + 2 * ((int)(y - shape.transform.position.y) + 1), Score());
        Assert.Contains("HardDrop", sounds.ToString());
        // The hard drop shakes the camera away from its resting x of 4.5.
        Assert.NotEqual(4.5f, Camera.main.transform.position.x);
        Assert.Contains(Engine.Find<Transform>(), t => t.gameObject.name == "Stars Effect(Clone)");

        Frames(31);
        // The ghost's cells are occupied once the shape locks.
        Assert.False(One<Board>().IsValidPosition(ShapeAt(ghost)));
    }

    [Fact]
    public void SwapHoldsTheShapeOncePerLanding()
    {
        Game();
        var queue = One<ShapeQueue>();
        Shape first = Active;
        Vector3 at = first.transform.position;
        Shape next = Engine.Find<Shape>().Single(s => s.transform.position.Equals(queue.QueuePositions[0].position));
        // The next shape takes over the first one's spawn position, the first goes to hold, and
        // the ghost takes the new shape's form.
        Tap(KeyCode.C);
        Assert.Same(next, Active);
        Assert.Equal(at, next.transform.position);
        Assert.Equal(queue.HoldPosition.position, first.transform.position);
        Assert.Equal(Offsets(next), Offsets(Ghost));

        // A second swap before landing is ignored.
        Tap(KeyCode.C);
        Assert.Same(next, Active);

        Tap(KeyCode.Space);
        Frames(50);
        Assert.NotSame(next, Active);
        // After a landing, swapping again brings the held shape back.
        Tap(KeyCode.C);
        Assert.Same(first, Active);

        // A turned shape walled in by blocks: the held one can't take its place, so the swap is undone.
        Tap(KeyCode.Space);
        Frames(50);
        Shape walled = Active;
        Tap(KeyCode.W);
        var blocks = Blocks(walled);
        Vector3 pivot = walled.transform.position;
        Lock(Enumerable.Range(-2, 5).SelectMany(dx => Enumerable.Range(-2, 5).Select(dy => (pivot.x + dx, pivot.y + dy)))
            .Where(c => !blocks.Contains(c)).ToArray());
        Shape held = Engine.Find<Shape>().Single(s => s.transform.position.Equals(queue.HoldPosition.position));
        Tap(KeyCode.C);
        Assert.Same(walled, Active);
        Assert.Equal(blocks, Blocks(walled));
        Assert.Equal(queue.HoldPosition.position, held.transform.position);
    }

    [Fact]
    public void AFullRowClearsAndScoresAtTheLevel()
    {
        Game();
        var state = One<PlayerStateManager>();
        // Thirty lines puts the player at level 3, so one row scores FromRows(1, 3), which is 40 *
        // 3 = 120.
        for (int i = 0; i < 3; i++) state.UpdateLinesCleared(10);
        Shape shape = Active;
        Tap(KeyCode.Space);
        var blocks = Blocks(shape);
        // Row 0 is filled everywhere except the cells of the dropped shape, so the row becomes
        // complete when the shape locks.
        Lock(Enumerable.Range(0, 10).Select(x => ((float)x, 0f)).Where(c => !blocks.Contains(c)).ToArray());
        int score = Score();
        var sounds = Sounds();

        Frames(31);
        Assert.Equal(score + PlayerScore.FromRows(1, 3), Score());
        Assert.Equal("31", Text("Lines"));
        // The shape's cells in row 0 are cleared, and its cells above move down one row.
        Assert.Equal(blocks.Where(b => b.y > 0).Select(b => (b.x, b.y - 1)), Blocks(shape));
        Assert.Contains("Row1", sounds.ToString());
        Assert.Contains(Engine.Find<Transform>(), t => t.gameObject.name == "Clear Effect(Clone)");
    }

    [Fact]
    public void StatsShowLinesLevelTimeAndACountedScore()
    {
        var game = Game();
        var state = One<PlayerStateManager>();
        string time = Text("Time");
        // Nine lines stay at level 0, and the tenth gives level 1.
        state.UpdateLinesCleared(9);
        Assert.Equal("0", Text("Level"));
        state.UpdateLinesCleared(1);
        Assert.Equal(("10", "1"), (Text("Lines"), Text("Level")));
        // Fifty lines gives level 5.
        for (int i = 0; i < 4; i++) state.UpdateLinesCleared(10);
        Assert.Equal(0.45f, game.GameState.ShapeDefaultDropInterval, 3);

        state.UpdateScore(100);
        // The displayed score counts up toward the stored one: it is between 1 and 99 after 10
        // frames and complete within 110.
        Frames(10);
        Assert.InRange(int.Parse(Text("Score")), 1, 99);
        Frames(100);
        Assert.Equal("100", Text("Score"));
        Assert.NotEqual(time, Text("Time"));
    }

    [Fact]
    public void GameOverShowsTheFinalScoreAndRestartStartsAfresh()
    {
        var game = Game();
        // Hard drop is pressed on every frame, the one that ends the game too.
        for (int i = 0; i < 2000 && Text("Final Score") == null; i++)
        {
            Engine.Press(KeyCode.Space);
            Engine.Frame();
        }
        Engine.Release(KeyCode.Space);
        // The final score text may have thousands separators.
        Assert.Equal(Score(), int.Parse(Text("Final Score"), NumberStyles.AllowThousands));
        Assert.False(game.BackgroundMusicObject.activeInHierarchy);
        Vector3 at = Active.transform.position;
        // After game over the active shape no longer falls.
        Frames(60);
        Assert.Equal(at, Active.transform.position);

        Click("Restart");
        Engine.Frame();
        // Unity's bool conversion is false for a destroyed object, so this checks that restart
        // removed the old controller.
        Assert.False(game);
        Assert.Equal(0, Score());
        Assert.Null(Text("Final Score"));
        Frames(62);
        // The five shapes are the active one, its ghost and the three queued shapes.
        Assert.Equal(5, Engine.Find<Shape>().Count);
    }

    [Fact]
    public void MusicCrossfadesAndEffectsPlayFromTheirLists()
    {
        Game();
        AudioManager audio = AudioManager.Instance;
        var sources = audio.transform.Cast<Transform>().Select(t => t.gameObject.GetComponent<AudioSource>()).ToArray();
        Assert.Equal("Music", audio.CurrentlyPlayingBgmAudioClip.name);
        Frames(70);
        // The two sources alternate: music fades in on one while the other is silent.
        Assert.Equal((1f, 0f), (sources[1].volume, sources[0].volume));

        var other = new AudioClip { name = "Other" };
        audio.PlayMusic(other, 1);
        Frames(30);
        // A fade given as 1 takes about 60 frames, so both volumes are near half after 30 frames.
        Assert.InRange(sources[0].volume, 0.4f, 0.6f);
        Assert.InRange(sources[1].volume, 0.4f, 0.6f);
        Frames(32);
        Assert.Equal((1f, 0f), (sources[0].volume, sources[1].volume));
        Assert.Same(other, audio.CurrentlyPlayingBgmAudioClip);

        // Stopping fades the music out and clears the current clip.
        audio.StopMusic(1);
        Frames(62);
        Assert.Equal(0, sources[0].volume);
        Assert.Null(audio.CurrentlyPlayingBgmAudioClip);

        var sounds = Sounds();
        audio.PlayMoveAudio();
        audio.PlayRowCompleteAudio(4);
        audio.PlayScoreTickAudio();
        // The second word of each line names the cue, and four rows give Row4.
        Assert.Equal(new[] { "Move", "Row4", "ScoreTick" }, sounds.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Split(' ')[1]));
    }

    [Fact]
    public void CameraShakesAboutItsRestAndReturns()
    {
        Game();
        Transform camera = Camera.main.transform;
        Vector3 rest = camera.position;
        // A shake of size 1 for 0.5 stays within one unit of rest and leaves z alone; by frame 32
        // the camera is back at rest.
        CameraShake.Instance.StartShake(1, 0.5f);
        Engine.Frame();
        Assert.NotEqual(rest, camera.position);
        Assert.InRange(camera.position.x, rest.x - 1, rest.x + 1);
        Assert.Equal(rest.z, camera.position.z);
        Frames(31);
        Assert.Equal(rest, camera.position);
    }

    [Fact]
    public void BoardFillsItsRowsBelowTheHeaderWithCellVariants()
    {
        Game();
        var cells = One<Board>().transform.Cast<Transform>().ToList();
        // The board has ten columns and rows 0 to 19. The ordinal sort puts ',' before '.'.
        Assert.Equal(10 * 20, cells.Count);
        Assert.Equal(new[] { ",(Clone)", ".(Clone)" }, cells.Select(c => c.gameObject.name).Distinct().OrderBy(n => n, StringComparer.Ordinal));
        Assert.All(cells, c => Assert.InRange(c.position.y, 0, 19));
    }

    [Fact]
    public void RowScoresGrowWithTheLevel()
    {
        // Five rows score nothing. At 4 rows, levels 0 and 1 both give 1200 and level 3 gives
        // 3600.
        Assert.Equal(new[] { 40, 100, 300, 1200, 0 }, new[] { 1, 2, 3, 4, 5 }.Select(rows => PlayerScore.FromRows(rows, 1)));
        Assert.Equal(1200, PlayerScore.FromRows(4, 0));
        Assert.Equal(3600, PlayerScore.FromRows(4, 3));
    }

    [Fact]
    public void BoardRefusesWallsFloorAndBlocksAndClearsRowsTogether()
    {
        Engine.LoadScene("Game");
        var board = One<Board>();
        Lock((0, 0));
        // Cells above the board, such as y = 23, are valid. Occupied cells and cells past either
        // wall or below the floor are not.
        Assert.True(board.IsValidPosition(ShapeAt((1, 0), (9, 23))));
        Assert.All(new[] { ShapeAt((0, 0)), ShapeAt((-1, 3)), ShapeAt((10, 3)), ShapeAt((3, -1)) }, s => Assert.False(board.IsValidPosition(s)));
        // A cell is over the limit from row 20 upward.
        Assert.False(board.IsOverLimit(ShapeAt((3, 19))));
        Assert.True(board.IsOverLimit(ShapeAt((3, 20))));

        // Together with the block at (0, 0), this fills rows 0 and 1.
        Lock(Enumerable.Range(1, 9).Select(x => ((float)x, 0f)).Concat(Enumerable.Range(0, 10).Select(x => ((float)x, 1f))).ToArray());
        Shape above = Lock((2, 2), (5, 4));
        // Both rows clear at once, and the cells above drop two rows: (2, 2) to (2, 0) and (5, 4)
        // to (5, 2).
        Assert.Equal(2, board.ClearCompletedRows());
        Assert.Equal(new[] { (2f, 0f), (5f, 2f) }, Blocks(above));
        Assert.False(board.IsValidPosition(ShapeAt((2, 0))));
        // The cells left by the moved blocks and the cleared rows are free again.
        Assert.True(board.IsValidPosition(ShapeAt((2, 2), (5, 4), (0, 0), (1, 1))));
    }
}
