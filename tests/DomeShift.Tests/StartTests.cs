/*
 * Starts play through the bootstrap and checks the title screen: the generated dome parts and the
 * player exist, the camera is orthographic and faces the dome, and the title texts are drawn.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace DomeShift.Tests;

public class StartTests
{
    [Fact]
    public void PlayStartsThroughTheBootstrapToTheTitle()
    {
        DomeGame game = Play.Start();

        Assert.Equal(GamePhase.Title, game.Phase);
        Transform generated = game.transform.Find("Generated Bio-Dome");
        Assert.NotNull(generated.Find("Dome architecture"));
        Assert.NotNull(generated.Find("Dome biomes").Find("Landscape"));
        Assert.NotNull(generated.Find("Shift equipment"));
        Assert.NotNull(generated.Find("Player"));
        Camera camera = game.transform.Find("Dome Camera").GetComponent<Camera>();
        Assert.True(camera.orthographic);
        // The title camera looks down at the dome from the south-east.
        Assert.True(camera.WorldToScreenPoint(generated.position).z > 0f);
        Assert.Contains("DOME", Play.Texts);
        Assert.Contains("SHIFT", Play.Texts);
        Assert.Contains("Timed repair shift", Play.Texts);
    }
}
