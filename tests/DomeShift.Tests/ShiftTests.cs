/*
 * Plays timed shifts end to end through the bootstrap, using simulated keys, clicks and frames.
 * The tests cover choosing a character, winning by repairs and then the airlock, losing to the
 * clock, pausing and restarting, mute that persists in prefs, and equipment markers. Use walks the
 * given waypoints with Play.WalkTo and then presses E, so each stand-off point must be within
 * reach of its equipment. Sound checks call TakeSounds first to drop earlier cues, so the
 * assertion that follows sees only later ones.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace DomeShift.Tests;

public class ShiftTests
{
    /// <summary>
    /// These are the floor positions the tests stand on to use each piece of equipment; routes to
    /// them mostly run along the corridors at z = -11 and 10.5 and at x = 14.
    /// </summary>
    static readonly Vector2 FuseStand = new Vector2(24f, -10.2f), Generator = new Vector2(23f, -18.6f),
        Cooling = new Vector2(-3f, 11.8f), MeshStand = new Vector2(18f, 10.1f),
        SeedStand = new Vector2(-7f, -4.2f), Hydroponics = new Vector2(-27f, -16.6f), Airlock = new Vector2(0f, -27.2f);

    /// <summary>
    /// Starts at the generated root and calls Find once per segment, so a missing middle segment
    /// throws instead of returning null.
    /// </summary>
    static Transform Part(DomeGame game, string path) =>
        path.Split('/').Aggregate(game.transform.Find("Generated Bio-Dome"), (t, name) => t.Find(name));

    static void Use(DomeGame game, params Vector2[] route)
    {
        Play.WalkTo(game, route);
        EngineHost.Press(KeyCode.E);
    }

    static void RunOutTheClock()
    {
        // A restart resets TimeLeft to 150, so 151 one-second frames carry the clock past zero.
        for (int i = 0; i < 151; i++) EngineHost.Frame(1f);
    }

    // Marker labels are drawn in OnGUI before the HUD, whose first gameplay label is the objectives status.
    static (string Text, Rect Pixels, Color Tint)[] Markers() =>
        EngineHost.Labels.TakeWhile(l => l.Text is not ("RESTORE THE DOME" or "RETURN TO THE AIRLOCK")).ToArray();

    [Fact]
    public void TheTitleChoosesTheCharacterByKeyAndPortrait()
    {
        DomeGame game = Play.Start();
        EngineHost.Press(KeyCode.RightArrow);
        Assert.Equal(PlayableCharacter.Doyle, game.Character);
        Assert.True(Part(game, "Player/Doyle").gameObject.activeSelf);
        Assert.False(Part(game, "Player/Bud").gameObject.activeSelf);

        Play.Click("Bud");
        Assert.Equal(PlayableCharacter.Bud, game.Character);
        Assert.True(Part(game, "Player/Bud").gameObject.activeSelf);
        Assert.False(Part(game, "Player/Doyle").gameObject.activeSelf);

        // Alpha2 selects Doyle again after the Bud click, and the extra frame lets the explore
        // card be drawn before its text is read.
        EngineHost.Press(KeyCode.Alpha2);
        EngineHost.Press(KeyCode.X);
        EngineHost.Frame();
        Assert.Contains("EXPLORING AS DOYLE", Play.Texts);
    }

    [Fact]
    public void ATimedShiftIsWonByRepairingEveryStationThenCyclingTheAirlock()
    {
        DomeGame game = Play.Start();
        EngineHost.Press(KeyCode.Return);

        Play.WalkTo(game, Airlock);
        Assert.Equal("Airlock sealed until repairs are complete", game.Prompt);
        // Earlier cues are dropped so that the Denied cue is known to come from this press.
        EngineHost.TakeSounds();
        EngineHost.Press(KeyCode.E);
        Assert.Equal("The airlock needs all three stations online.", game.Dispatch);
        Assert.Contains("Denied", EngineHost.TakeSounds());

        // The fuse is part 0: it leaves its stand and shows in the player's hands in
        // PartColors[0].
        Use(game, new Vector2(0f, -11f), FuseStand);
        Assert.Equal(0, game.Carried);
        Assert.False(Part(game, "Shift equipment/Fuse stand/Fuse").gameObject.activeSelf);
        Transform held = Part(game, "Player/Held part");
        Assert.True(held.gameObject.activeSelf);
        Assert.Equal(DomeGame.PartColors[0], held.GetComponent<Renderer>().sharedMaterial.color);

        EngineHost.TakeSounds();
        // Cooling needs the mesh filter, so the held fuse is refused and no station is marked
        // repaired.
        Use(game, new Vector2(14f, -10.2f), new Vector2(14f, 10.5f), new Vector2(-3f, 10.5f), Cooling);
        Assert.Contains("mesh filter", game.Dispatch);
        Assert.Contains("Denied", EngineHost.Sounds);
        Assert.Equal(0, game.RepairedMask);

        // Using a stand while carrying a part swaps them: the mesh filter (part 1) is taken and
        // the fuse goes back on its stand.
        Use(game, new Vector2(-3f, 10.1f), MeshStand);
        Assert.StartsWith("Swapped parts", game.Dispatch);
        Assert.Equal(1, game.Carried);
        Assert.True(Part(game, "Shift equipment/Fuse stand/Fuse").gameObject.activeSelf);

        // RepairedMask holds one bit per part. The mesh filter sets bit 1, giving 2; the fuse at
        // the generator adds bit 0 for 3; the seed tray (part 2) at hydroponics adds bit 2 for 7.
        Use(game, new Vector2(-3f, 10.1f), Cooling);
        Assert.Equal(2, game.RepairedMask);

        Use(game, new Vector2(-3f, 10.5f), new Vector2(14f, 10.5f), new Vector2(14f, -10.2f), FuseStand);
        Assert.Equal(0, game.Carried);
        Renderer light = Part(game, "Shift equipment/Generator/Status light").GetComponent<Renderer>();
        Assert.NotEqual(DomeGame.PartColors[0], light.sharedMaterial.color);
        Use(game, new Vector2(20f, -10.2f), new Vector2(20f, -18.6f), Generator);
        Assert.Equal(3, game.RepairedMask);
        Assert.Equal(DomeGame.PartColors[0], light.sharedMaterial.color);

        Use(game, new Vector2(20f, -18.6f), new Vector2(14f, -11f), new Vector2(-7f, -11f), SeedStand);
        Assert.Equal(2, game.Carried);
        Use(game, new Vector2(-14f, -11f), new Vector2(-27f, -11f), new Vector2(-30f, -11f), new Vector2(-30f, -16.6f), Hydroponics);
        Assert.Equal(7, game.RepairedMask);

        Play.WalkTo(game, new Vector2(-14f, -16.6f), new Vector2(0f, -23f), Airlock);
        Assert.Equal("E  Cycle the airlock", game.Prompt);
        EngineHost.TakeSounds();
        EngineHost.Press(KeyCode.E);
        EngineHost.Frame();
        Assert.Equal(GamePhase.Won, game.Phase);
        Assert.Contains("You made it out.", Play.Texts);
        Assert.Contains("Won", EngineHost.Sounds);
    }

    [Fact]
    public void TheShiftIsLostWhenTheClockRunsOut()
    {
        DomeGame game = Play.Start();
        EngineHost.Press(KeyCode.Return);
        EngineHost.TakeSounds();
        RunOutTheClock();
        // TimeLeft stops at 0 rather than going negative, and Lost is the only cue played while
        // the clock ran down.
        Assert.Equal(0f, game.TimeLeft);
        Assert.Equal(GamePhase.Lost, game.Phase);
        Assert.Contains("Lockdown.", Play.Texts);
        Assert.Equal(new[] { "Lost" }, EngineHost.Sounds);
    }

    [Fact]
    public void PauseResumesByKeyAndButtonAndALossRestartsOrReturnsToTheTitle()
    {
        DomeGame game = Play.Start();
        EngineHost.Press(KeyCode.Return);
        EngineHost.Press(KeyCode.Escape);
        Assert.Equal(GamePhase.Paused, game.Phase);
        Assert.Contains("SHIFT CONTROL", Play.Texts);
        Assert.Contains("Taking a break?", Play.Texts);
        EngineHost.Press(KeyCode.Return);
        Assert.Equal(GamePhase.Playing, game.Phase);

        EngineHost.Press(KeyCode.Escape);
        Play.Click("RESUME SHIFT");
        Assert.Equal(GamePhase.Playing, game.Phase);

        RunOutTheClock();
        Assert.Contains("Change character", Play.Texts);
        // R restarts from a loss with the full 150 seconds, while B instead returns to the title.
        EngineHost.Press(KeyCode.R);
        Assert.Equal(GamePhase.Playing, game.Phase);
        Assert.Equal(150f, game.TimeLeft);

        RunOutTheClock();
        EngineHost.Press(KeyCode.B);
        Assert.Equal(GamePhase.Title, game.Phase);
        Assert.Contains("Timed repair shift", Play.Texts);
    }

    [Fact]
    public void MutingSilencesCuesAndPersistsToTheNextRun()
    {
        DomeGame game = Play.Start();
        EngineHost.Press(KeyCode.Return);
        Assert.Contains("Start", EngineHost.TakeSounds());
        // After M, no cue is recorded, not even for picking up the fuse.
        EngineHost.Press(KeyCode.M);
        Assert.True(game.Muted);
        Use(game, new Vector2(0f, -11f), FuseStand);
        Assert.Equal(0, game.Carried);
        Assert.Empty(EngineHost.Sounds);
        EngineHost.Press(KeyCode.Escape);
        Assert.Contains("SOUND OFF    M", Play.Texts);

        // keepPrefs keeps the prefs file from the first run, so the mute setting comes back with
        // the new game.
        game = Play.Start(keepPrefs: true);
        Assert.True(game.Muted);
        Assert.Contains("SOUND OFF    M", Play.Texts);
        Play.Click("SOUND OFF    M");
        Assert.False(game.Muted);
        Assert.Contains("SOUND ON    M", Play.Texts);
        EngineHost.Press(KeyCode.Return);
        Assert.Contains("Start", EngineHost.Sounds);
    }

    [Fact]
    public void WorldMarkersLabelTheEquipmentAndHighlightTheNearbyOne()
    {
        DomeGame game = Play.Start();
        EngineHost.Press(KeyCode.Return);
        Play.WalkTo(game, new Vector2(0f, -11f), FuseStand);
        var markers = Markers();
        Assert.Contains(markers, m => m.Text == "Generator");
        var fuse = Assert.Single(markers, m => m.Text == "Fuse");
        // Only the marker of the nearby fuse uses this dark tint; every other marker is drawn in a
        // different colour.
        Color dark = new Color32(27, 39, 49, 255);
        Assert.Equal(dark, fuse.Tint);
        Assert.All(markers.Where(m => m.Text != "Fuse"), m => Assert.NotEqual(dark, m.Tint));

        EngineHost.Press(KeyCode.E);
        EngineHost.Frame();
        Assert.DoesNotContain(Markers(), m => m.Text == "Fuse");
        Assert.Contains(Markers(), m => m.Text == "Generator");

        EngineHost.Press(KeyCode.Tab);
        Assert.True(game.MapOpen);
        // An empty result means that, while the map is open, no marker label is drawn ahead of the
        // status label.
        Assert.Empty(Markers());
    }
}
