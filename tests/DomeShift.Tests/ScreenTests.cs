using System.Linq;
using UnityEngine;
using Xunit;

namespace DomeShift.Tests;

public class ScreenTests
{
    static DomeGame StartShift()
    {
        DomeGame game = Play.Start();
        EngineHost.Press(KeyCode.Return);
        Assert.Equal(GamePhase.Playing, game.Phase);
        return game;
    }

    static int Count(string text) => Play.Texts.Count(t => t == text);

    /// <summary>Each region's map label (the one inside the floor, between the "N" arrow and the legend) and its plan bounds.</summary>
    static (DomeRegion Region, Rect Bounds, Rect Pixels, Color Tint)[] MapRegions()
    {
        Rect north = Play.Label("N").Pixels, legend = Play.Label("You").Pixels;
        return DomeHud.RegionPlans.Select(plan =>
        {
            var label = EngineHost.Labels.Single(l => l.Text == DomeEnvironment.RegionName(plan.Region) &&
                l.Pixels.xMin > north.xMax && l.Pixels.yMin > north.yMin - 8f && l.Pixels.yMax <= legend.yMin);
            return (plan.Region, plan.Bounds, label.Pixels, label.Tint);
        }).ToArray();
    }

    [Fact]
    public void TheMapDrawsEachRegionInItsRectMarksTheCurrentOneAndLabelsHoveredPins()
    {
        DomeGame game = StartShift();
        EngineHost.Press(KeyCode.Tab);
        Assert.True(game.MapOpen);
        Assert.Contains("Dome map", Play.Texts);
        foreach (string entry in new[] { "You", "Film tour", "Corridor", "Station", "Spare", "Airlock" })
            Assert.Contains(entry, Play.Texts);

        var regions = MapRegions();
        Assert.Equal(10, regions.Select(r => r.Region).Distinct().Count());
        // One linear plan-to-pixel mapping (x right, z up) places every label on its bounds.
        var first = regions[0];
        float sx = first.Pixels.width / first.Bounds.width, sz = first.Pixels.height / first.Bounds.height;
        Assert.True(sx > 0f && sz > 0f);
        float ox = first.Pixels.xMin - sx * first.Bounds.xMin, oz = first.Pixels.yMin + sz * first.Bounds.yMax;
        foreach (var r in regions)
        {
            Assert.Equal(ox + sx * r.Bounds.xMin, r.Pixels.xMin, 1f);
            Assert.Equal(ox + sx * r.Bounds.xMax, r.Pixels.xMax, 1f);
            Assert.Equal(oz - sz * r.Bounds.yMax, r.Pixels.yMin, 1f);
            Assert.Equal(oz - sz * r.Bounds.yMin, r.Pixels.yMax, 1f);
            // Mapped back to the layout, the label's centre lies in the region the game puts there.
            var centre = new Vector2((r.Pixels.center.x - ox) / sx, (oz - r.Pixels.center.y) / sz);
            Assert.Equal(r.Region, DomeEnvironment.RegionAt(centre));
        }
        Rect rainforest = regions.Single(r => r.Region == DomeRegion.Rainforest).Pixels;
        var habitat = regions.Single(r => r.Region == DomeRegion.HumanHabitat);
        Assert.True(rainforest.xMax < habitat.Pixels.xMin && rainforest.yMax < habitat.Pixels.yMin);
        // The current region (spawn: Human Habitat) is drawn in Ink, the others in MutedInk.
        Color other = regions.First(r => r.Region != DomeRegion.HumanHabitat).Tint;
        Assert.All(regions.Where(r => r.Region != DomeRegion.HumanHabitat), r => Assert.Equal(other, r.Tint));
        Assert.NotEqual(other, habitat.Tint);
        Assert.True(habitat.Tint.r > other.r);

        // Hovering the airlock pin at layout (0, -29) adds its label to the legend's.
        Assert.Equal(1, Count("Airlock"));
        EngineHost.PointerTo(ox, oz + sz * 29f);
        EngineHost.Frame();
        Assert.Equal(2, Count("Airlock"));

        EngineHost.Press(KeyCode.Tab);
        Assert.False(game.MapOpen);
        Assert.DoesNotContain("Dome map", Play.Texts);

        // Walk north into the Orchard: the Map button opens the map with the Orchard marked.
        Play.WalkTo(game, new Vector2(0f, -5f));
        Assert.Equal(DomeRegion.Orchard, game.CurrentRegion);
        Play.Click("Map");
        Assert.True(game.MapOpen);
        regions = MapRegions();
        Assert.True(regions.Single(r => r.Region == DomeRegion.Orchard).Tint.r >
                    regions.Single(r => r.Region == DomeRegion.HumanHabitat).Tint.r);
        Play.Click("Close");
        Assert.False(game.MapOpen);
    }

