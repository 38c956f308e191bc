/*
 * Checks the endings. One test covers the rage level Susie reaches from the glitch target set
 * during Steg's turn. The others cover round 12, where the game must request quit with no further
 * turn, either after the final scream or when Susie lands on the spikes.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class EndingTests
{
    [Fact]
    public void RoundEndGivesRageByGlitchIntensityAndRage2JittersTheCamera()
    {
        GridManager grid = Play.Start();
        SusieSpeech speech = grid.susie.GetComponent<SusieSpeech>();
        Play.Turn(grid, grid.stegUI, () => grid.glitch.targetIntensity = 0.4f);
        Assert.Equal(1, speech.RageLevel);
        Play.Turn(grid, grid.stegUI, () => grid.glitch.targetIntensity = 0.7f);
        Assert.Equal(2, speech.RageLevel);

        // Once the glitch shake has eased off, the camera still trembles.
        Assert.True(Play.Run(2f, () => grid.glitch.currentIntensity == 0f));
        EngineLoop.Step(Play.Frame);
        // The test treats (0, 0, -10) as the main camera's rest position, so any other position
        // after the shake has eased off counts as the rage-2 jitter.
        Assert.NotEqual(new Vector3(0f, 0f, -10f), Camera.main.transform.position);
    }

    [Fact]
    public void PassingRound12EndsWithTheScreamAndQuitsWithNoTurnAfter()
    {
        GridManager grid = Play.Start(new int[12]);
        grid.roundNumber = 12;
        string scream = Play.Line("FINAL_SCREAM");
        bool screamed = false, turnAfter = false;

        Assert.True(Play.Run(60f, () => EngineLoop.quitRequested, () =>
        {
            Play.Answer(grid);
            // turnAfter can only be set once the scream has been seen, and then only if a number
            // request follows it.
            turnAfter |= screamed && Play.Said(grid).Any(char.IsDigit);
            screamed |= Play.Said(grid) == scream;
        }));
        Assert.True(screamed);
        Assert.False(turnAfter);
        Assert.Equal(13, grid.roundNumber);
        Assert.Equal(1f, grid.glitch.currentIntensity);
    }

    [Fact]
    public void SusieOnSpikesFromRound12EndsTheGameUnhurt()
    {
        // Twelve rolls of 3 take Susie from 0 onto index 3, where her sharp trap stands.
        GridManager grid = Play.Start(Enumerable.Repeat(3, 12).ToArray());
        grid.roundNumber = 12;

        Assert.True(Play.Run(30f, () => EngineLoop.quitRequested, () => Play.Answer(grid)));
        Assert.Equal(3, grid.susie.currentPlatformIndex);
        Assert.Equal(3, Play.Hearts(grid.susie));
        Assert.Equal(0, grid.henry.currentPlatformIndex);
    }
}
