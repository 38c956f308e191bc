/*
 * Checks what moving along a route does: the jump arc, the light left on each tile, and stopping
 * at the route's last index. It also covers the effects of traps, hearts, checkpoints and spikes,
 * and where each character respawns after losing all hearts. Plans fix every roll, and start
 * indices are set directly so that landings fall on known tiles.
 */
using System;
using Unity.Cinemachine;
using UnityEngine;
using Xunit;

public class MoveTests
{
    [Fact]
    public void MovingJumpsAndLightsEachTileRecordsSusiesCheckpointAndStopsAtTheRouteEnd()
    {
        GridManager grid = Play.Start(new[] { 4 }, new[] { 5 });
        grid.susie.currentPlatformIndex = 25;
        grid.henry.currentPlatformIndex = 77;
        float top = 0f;

        // Susie rests at y 0.5 on row 0, so a peak above 0.9 means the jump rose at least 0.4 over
        // the tile centre.
        Play.Turn(grid, grid.susieUI, () => top = Math.Max(top, grid.susie.transform.position.y));
        Assert.Equal(29, grid.susie.currentPlatformIndex);
        Assert.True(top > 0.9f);
        for (int i = 26; i <= 29; i++) Assert.Contains("SusieLight(Clone)", Play.At(grid, 0, i));
        Play.Turn(grid, grid.henryUI);
        // A roll of 5 from 77 must leave Henry on the route's last index.
        Assert.Equal(Board.RouteLength - 1, grid.henry.currentPlatformIndex);

        // She passed 27, so she respawns there.
        grid.susie.GetComponent<PlayerHealth>().TakeDamage(3);
        Assert.Equal(27, grid.susie.currentPlatformIndex);
    }

    [Fact]
    public void LandingOnTrapHeartCheckpointAndSpikes()
    {
        GridManager grid = Play.Start(new[] { 2, 1 }, new[] { 2, 2 }, new[] { 2, 1 });
        grid.susie.currentPlatformIndex = 7;
        grid.henry.currentPlatformIndex = 4;
        grid.henry.GetComponent<PlayerHealth>().currentHp = 2;
        grid.steg.currentPlatformIndex = 25;
        grid.steg.GetComponent<PlayerHealth>().currentHp = 1;
        Animator trap = Physics2D.OverlapCircleAll(grid.roadTilemap.GetCellCenterWorld(new Vector3Int(9, 0, 0)), 0.01f)[0].GetComponentInChildren<Animator>();
        float glitch = 0f;
        bool trapLine = false;

        // Susie: the trap at 9 plays and sends her back 3, onto the heart at 6.
        Play.Turn(grid, grid.susieUI, () =>
        {
            // Only the peak target intensity is kept, since it may ease back before the turn ends.
            glitch = Math.Max(glitch, grid.glitch.targetIntensity);
            trapLine |= Play.Said(grid) == Play.Line("TrapBack");
        });
        Assert.True(trap.enabled);
        Assert.True(glitch >= 0.8f && trapLine);
        Assert.Equal(6, grid.susie.currentPlatformIndex);
        // The heart at 6 is taken on landing, so nothing stands on Susie's cell 6 afterwards.
        Assert.Empty(Play.At(grid, 0, 6));

        // Henry: the heart at 6 gives +1 and is gone.
        Play.Turn(grid, grid.henryUI);
        // From 4, the roll of 2 puts Henry on 6, and his 2 hearts become 3.
        Assert.Equal(3, Play.Hearts(grid.henry));
        Assert.DoesNotContain("HenryHeart", Play.At(grid, 3, 6));

        // Steg: the checkpoint at 27 heals to full.
        Play.Turn(grid, grid.stegUI);
        // From 25, the roll of 2 lands Steg on 27, lifting his 1 heart to 3.
        Assert.Equal(27, grid.steg.currentPlatformIndex);
        Assert.Equal(3, grid.steg.GetComponent<PlayerHealth>().currentHp);

        // Henry: the spikes at 3 take a heart and push him on to 4.
        grid.henry.currentPlatformIndex = 1;
        // This is Henry's second roll of 2, so from 1 he lands on the spikes at 3. Susie's second
        // roll is answered while waiting for his turn.
        Play.Turn(grid, grid.henryUI);
        Assert.Equal(2, Play.Hearts(grid.henry));
        Assert.Equal(4, grid.henry.currentPlatformIndex);
        Assert.Equal(grid.roadTilemap.GetCellCenterWorld(new Vector3Int(4, 3, 0)), grid.henry.transform.position);
    }

    [Fact]
    public void DeathSendsBackToTheCheckpointWithLightsOffThenRefillsTheHearts()
    {
        GridManager grid = Play.Start(henry: new[] { 2 });
        grid.henry.currentPlatformIndex = 31;
        grid.henry.GetComponent<PlayerHealth>().currentHp = 1;
        CinemachineCamera vcam = grid.camController.GetComponent<CinemachineCamera>();

        // Henry's roll of 2 from 31 costs his last heart, and the run stops once he is back on 27.
        Assert.True(Play.Run(60f, () => grid.henry.currentPlatformIndex == 27, () => Play.Answer(grid)));
        Assert.Equal(0, Play.Hearts(grid.henry));
        // Cell 32, which he passed and lit, is dark again.
        Assert.Empty(Play.At(grid, 3, 32));
        Assert.Contains("HenryLight(Clone)", Play.At(grid, 3, 27));
        Assert.Same(grid.henry.transform, vcam.Follow);
        Assert.Equal(1.5f, grid.camController.GetComponent<CinemachinePositionComposer>().Damping.z);
        Play.Run(2f);
        Assert.Equal(grid.camController.minZoom, vcam.Lens.OrthographicSize, 2);

        // The hearts are back to 3 by the time Steg's bar lights.
        Assert.True(Play.Run(10f, () => Play.Active(grid.stegUI)));
        Assert.Equal(3, Play.Hearts(grid.henry));
        Assert.Equal(27, grid.henry.currentPlatformIndex);
    }

    [Fact]
    public void SusieRespawnsAtHerLastCheckpointOthersAtTheirIndexRoundedDownTo27()
    {
        GridManager grid = Play.Start();
        grid.susie.currentPlatformIndex = 30;
        grid.henry.currentPlatformIndex = 40;
        grid.susie.GetComponent<PlayerHealth>().TakeDamage(3);
        grid.henry.GetComponent<PlayerHealth>().TakeDamage(3);
        // Susie passed no checkpoint in this test, so she goes back to 0, while Henry's 40 becomes
        // 27.
        Assert.Equal(0, grid.susie.currentPlatformIndex);
        Assert.Equal(27, grid.henry.currentPlatformIndex);
        Assert.Equal(Play.Line("Death"), Play.Said(grid));
    }
}