    [Fact]
    public void CameraModesRoofAndZoomEachKeepTheirOwnFraming()
    {
        DomeGame game = StartShift();
        Camera camera = game.transform.Find("Dome Camera").GetComponent<Camera>();
        Quaternion follow = camera.transform.rotation;
        EngineHost.Press(KeyCode.C);
        Assert.True(game.Overview);
        Assert.Contains("Overview cam", Play.Texts);
        Quaternion overview = camera.transform.rotation;
        Assert.NotEqual(follow, overview);
        EngineHost.Press(KeyCode.C);
        Assert.False(game.Overview);
        Assert.Contains("Follow cam", Play.Texts);

        // A right drag orbits the follow view; the overview keeps its own framing and the
        // follow view gets its orbit back after the round trip.
        EngineHost.Drag(1, 640f, 400f, 760f, 360f);
        Quaternion orbited = camera.transform.rotation;
        Assert.NotEqual(follow, orbited);
        EngineHost.Press(KeyCode.C);
        Assert.Equal(overview, camera.transform.rotation);
        EngineHost.Press(KeyCode.C);
        Assert.Equal(orbited, camera.transform.rotation);

        float size = camera.orthographicSize;
        EngineHost.Scroll(2);
        Assert.True(camera.orthographicSize < size);
        EngineHost.Press(KeyCode.Home);
        Assert.Equal(size, camera.orthographicSize, 3);
        Assert.Equal(follow, camera.transform.rotation);

        // V closes the roof, which forces the overview.
        EngineHost.Press(KeyCode.V);
        Assert.False(game.Cutaway);
        Assert.True(game.Overview);
        Assert.Contains("Roof visible", Play.Texts);
        Assert.Contains("Overview cam", Play.Texts);
    }

    [Fact]
    public void F11TogglesFullscreenAndItsFocusLossDoesNotPause()
    {
        DomeGame game = StartShift();
        EngineHost.Press(KeyCode.F11);
        Assert.True(Screen.fullScreen);
        Assert.Equal(1920, Screen.width);
        EngineHost.Focus(false);
        Assert.Equal(GamePhase.Playing, game.Phase);
        EngineHost.Focus(true);
        EngineHost.Frames(30);
        EngineHost.Focus(false);
        Assert.Equal(GamePhase.Paused, game.Phase);
        EngineHost.Press(KeyCode.F11);
        Assert.False(Screen.fullScreen);
        Assert.Equal((1280, 720), (Screen.width, Screen.height));
    }

    [Fact]
    public void FocusLossPausesAShiftButNotTheTitle()
    {
        DomeGame game = Play.Start();
        EngineHost.Focus(false);
        Assert.Equal(GamePhase.Title, game.Phase);
        game = StartShift();
        EngineHost.Focus(false);
        Assert.Equal(GamePhase.Paused, game.Phase);
    }

    [Fact]
    public void CameraRigClampsZoomPerModeAndIgnoresInputOnTheTitleAndUnderTheMap()
    {
        DomeGame game = Play.Start();
        Camera camera = game.transform.Find("Dome Camera").GetComponent<Camera>();
        (float size, Quaternion rotation) title = (camera.orthographicSize, camera.transform.rotation);
        EngineHost.Scroll(8);
        EngineHost.Drag(1, 640f, 400f, 760f, 360f);
        EngineHost.Frame();
        Assert.Equal(title, (camera.orthographicSize, camera.transform.rotation));

        // Ratio of the size after many notches to the mode's unzoomed size.
        float Zoomed(float notches)
        {
            EngineHost.Press(KeyCode.Home);
            float unzoomed = camera.orthographicSize;
            for (int i = 0; i < 12; i++) EngineHost.Scroll(notches);
            return camera.orthographicSize / unzoomed;
        }
        EngineHost.Press(KeyCode.Return);
        Assert.Equal(2.1f, Zoomed(-8), 3);
        float followIn = Zoomed(8);
        Assert.Equal(.42f, followIn, 3);
        float followSize = camera.orthographicSize;
        EngineHost.Press(KeyCode.C);
        Assert.Equal(2.25f, Zoomed(-8), 3);
        Assert.Equal(.18f, Zoomed(8), 3);
        // The follow view kept its own zoom while the overview zoomed.
        EngineHost.Press(KeyCode.C);
        Assert.Equal(followSize, camera.orthographicSize, 3);

        // With the map open the camera takes no input.
        EngineHost.Press(KeyCode.Tab);
        EngineHost.Scroll(-8);
        Assert.Equal(followSize, camera.orthographicSize, 3);
        Assert.True(game.MapOpen);
    }
}
