/*
 * Checks the turn order and Susie's number prompt. Pressing her named digit makes her roll, then
 * Henry and Steg move by their plans in turn while the background colour changes, and the round
 * ends after Steg. Without the right key she warns after 5 s and is forced to roll after 10 s.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TurnTests
{
    [Fact]
    public void SusieRollsOnHerNumberThenHenryAndStegMoveByTheirRolls()
    {
        GridManager grid = Play.Start(new[] { 2 }, new[] { 4 }, new[] { 5 });

        // Pressed well before the 10 s force, the named digit rolls.
        Assert.True(Play.Run(10f, () => Play.Said(grid).Any(char.IsDigit)));
        Assert.True(Play.Run(8f, () => grid.susie.currentPlatformIndex == 2, () => Play.Answer(grid)));
        Color susieBackground = Camera.main.backgroundColor;
        Play.Turn(grid, grid.henryUI);
        Assert.Equal(4, grid.henry.currentPlatformIndex);
        Assert.Equal(0, grid.steg.currentPlatformIndex);
        Assert.NotEqual(susieBackground, Camera.main.backgroundColor);
        Play.Turn(grid, grid.stegUI);
        Assert.Equal(5, grid.steg.currentPlatformIndex);
        // Steg's move closes round 1, so the round counter reads 2 and Susie's bar is lit again.
        Assert.Equal(2, grid.roundNumber);
        Assert.True(Play.Active(grid.susieUI));
    }

    [Fact]
    public void WithoutHerNumberSusieWarnsAt5sThenIsForcedToRollAt10s()
    {
        GridManager grid = Play.Start();
        Assert.True(Play.Run(10f, () => Play.Said(grid).Any(char.IsDigit)));
        int named = Play.Said(grid).First(char.IsDigit) - '0';
        // Her lines take 1.5 s before the wait starts; every other digit is pressed meanwhile.
        float waitStart = Time.time + 1.5f;
        // Digit1 + named % 9 is always a different key: named 4 presses Digit5, and named 9 wraps
        // to Digit1.
        void PressOthers() => EngineLoop.PressKey(UnityEngine.InputSystem.Key.Digit1 + named % 9);

        Assert.True(Play.Run(7f, () => Play.Said(grid) == Play.Line("WaitWarning"), PressOthers));
        // The upper bound allows five frames of lateness.
        Assert.InRange(Time.time - waitStart, 5f, 5.1f);
        Assert.True(Play.Run(6f, () => Play.Said(grid) == Play.Line("ForceRoll"), PressOthers));
        Assert.InRange(Time.time - waitStart, 10f, 10.1f);
        Assert.True(grid.glitch.targetIntensity > 0.5f);
        Assert.True(Play.Run(5f, () => grid.susie.currentPlatformIndex > 0));
        // Susie has no plan, so the dice decide.
        Assert.InRange(int.Parse(grid.diceVisualizer.numberText.text), 1, 6);
    }

    [Fact]
    public void ARollOfZeroStillMovesOneTile()
    {
        GridManager grid = Play.Start(henry: new[] { 0 });
        Play.Turn(grid, grid.henryUI);
        Assert.Equal(1, grid.henry.currentPlatformIndex);
    }
}
