/*
 * Drives the game through the Unity API and xUnit: each test builds level 0, runs frames, sets
 * mouse and scroll input and then checks the scene or the outcome files written under
 * Application.dataPath. Play starts a level with an optional scene edit before the first frame,
 * and Only cuts the controller's list down to one protagonist. RunUntil advances frames until a
 * condition holds or the given game time passes. Track and IsActive follow one protagonist from
 * when it appears until it leaves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds level 0 with the start's own builder, runs frames and reads what the scripts did.
/// </summary>
public class GameTests : IDisposable {

    /// <summary>
    /// Keyed by protagonist object name; the value is the first outcome line expected when that
    /// protagonist is photographed.
    /// </summary>
    private static readonly Dictionary<string, string> Headlines = new Dictionary<string, string> {
        { "PBird", "Extinct bird species spotted!" },
        { "PBurglar", "Burglar spotted at Celebrities house!" },
        { "PCouple", "Will this be the next high-society divorce?" },
        { "PFalling", "Murder in cold blood?" },
        { "PMaid", "Illegal immigrants for housecleaning!" },
        { "PPizzaGuy", "Mr. and Mrs. Celebrity are stopping their diets!" },
    };

    /// <summary>
    /// Each test instance gets its own temporary directory, so outcome files from one test cannot
    /// satisfy another test's checks.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;

    public GameTests() {
        // Outcome files are written under dataPath, so this points them into the test's directory;
        // the fixed seed keeps event order the same across runs.
        Application.dataPath = _dir;
        UnityEngine.Random.InitState(7);
        Input.mousePosition = new Vector3(960, 540);
    }

    public void Dispose() {
        Directory.Delete(_dir, true);
    }

    private string Outcome {
        get { return Path.Combine(_dir, "PhotoGameOutcome.txt"); }
    }

    private static ProtagonistController Controller {
        get { return GameObject.Find("Protagonists").GetComponent<ProtagonistController>(); }
    }

    /// <summary>
    /// Starts level 0 and runs its first frame; change, if given, runs right after the builder.
    /// </summary>
    private static ProtagonistController Play(Action change = null) {
        // The change runs inside the start callback after BuildLevel, so its edits are in place
        // before the first frame runs any script.
        Application.Start(() => {
            Program.BuildLevel();
            change?.Invoke();
        });
        Application.RunFrame();
        return Controller;
    }

    /// <summary>
    /// Leaves one protagonist to the controller and takes the others out of the scene.
    /// </summary>
    private static void Only(string name) {
        // The others are deactivated while they are still listed, because once the array is
        // replaced they can no longer be reached through the controller.
        foreach(GameObject go in Controller.Protagonists) {
            go.SetActive(go.name == name);
        }
        Controller.Protagonists = new[] { GameObject.Find(name) };
    }

    private static bool RunUntil(Func<bool> done, float seconds) {
        // The condition is checked before each frame, and once more after the deadline, so a
        // condition that becomes true on the last frame still counts.
        for(float end = Time.time + seconds; Time.time < end; Application.RunFrame()) {
            if(done()) {
                return true;
            }
        }
        return done();
    }

    private static void Click() {
        Input.mouseDown = true;
        Application.RunFrame();
    }

    private static bool IsActive(GameObject go) {
        // GameObject.Find returns only active objects, so a match by name means this exact object
        // is currently active.
        return GameObject.Find(go.name) == go;
    }

    /// <summary>
    /// Waits for the protagonist to play, then records its position each frame until it is done,
    /// the frame that ends it included.
    /// </summary>
    private static List<Vector3> Track(GameObject go, Action each = null) {
        // Fails the test if the protagonist does not appear within 5 seconds; after that,
        // recording stops once it is inactive or after 12 seconds.
        Assert.True(RunUntil(() => IsActive(go), 5));
        List<Vector3> path = new List<Vector3>();
        RunUntil(() => {
            path.Add(go.transform.position);
            each?.Invoke();
            return !IsActive(go);
        }, 12);
        return path;
    }

    private static float EdgeOf(GameObject go) {
        // The x just past the right screen edge for this sprite: the screen half-width of 5 times
        // width over height, plus the sprite's half-width. A 16:9 screen gives 8.889 plus the
        // extent.
        return 5.0f * Screen.width / Screen.height
            + go.GetComponent<SpriteRenderer>().sprite.bounds.extents.x;
    }

    [Fact]
    public void ClickFramingTheActiveProtagonistWritesItsHeadline() {
        ProtagonistController ctrl = Play();
        GameObject subject = null;
        // Waits up to 20 seconds for an active protagonist whose centre is within 7.5 units of the
        // middle, so a click on it lands on screen.
        RunUntil(() => (subject = ctrl.Protagonists.FirstOrDefault(IsActive)) != null
            && Math.Abs(subject.transform.position.x) < 7.5f, 20);

        Vector3 p = subject.transform.position;
        // Converts the subject's world position to mouse pixels around the centre (960, 540), at
        // 108 pixels per world unit.
        Input.mousePosition = new Vector3(960 + 108 * p.x, 540 + 108 * p.y);
        Click();

        byte[] png = File.ReadAllBytes(Path.Combine(_dir, "PhotoGameOutcome.png"));
        // Checks only the first four bytes of the saved image.
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4));
        string[] outcome = File.ReadAllLines(Outcome);
        Assert.Equal(Headlines[subject.name], outcome[0]);
        Assert.Matches(@"(incident\.|happened\.|quality\.|on this one!)$", outcome[1]);
    }

    [Fact]
    public void ClickBeforeAnyEventIsFiredAndOnlyTheFirstSnapCounts() {
        Play();
        // The click comes right after the first frame, while no event is active, so the outcome is
        // the fired message.
        Click();
        Assert.StartsWith("Photograph fired from local news agency!", File.ReadAllText(Outcome));

        File.Delete(Outcome);
        // The photo is already taken, so neither a direct SnapPhoto call nor another click writes
        // a new outcome.
        SceneController.main.SnapPhoto();
        Click();
        Assert.False(File.Exists(Outcome));
    }

    private class HeatProbe : SceneController {
        public float Quality(double heat, Motive motive) {
            return HeatQuality(heat, motive);
        }
    }

    [Theory]
    [InlineData(SceneController.Motive.BIRD, 0.00235)]
    [InlineData(SceneController.Motive.BURGLAR, 0.0394)]
    [InlineData(SceneController.Motive.PIZZAGUY, 0.0900)]
    [InlineData(SceneController.Motive.FALLING, 0.0400)]
    [InlineData(SceneController.Motive.MAID, 0.0274)]
    [InlineData(SceneController.Motive.COUPLE, 0.0268)]
    public void HeatQualityScoresAgainstTheMotivesBestHeat(SceneController.Motive motive, double best) {
        HeatProbe probe = new HeatProbe();
        // Quality is capped at 1 at or above the best heat and scales with the ratio below it: for
        // BIRD, 0.001175 gives 0.5. NONE scores 0 at any heat.
        Assert.Equal(1.0f, probe.Quality(best, motive));
        Assert.Equal(1.0f, probe.Quality(best * 2, motive));
        Assert.Equal(0.5f, probe.Quality(best / 2, motive), 4);
        Assert.Equal(0.0f, probe.Quality(best, SceneController.Motive.NONE));
    }

    [Fact]
    public void CountdownShowsItsLastSecondsThenTakesThePhoto() {
        Play();
        GameObject countdown = GameObject.Find("Countdown");
        Text text = countdown.GetComponent<Text>();

        // The countdown text must still be hidden at 44.5 seconds and shown one second later, with
        // its sound playing and 14 seconds shown.
        RunUntil(() => text.enabled, 44.5f);
        Assert.False(text.enabled);
        RunUntil(() => false, 1);
        Assert.True(text.enabled);
        Assert.True(countdown.GetComponent<AudioSource>().isPlaying);
        Assert.Matches(@"^14:\d\d$", text.text);

        // The photo is then taken on its own, without a click, within 15 seconds.
        Assert.True(RunUntil(() => File.Exists(Outcome), 15));
    }

    [Fact]
    public void EventsPlayOneAtATimeAndOnlyTheActiveOneCanBeCaught() {
        ProtagonistController ctrl = Play();
        List<string> played = new List<string>();
        float quality;

        RunUntil(() => {
            GameObject[] active = ctrl.Protagonists.Where(IsActive).ToArray();
            // At most one protagonist may be active in any frame. When none is active, the
            // controller must report NONE; otherwise it reports what the active one reports.
            Assert.True(active.Length <= 1);

            SceneController.Motive caught = ctrl.GetCaptureQuality(Vector3.zero, 1, out quality);
            SceneController.Motive expected = SceneController.Motive.NONE;
            if(active.Length == 1) {
                // A name is added only when it differs from the last one, so one appearance that
                // lasts many frames counts once.
                if(played.LastOrDefault() != active[0].name) {
                    played.Add(active[0].name);
                }
                IProtagonist p = (IProtagonist)active[0].GetComponent<MonoBehaviour>();
                expected = p.CaptureQuality(Vector3.zero, 1, out quality);
            }
            Assert.Equal(expected, caught);
            return false;
        }, 55);

        // Both counts equal MaxEvents only when every event plays exactly once within the 55
        // seconds.
        Assert.Equal(ctrl.MaxEvents, played.Distinct().Count());
        Assert.Equal(ctrl.MaxEvents, played.Count);
    }

    [Theory]
    [InlineData("PBurglar", SceneController.Motive.BURGLAR, new[] { 1.0f })]
    [InlineData("PMaid", SceneController.Motive.MAID, new[] { 1.0f })]
    [InlineData("PCouple", SceneController.Motive.COUPLE, new[] { 0.5f, 1.0f })]
    public void WalkersCrossFromOneEdgeToTheOther(string name, SceneController.Motive motive,
            float[] qualities) {
        GameObject go = Play(() => Only(name)).Protagonists[0];
        IProtagonist walker = go.GetComponent<MonoBehaviour>() as IProtagonist;
        HashSet<float> seen = new HashSet<float>();
        float quality;

        List<Vector3> path = Track(go, () => {
            Assert.Equal(motive, walker.CaptureQuality(Vector3.zero, 1, out quality));
            seen.Add(quality);
        });

        // The walk starts just past one screen edge and ends at the mirrored x past the other
        // edge. The qualities seen along the way must match the expected set exactly: COUPLE
        // reports both 0.5 and 1.0.
        Assert.Equal(EdgeOf(go), Math.Abs(path[0].x), 3);
        Assert.Equal(-path[0].x, path[path.Count - 1].x, 3);
        Assert.Equal(qualities, seen.OrderBy(q => q));

        // A second appearance is heard again after the first one faded out.
        go.SetActive(true);
        go.SendMessage("OnActivate");
        Assert.Equal(1.0f, go.GetComponent<AudioSource>().volume);
    }

    [Fact]
    public void FallingLandsAtTheParticlesAndPlaysThem() {
        PFalling falling = Play(() => Only("PFalling")).Protagonists[0].GetComponent<PFalling>();

        List<Vector3> path = Track(falling.gameObject);

        // The fall starts at the spawn point's height and ends at the particles' height, which are
        // playing by then.
        Assert.Equal(falling.SpawnPoint.position.y, path[0].y);
        Assert.Equal(falling.Particles.transform.position.y, path[path.Count - 1].y, 3);
        Assert.True(falling.Particles.isPlaying);
    }

    [Fact]
    public void PizzaGuyComesFromBeyondTheRightEdgeAndGoesBack() {
        PPizzaGuy pizzaGuy = Play(() => Only("PPizzaGuy")).Protagonists[0].GetComponent<PPizzaGuy>();

        List<Vector3> path = Track(pizzaGuy.gameObject);

        // The pizza guy enters from just past the right edge, gets no further left than the first
        // spawn point, and ends where he started.
        Assert.Equal(EdgeOf(pizzaGuy.gameObject), path[0].x, 3);
        Assert.Equal(pizzaGuy.SpawnPoints[0].position.x, path.Min(p => p.x), 3);
        Assert.Equal(path[0].x, path[path.Count - 1].x, 3);
    }

    [Fact]
    public void BirdLeavesWithinItsDuration() {
        PBird bird = Play(() => Only("PBird")).Protagonists[0].GetComponent<PBird>();

        // The path holds one position per frame, including the frame where the bird is gone, so
        // count minus one frames gives the time it was shown. One extra frame is allowed above
        // MaxDuration.
        float seconds = (Track(bird.gameObject).Count - 1) * Time.deltaTime;

        Assert.InRange(seconds, bird.MinDuration, bird.MaxDuration + Time.deltaTime);
    }

    [Fact]
    public void WalkerWithoutSpawnPointsReportsBackAtOnce() {
        ProtagonistController ctrl = Play(() => {
            Only("PMaid");
            GameObject.Find("PMaid").GetComponent<PMaid>().SpawnPoints = new Transform[0];
        });
        float quality;

        // After 3.1 seconds, a maid with no spawn points must already be inactive, and the
        // controller must report NONE.
        RunUntil(() => false, 3.1f);

        Assert.Equal(SceneController.Motive.NONE, ctrl.GetCaptureQuality(Vector3.zero, 1, out quality));
        Assert.False(IsActive(ctrl.Protagonists[0]));
    }

    [Fact]
    public void ViewfinderZoomsWithinItsLimitsAndStaysWholeOnScreen() {
        Play();
        Viewfinder finder = GameObject.Find("Viewfinder").GetComponent<Viewfinder>();
        // With the mouse at the bottom-left corner, the finder must be pushed inward to stay on
        // screen.
        Input.mousePosition = Vector3.zero;

        foreach(float wheel in new[] { 1.0f, -1.0f }) {
            for(int i = 0; i < 20; i++) {
                Input.scrollWheel = wheel;
                Application.RunFrame();
            }
            // Twenty scroll steps in one direction must reach the matching limit: scrolling up
            // reaches MinZoom, and scrolling down reaches MaxZoom.
            float zoom = wheel > 0 ? finder.MinZoom : finder.MaxZoom;
            Assert.Equal(zoom, finder.transform.localScale.x, 4);
            // The finder's centre must sit 3.84 times the zoom right of the left edge and 2.16
            // times the zoom above the bottom edge.
            Assert.Equal(-5.0f * Screen.width / Screen.height + 3.84f * zoom, finder.transform.position.x, 3);
            Assert.Equal(-5.0f + 2.16f * zoom, finder.transform.position.y, 3);
        }
    }

    [Fact]
    public void FlashFadesInThenLoadsTheLevelAgain() {
        Play();
        SceneController first = SceneController.main;
        Material overlay = first.FlashCtrl.renderer.material;

        Click();

        // The overlay must reach full opacity within 0.5 seconds. A new GameController must
        // replace the first one within another 1.5 seconds, and the old overlay stays fully
        // opaque.
        Assert.True(RunUntil(() => overlay.color.a == 1.0f, 0.5f));
        Assert.True(RunUntil(() => GameObject.Find("GameController") != first.gameObject, 1.5f));
        Assert.Equal(1.0f, overlay.color.a);
    }
}
