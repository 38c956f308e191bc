/*
 * Checks the camera rig on a built board: which transform the virtual camera follows, how far it
 * zooms, when the WaitForArrive coroutine finishes, and how the glitch shakes, shows strips and
 * plays sound before settling. It also covers when the random strip glitch first appears and how
 * the glitch sound loops. Most tests disable the GridManager and drive the camera and glitch
 * components by hand, stepping frames through Play.Run.
 */
using System.Collections;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CameraTests
{
    [Fact]
    public void ATurnClosesInOnTheActiveCharacterAndTheWheelZoomsWithinLimits()
    {
        GridManager grid = Play.Start();
        CameraController cam = grid.camController;
        CinemachineCamera vcam = cam.GetComponent<CinemachineCamera>();
        Play.Run(2f);
        Assert.Same(grid.susie.transform, vcam.Follow);
        Assert.Equal(1f, cam.GetComponent<CinemachinePositionComposer>().Damping.x);
        // The third argument compares to two decimal places; two seconds into Susie's first turn
        // the lens must have settled on minZoom.
        Assert.Equal(cam.minZoom, vcam.Lens.OrthographicSize, 2);

        // Each notch gets its own step, because the stub's scroll value is read only in the frame
        // it was fed. After twenty outward notches the size must end at maxZoom.
        for (int i = 0; i < 20; i++)
        {
            EngineLoop.Scroll(-1f);
            EngineLoop.Step(Play.Frame);
        }
        Play.Run(3f);
        Assert.Equal(cam.maxZoom, vcam.Lens.OrthographicSize, 2);

        cam.DisableFollow();
        Assert.Null(vcam.Follow);
    }

    [Fact]
    public void WaitForArriveReturnsAtOnceWithNothingFollowedOnArrivalAtTheTargetAndGivesUpAfter3s()
    {
        GridManager grid = Board.Build();
        grid.enabled = false;
        CameraController cam = grid.camController;
        float arrived = -1f;
        IEnumerator Wait()
        {
            yield return grid.StartCoroutine(cam.WaitForArrive());
            arrived = Time.time;
        }

        grid.StartCoroutine(Wait());
        EngineLoop.Step(Play.Frame);
        // With nothing followed, the wait ends in the first frame, so it records the time after
        // one step.
        Assert.Equal(Play.Frame, arrived);

        // The camera stays at its depth behind the target; arriving over it is enough.
        Transform near = new GameObject("Near").transform;
        near.position = new Vector3(1f, 0f, 0f);
        cam.SetTargetSmooth(near, 0f);
        grid.StartCoroutine(Wait());
        Assert.True(Play.Run(0.5f, () => arrived > Play.Frame));

        Transform far = new GameObject("Far Away").transform;
        far.position = new Vector3(100f, 0f, 0f);
        cam.SetTargetSmooth(far, 1000f);
        float start = Time.time;
        grid.StartCoroutine(Wait());
        // With damping 1000 the camera closes 1 - e^(-4.6 × 0.02 / 1000), about 0.009%, of the gap
        // each frame. That is roughly 1.4% of the 99-unit gap in 3 s, so this wait can only end by
        // giving up; arrived > 1 skips the times left by the earlier waits.
        Assert.True(Play.Run(5f, () => arrived > 1f));
        Assert.Equal(3f, arrived - start, 1);
    }

    [Fact]
    public void InstantGlitchShakesAndShowsStripsThenEasesBackToRest()
    {
        GridManager grid = Board.Build();
        grid.enabled = false;
        CameraGlitch glitch = grid.glitch;
        RawImage screen = glitch.glitchScreen;
        AudioSource sound = glitch.GetComponent<AudioSource>();
        Vector3 rest = glitch.transform.position;
        bool shown = false, shook = false, played = false;
        EngineLoop.Step(Play.Frame);

        // Adding 2 leaves the target at 1, not 2.
        glitch.AddGlitch(2f);
        Assert.Equal(1f, glitch.targetIntensity);
        glitch.InstantGlitch(1f);
        // Strip, shake and sound are brief, so each flag is OR-ed in every frame rather than
        // checked once at the end.
        Play.Run(0.3f, null, () =>
        {
            shown |= screen.texture != null && screen.color.a > 0f;
            shook |= glitch.transform.position != rest;
            played |= sound.isPlaying;
        });
        Assert.True(shown && shook && played);
        Assert.True(Play.Run(3f, () => glitch.currentIntensity == 0f && screen.color.a == 0f && !sound.isPlaying));
        Assert.Equal(rest, glitch.transform.position);
    }

    [Fact]
    public void ARandomStripGlitchComesAfter30To50s()
    {
        GridManager grid = Board.Build();
        grid.enabled = false;
        Play.Run(29.9f);
        Assert.Null(grid.glitch.glitchScreen.texture);
        Assert.True(Play.Run(20.2f, () => grid.glitch.glitchScreen.texture != null));
    }

    [Fact]
    public void TheGlitchSoundLoopsUntilStoppedAndTheFinalLoopStaysAtFullIntensity()
    {
        GridManager grid = Board.Build();
        grid.enabled = false;
        CameraGlitch glitch = grid.glitch;
        AudioSource sound = glitch.GetComponent<AudioSource>();
        EngineLoop.Step(Play.Frame);

        glitch.PlayGlitchSound();
        Assert.True(sound.loop && sound.isPlaying);
        glitch.StopGlitchSound();
        Assert.False(sound.isPlaying);

        glitch.StartFinalGlitchLoop();
        glitch.InstantGlitch(1f);
        Play.Run(3f);
        Assert.Equal(1f, glitch.currentIntensity);
        Assert.Equal(0f, glitch.targetIntensity);
    }
}
