/*
 * Builds the board and runs a single frame so the start-up work happens, then checks what it
 * produced. It looks at the characters on their first cells, the objects spawned along each route
 * row, Steg's hearts, which health bar is lit, and the opening speech followed by a number
 * request.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

public class BoardTests
{
    [Fact]
    public void StartBakesRoutesSpawnsObjectsPlacesCharactersAndBeginsTurns()
    {
        GridManager grid = Board.Build();
        // A tile beyond a gap wider than 2 stays off the route.
        grid.susiePathMap.SetTile(new Vector3Int(84, 0, 0), new Tile());
        EngineLoop.Step(Play.Frame);

        // Cell centres add 0.5 to x and y, so Susie on row 0, cell 0 stands at (0.5, 0.5) and
        // Henry on row 3 at (0.5, 3.5).
        Assert.Equal(new Vector3(0.5f, 0.5f, 0f), grid.susie.transform.position);
        Assert.Equal(new Vector3(0.5f, 3.5f, 0f), grid.henry.transform.position);
        Assert.Equal(new[] { "SusieSpawn(Clone)", "SusieLight(Clone)" }, Play.At(grid, 0, 0));
        Assert.Equal(new[] { "SusieTrapSharp(Clone)" }, Play.At(grid, 0, 3));
        Assert.Equal(new[] { "SusieHeart" }, Play.At(grid, 0, 6));
        Assert.Equal(new[] { "SusieTrap(Clone)" }, Play.At(grid, 0, 9));
        Assert.Equal(new[] { "StegSpawn(Clone)" }, Play.At(grid, 6, 27));
        // Where the rules overlap, the checkpoint wins over trap and heart, the trap over the heart.
        Assert.Equal(new[] { "SusieSpawn(Clone)" }, Play.At(grid, 0, 54));
        Assert.Equal(new[] { "HenryTrap(Clone)" }, Play.At(grid, 3, 36));
        Assert.Equal(new[] { "SusieHeart" }, Play.At(grid, 0, 78));
        Assert.Empty(Play.At(grid, 0, 84));

        Assert.Equal(3, Play.Hearts(grid.steg));
        Assert.True(Play.Active(grid.susieUI));
        Assert.False(Play.Active(grid.henryUI));
        Assert.True(Play.Run(2f, () => Play.Said(grid) == Play.Line("StartGame")));
        Assert.True(Play.Run(5f, () => Play.Said(grid).Any(char.IsDigit)));
    }
}
