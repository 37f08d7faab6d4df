/*
 * Covers the modes outside the timed shift: untimed explore with its region card, the five-chapter
 * story, the dome viewer with its parameter panel, and DomeStory's own rules. The story test steps
 * a separate DomeStory in lockstep with the game, calling Interact on the same task after each E
 * press. This lets the game's dispatch, done count and carried part be compared with the model's.
 * GoTo routes each walk along a corridor, and Slots lists the story props in task order so that an
 * index picks a task's prop.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace DomeShift.Tests;

public class StoryAndViewerTests
{
    [Fact]
    public void ExploreIsUntimedAndTheCardNamesTheRegionUnderThePlayer()
    {
        DomeGame game = Play.Start();
        EngineHost.Press(KeyCode.X);
        // After thirty frames the clock still reads the full round, so explore does not count
        // down.
        EngineHost.Frames(30);

        Assert.True(game.Exploring);
        Assert.Equal(game.RoundLength, game.TimeLeft);
        Assert.Contains("EXPLORING AS BUD", Play.Texts);
        Assert.Contains("Human Habitat", Play.Texts);
        Play.WalkTo(game, new Vector2(-20f, -20f));
        // The point (-20, -20) lies in the Agriculture corner, and the card there reads Farm.
        Assert.Contains("Farm", Play.Texts);
        Assert.DoesNotContain("Human Habitat", Play.Texts);
        Play.WalkTo(game, new Vector2(-20f, 0f));
        Assert.Contains("Savanna", Play.Texts);
        Assert.Equal(game.RoundLength, game.TimeLeft);
    }

    [Fact]
    public void StoryPlaysThroughFiveChaptersToBalanceRestored()
    {
        DomeGame game = Play.Start();
        EngineHost.Press(KeyCode.S);
        Assert.True(game.InStory);
        Assert.Contains("CHAPTER 1 OF 5", Play.Texts);
        Assert.Contains("Locked In", Play.Texts);
        Assert.Contains("89%", Play.Texts);

        // The intake needs the litter first: the prompt says why and E is denied.
        GoTo(game, new Vector2(-28.7f, 12.3f));
        // The prompt gives the reason, and E plays Denied without adding any progress.
        Assert.Contains("Complete the earlier work first", Play.Texts);
        EngineHost.TakeSounds();
        EngineHost.Press(KeyCode.E);
        Assert.Contains("Denied", EngineHost.TakeSounds());
        Assert.Equal(0, game.StoryDone);

        var plan = new DomeStory();
        for (int chapter = 1; chapter <= plan.ChapterCount; chapter++)
        {
            Assert.Equal(chapter, game.StoryChapter);
            Assert.Contains($"CHAPTER {chapter} OF 5", Play.Texts);
            // Each chapter shows exactly its own props; earlier ones are hidden.
            Assert.Equal(plan.Total, Slots(game).Count(s => s.gameObject.activeSelf));
            while (true)
            {
                // The model's first open task is the one to do next.
                int next = Enumerable.Range(0, plan.Total).First(plan.IsOpen);
                DomeStory.Task task = plan.Target(next);
                GoTo(game, task.Point);
                EngineHost.Press(KeyCode.E);
                // The model takes the same interaction, so its dispatch must match the game's.
                StoryAction action = plan.Interact(next, out string dispatch);
                Assert.Equal(dispatch, game.Dispatch);
                if (action == StoryAction.ChapterFinished) break;
                Assert.Equal(plan.Done, game.StoryDone);
                Assert.Equal(plan.HeldPart, game.StoryCarried);
                // Litter and supplies vanish when finished; other props stay in their restored state.
                bool vanishes = task.Kind is StoryPropKind.Litter or StoryPropKind.Supply;
                Assert.Equal(!vanishes, Slots(game)[next].gameObject.activeSelf);
            }
            // Only the model needs advancing, because the game moves to the next chapter itself,
            // as the chapter check at the top of the loop confirms.
            if (!plan.IsLastChapter) plan.Advance();
        }

        Assert.Equal(GamePhase.Won, game.Phase);
        // One frame draws the win text before it is read.
        EngineHost.Frame();
        Assert.Contains("Balance restored.", Play.Texts);
    }

    [Fact]
    public void DomeViewTogglesPanelAndRoofAndAppliesNewParameters()
    {
        DomeGame game = Play.Start();
        EngineHost.Press(KeyCode.P);
        EngineHost.Frame();
        Assert.Equal(GamePhase.Viewer, game.Phase);
        Assert.Contains("DOME VIEW", Play.Texts);
        Assert.Contains("Model parameters", Play.Texts);
        EngineHost.Press(KeyCode.H);
        EngineHost.Frame();
        Assert.DoesNotContain("Model parameters", Play.Texts);
        EngineHost.Press(KeyCode.H);
        EngineHost.Frame();
        Assert.Contains("Model parameters", Play.Texts);

        Assert.True(Roof(game).gameObject.activeSelf);
        EngineHost.Press(KeyCode.V);
        Assert.True(game.Cutaway);
        Assert.False(Roof(game).gameObject.activeSelf);

        // The slider track is 240 canvas units wide, 18 below the label row; 4..12 bays, 11 at 7/8.
        Rect bays = Play.Label("Roof bays").Pixels;
        // The label row is 16 canvas units high, so its pixel height gives the canvas scale.
        float scale = bays.height / 16f;
        // The click lands 0.88 of the way along the track: 4 + 0.88 times 8 = 11.04, which selects
        // 11 bays.
        EngineHost.Click(bays.x + 0.88f * 240f * scale, bays.y + 26f * scale);
        Assert.Contains("11", Play.Texts);

        string seed = game.Profile.Seed.ToString();
        Play.Click(seed);
        // Deleting every digit of the seed leaves the field empty, and the panel then reports an
        // invalid seed instead of offering to apply.
        foreach (char _ in seed) EngineHost.Press(KeyCode.Backspace);
        Assert.Contains("ENTER A VALID SEED", Play.Texts);
        EngineHost.Type("42");
        Assert.Contains("APPLY CHANGES", Play.Texts);
        Play.Click("APPLY CHANGES");

        Assert.Equal(42, game.Profile.Seed);
        Assert.Equal(11, game.Profile.RoofBays);
        // Applying rebuilds the roof with one child per bay.
        Assert.Equal(11, Roof(game).childCount);
        Assert.All(Enumerable.Range(0, 11), i => Assert.StartsWith("Roof bay", Roof(game).GetChild(i).name));
        // The rebuild keeps the roof cut away; V shows it again.
        Assert.False(Roof(game).gameObject.activeSelf);
        EngineHost.Press(KeyCode.V);
        Assert.False(game.Cutaway);
        Assert.True(Roof(game).gameObject.activeSelf);

        // Home leaves the viewer open, and Escape returns to the title.
        EngineHost.Press(KeyCode.Home);
        Assert.Equal(GamePhase.Viewer, game.Phase);
        EngineHost.Press(KeyCode.Escape);
        Assert.Equal(GamePhase.Title, game.Phase);
    }

    [Fact]
    public void DomeStoryRulesGateTasksByRequirementsAndCarriedParts()
    {
        // Interact returns Blocked with a reason, Completed, or ChapterFinished, and a blocked
        // attempt leaves Done unchanged.
        var story = new DomeStory();
        // Chapter 1: each task requires the one before it, and only the last finishes the chapter.
        Assert.Equal(1, story.PinCount);
        Assert.Equal("Main airlock", story.Pin(0).Name);
        Assert.Null(story.Pin(1).Name);
        Assert.False(story.IsOpen(2));
        Assert.Equal(StoryAction.Blocked, story.Interact(2, out string blocked));
        Assert.Equal("Complete the earlier work first", blocked);
        Assert.Equal(0, story.Done);
        Assert.Equal(StoryAction.Completed, story.Interact(0, out _));
        Assert.True(story.IsOpen(1));
        Assert.False(story.IsOpen(2));
        Assert.Equal(StoryAction.Completed, story.Interact(1, out _));
        Assert.Equal(StoryAction.ChapterFinished, story.Interact(2, out _));
        // A finished task cannot be used again.
        Assert.Equal(StoryAction.Blocked, story.Interact(2, out _));

        // Three advances reach chapter 4.
        for (int i = 0; i < 3; i++) story.Advance();
        Assert.Equal("After the Party", story.Title);
        Assert.Equal(4, story.PinCount);
        Assert.Equal("Air filter", story.Pin(3).Name);
        // A part task without its part: the part message comes before the unmet requirement.
        Assert.Equal("Pick up the matching supply first", story.Prompt(3));
        // Task 4 is a supply: taking it sets HeldPart to 1 and leaves two pins.
        Assert.Equal(StoryAction.Completed, story.Interact(4, out _));
        Assert.Equal(1, story.HeldPart);
        Assert.Equal(2, story.PinCount);
        // Right part held, requirement unmet; another supply while carrying; the wrong part held.
        Assert.Equal("Complete the earlier work first", story.Prompt(5));
        // While a part is carried, another supply is refused, and the wrong part at task 3 gets
        // the pick-up message.
        Assert.Equal(StoryAction.Blocked, story.Interact(2, out blocked));
        Assert.Equal("Install the part you are carrying first", blocked);
        Assert.Equal(StoryAction.Blocked, story.Interact(3, out blocked));
        Assert.Equal("Pick up the matching supply first", blocked);
        Assert.Equal((1, 1), (story.Done, story.HeldPart));

        story.Interact(1, out _);
        Assert.Equal(StoryAction.Completed, story.Interact(5, out _));
        Assert.Equal(-1, story.HeldPart);
        story.Interact(0, out _);
        Assert.Equal(4, story.Done);
        // Homeostasis reads 0.5 once four tasks are done.
        Assert.Equal(0.5f, story.Homeostasis, 4);
        story.Interact(2, out _);
        Assert.Equal(2, story.HeldPart);
        Assert.True(story.IsOpen(3));
        // Advance drops the carried seed tray.
        story.Advance();
        Assert.Equal(-1, story.HeldPart);

        // Chapter 5: blocked tasks stay in range for the prompt, done ones do not; the range is exclusive.
        Assert.Equal(3, story.Closest(new Vector2(0f, -27.2f)));
        Assert.Equal(3, story.Closest(new Vector2(2.34f, -27.2f)));
        Assert.Equal(-1, story.Closest(new Vector2(2.35f, -27.2f)));
        story.Interact(0, out _);
        // Once task 0 is done, no task is found near (3.7, 18.5), and an index of -1 gives an
        // empty prompt.
        Assert.Equal(-1, story.Closest(new Vector2(3.7f, 18.5f)));
        Assert.Equal("", story.Prompt(-1));
    }

    static Transform Generated(DomeGame game) => game.transform.Find("Generated Bio-Dome");

    static Transform Roof(DomeGame game) => Generated(game).Find("Dome architecture").Find("Roof");

    static Transform[] Slots(DomeGame game)
    {
        Transform props = Generated(game).Find("Story mission props");
        // Child order is task order, so Slots(game)[i] is the prop for task i.
        return Enumerable.Range(0, props.childCount).Select(props.GetChild).ToArray();
    }

    /// <summary>Walks along the nearer east-west corridor (z = -11 or 10.5), clear of the lagoon.</summary>
    static void GoTo(DomeGame game, Vector2 target)
    {
        Vector2 from = Play.Position(game);
        // The target's side picks the corridor: a target north of z = 0 uses 10.5, and any other
        // uses -11. Going from spawn to (-28.7, 12.3) runs north to z 10.5, then west to x -28.7,
        // then on to the target.
        float corridor = target.y > 0f ? 10.5f : -11f;
        Play.WalkTo(game, new Vector2(from.x, corridor), new Vector2(target.x, corridor), target);
    }
}
