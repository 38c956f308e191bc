using System.Linq;
using UnityEngine;
using Xunit;

public class TurnTests
{
    [Fact]
    public void SusieRollsOnHerNumberThenHenryAndStegMoveByTheirRolls()
    {
        GridManager grid = Play.Start();
        grid.sequencer.spread = 0;
        grid.sequencer.susiePlan = new[] { 2 };
        grid.sequencer.henryPlan = new[] { 4 };
        grid.sequencer.stegPlan = new[] { 5 };

        // Pressed well before the 10 s force, the named digit rolls.
        Assert.True(Play.Run(10f, () => Play.Said(grid).Any(char.IsDigit)));
        Assert.True(Play.Run(8f, () => grid.susie.currentPlatformIndex == 2, () => Play.Answer(grid)));
        Play.Turn(grid, grid.henryUI);
        Assert.Equal(4, grid.henry.currentPlatformIndex);
        Assert.Equal(0, grid.steg.currentPlatformIndex);
        Play.Turn(grid, grid.stegUI);
        Assert.Equal(5, grid.steg.currentPlatformIndex);
        Assert.Equal(2, grid.roundNumber);
        Assert.True(Play.Active(grid.susieUI));
    }
}
