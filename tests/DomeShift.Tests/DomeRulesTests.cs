/*
 * Checks the dome environment's rules, mostly on a component added in edit mode. It covers the
 * preview rebuilding after inspector edits, region borders, the walkable outline, view parameter
 * clamps, and a seeded landscape shaped by relief and density; the last test starts a game to
 * check that a walk stops at the shore. Edit writes a serialized field by name and runs one frame.
 * The assertions after it fetch the hierarchy again through Generated and Landscape, because a
 * rebuild replaces it. Pieces flattens the landscape into (region group, floor position) pairs so
 * that whole layouts compare as lists.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace DomeShift.Tests;

public class DomeRulesTests
{
    // A designer drops a DomeEnvironment into a scene that is not playing.
    static DomeEnvironment EditModeDome()
    {
        // Reset runs before the GameObject exists, so the component starts in a fresh host state
        // rather than beside objects left by an earlier test.
        EngineHost.Reset();
        // No play is started, so this is edit mode, and the preview is already present right after
        // this call with no frame run.
        return new GameObject("Bio-Dome").AddComponent<DomeEnvironment>();
    }

    static Transform Generated(DomeEnvironment env) => env.transform.Find("Generated Bio-Dome");

    /// <summary>
    /// Each child of Landscape is a region group named after its region, and it holds that region's
    /// pieces.
    /// </summary>
    static Transform Landscape(DomeEnvironment env) => Generated(env).Find("Dome biomes").Find("Landscape");

    static IEnumerable<Transform> Descendants(Transform t)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            yield return t.GetChild(i);
            foreach (Transform d in Descendants(t.GetChild(i))) yield return d;
        }
    }

    // Every landscape piece as (region group, layout position).
    static List<(string Group, Vector2 At)> Pieces(DomeEnvironment env)
    {
        var pieces = new List<(string, Vector2)>();
        Transform landscape = Landscape(env);
        for (int g = 0; g < landscape.childCount; g++)
            for (int p = 0; p < landscape.GetChild(g).childCount; p++)
            {
                // Local x and z become the layout position and the height is dropped, so a piece
                // at (3, 0.2, -5) yields (3, -5).
                Vector3 at = landscape.GetChild(g).GetChild(p).localPosition;
                pieces.Add((landscape.GetChild(g).name, new Vector2(at.x, at.z)));
            }
        return pieces;
    }

    static void Edit(DomeEnvironment env, string field, string value)
    {
        EngineHost.SetField(env, field, value);
        EngineHost.Frame();
    }

    [Fact]
    public void EditModePreviewFollowsTheInspector()
    {
        DomeEnvironment env = EditModeDome();
        Transform generated = Generated(env);
        Assert.NotNull(generated);
        Light sun = generated.Find("Preview sunlight").GetComponent<Light>();
        Assert.Equal(LightType.Directional, sun.type);
        Assert.True(generated.Find("Dome architecture").Find("Roof").gameObject.activeSelf);
        Assert.DoesNotContain(Descendants(generated), t => t.GetComponent<Collider>() != null);   // edit mode refuses Destroy

        Edit(env, "sceneCutaway", "true");
        Assert.False(Generated(env).Find("Dome architecture").Find("Roof").gameObject.activeSelf);
        Assert.Equal(1, env.transform.childCount);                 // the rebuild left one root

        int savanna = Landscape(env).Find("Savanna").childCount;
        Edit(env, "savanna", "1.55");
        Assert.True(Landscape(env).Find("Savanna").childCount > savanna);

        // The roof is fetched again because the rebuild swaps in a new hierarchy, as the single
        // root left after the previous edit shows.
        Transform roof = Generated(env).Find("Dome architecture").Find("Roof");
        Assert.Contains(Descendants(roof), t => t.name == "Glass pane");
        Edit(env, "glazing", "false");
        roof = Generated(env).Find("Dome architecture").Find("Roof");
        Assert.DoesNotContain(Descendants(roof), t => t.name == "Glass pane");

        Edit(env, "showScenePreview", "false");
        Assert.Null(Generated(env));
        Assert.Equal(0, env.transform.childCount);
    }

    [Fact]
    public void RegionsWalkingBoundsAndViewParameterClamps()
    {
        (float x, float y, DomeRegion region)[] borders =
        {
            (0f, 10.5f, DomeRegion.Ocean), (0f, 10.4f, DomeRegion.Orchard),
            (0f, -11f, DomeRegion.HumanHabitat), (0f, -10.9f, DomeRegion.Orchard),
            (-14f, 0f, DomeRegion.Orchard), (-14.1f, 0f, DomeRegion.Savanna),
            (14f, 5f, DomeRegion.Orchard), (14.1f, 5f, DomeRegion.ThornScrub),
            (20f, 0f, DomeRegion.FogDesert), (20f, .1f, DomeRegion.ThornScrub),
            (-20f, 20f, DomeRegion.Rainforest), (20f, 20f, DomeRegion.MangroveWetlands),
            (-20f, -20f, DomeRegion.Agriculture), (20f, -20f, DomeRegion.Technosphere),
        };
        // Each pair straddles one border; for example, y 10.4 lies in the Orchard and 10.5 in the
        // Ocean.
        foreach (var (x, y, region) in borders)
            Assert.True(DomeEnvironment.RegionAt(new Vector2(x, y)) == region, $"({x}, {y}) should be {region}");

        // The outline is an inset box whose x limit lies between 42.1 and 42.3 and whose y limit
        // lies between 31.1 and 31.3, with its corners cut along x + y near 67. A point at 42.1 +
        // 24.9 = 67 is walkable, but one at 42.1 + 25.1 = 67.2 is not.
        DomeEnvironment env = Play.Start().Profile;
        Assert.False(env.CanWalk(new Vector2(40f, 29f)));       // sums to 69: cut corner
        Assert.True(env.CanWalk(new Vector2(42.1f, 24.9f)));     // inside box and cut
        Assert.False(env.CanWalk(new Vector2(42.1f, 25.1f)));    // just past the cut
        Assert.True(env.CanWalk(new Vector2(-35.9f, -31.1f)));
        Assert.False(env.CanWalk(new Vector2(42.3f, 0f)));       // past the inset box
        Assert.False(env.CanWalk(new Vector2(0f, -31.3f)));

        // Each value is clamped on its own: width 500 to 126, depth 10 to 52, roof height 99 to
        // 22, 40 bays to 12, opacity 2 to .4, density 0 to .3 and relief -1 to 0, while seed -5 is
        // kept. The call returns true because something changed.
        Assert.True(env.ApplyViewParameters(500f, 10f, 99f, 40, 2f, 0f, -1f, -5));
        Assert.Equal((126f, 52f, 22f, 12, .4f, .3f, 0f, -5),
            (env.Width, env.Depth, env.RoofHeight, env.RoofBays, env.GlazingOpacity, env.VegetationDensity, env.TerrainRelief, env.Seed));
        // Passing the current values back changes nothing, so the result is false.
        Assert.False(env.ApplyViewParameters(env.Width, env.Depth, env.RoofHeight, env.RoofBays,
            env.GlazingOpacity, env.VegetationDensity, env.TerrainRelief, env.Seed));
    }

    [Fact]
    public void BiomesFromSeedReliefAndDensity()
    {
        DomeEnvironment env = EditModeDome();
        // Along y = 24.5 the water ends somewhere between x 5.9 and 6.1.
        Assert.True(env.SurfaceY(new Vector2(-2f, 24.5f)) < 0f);   // the basin under the water
        Assert.False(env.CanWalk(new Vector2(-2f, 24.5f)));
        Assert.False(env.CanWalk(new Vector2(5.9f, 24.5f)));
        Assert.True(env.CanWalk(new Vector2(6.1f, 24.5f)));

        var points = new List<Vector2> { DomeEnvironment.Spawn };
        for (int i = 0; i < 7; i++) points.Add(DomeEnvironment.Site(i));
        var story = new DomeStory();
        for (int chapter = 0; chapter < story.ChapterCount; chapter++)
        {
            // Advance runs before every chapter but the first, so each chapter's targets are read
            // in turn.
            if (chapter > 0) story.Advance();
            for (int task = 0; task < story.Total; task++) points.Add(story.Target(task).Point);
        }
        foreach (Vector2 p in points) Assert.True(env.CanWalk(p), $"{p} should be walkable");

        // Each piece lies dry inside its own region.
        var first = Pieces(env);
        foreach (var (group, at) in first)
        {
            Assert.Equal(group, DomeEnvironment.RegionName(DomeEnvironment.RegionAt(at)));
            Assert.True(env.CanWalk(at), $"{group} piece at {at} is in water or outside");
        }

        Edit(env, "seed", "1996");                                 // the same seed again
        // List equality goes element by element, so the same seed must repeat every piece in the
        // same group and the same order.
        Assert.Equal(first, Pieces(env));
        Edit(env, "seed", "7");
        Assert.NotEqual(first.Select(p => p.At), Pieces(env).Select(p => p.At));

        int count = Pieces(env).Count;
        Edit(env, "vegetationDensity", "1.5");
        Assert.True(Pieces(env).Count > count);

        // Relief 0 flattens the whole floor to exactly 0, the lagoon basin included, and the floor
        // is checked every 3 units in x and every 2 in y.
        Edit(env, "terrainRelief", "0");
        for (float x = -42f; x <= 42f; x += 3f)
            for (float y = -31f; y <= 31f; y += 2f)
                Assert.Equal(0f, env.SurfaceY(new Vector2(x, y)));
    }

    [Fact]
    public void WalkingIntoTheLagoonStopsAtTheShore()
    {
        DomeGame game = Play.Start();
        // X starts the untimed explore mode, so no clock runs out during the long walk.
        EngineHost.Press(KeyCode.X);
        Assert.Equal(GamePhase.Playing, game.Phase);
        Transform water = game.transform.Find("Generated Bio-Dome").Find("Dome biomes").Find("Lagoon water");
        Vector2 centre = new Vector2(water.localPosition.x, water.localPosition.z);
        Assert.Equal(new Vector2(-2f, 24.5f), centre);

        // North up the middle, east of the Cooling station, then west in front of the water.
        Play.WalkTo(game, new Vector2(0f, -11f), new Vector2(0f, 10.5f), new Vector2(0f, 17f), new Vector2(-2f, 17f));
        // Walkability is checked after every single frame of holding W, not only at the point
        // where the player ends up.
        for (int frame = 0; frame < 120; frame++)
        {
            EngineHost.Hold(1, KeyCode.W);
            Assert.True(game.Profile.CanWalk(Play.Position(game)), $"in the water at {Play.Position(game)}");
        }
        Vector2 stop = Play.Position(game);
        Assert.InRange(stop.y, 18.8f, 19.5f);                      // at the shore (water from z = 19.5)
        Assert.True((stop - centre).magnitude > 4.9f);
    }
}
