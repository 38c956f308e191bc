using System;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The stand-in's world is shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the example's board through the stand-in's frame loop, as the host does.
/// </summary>
public static class Play
{
    public const float Frame = 0.02f;

    // Builds the board and runs the countdown up to Susie's first turn; the plans given are
    // followed exactly.
    public static GridManager Start(int[] susie = null, int[] henry = null, int[] steg = null)
    {
        GridManager grid = Board.Build();
        grid.sequencer.spread = 0;
        grid.sequencer.susiePlan = susie ?? grid.sequencer.susiePlan;
        grid.sequencer.henryPlan = henry ?? grid.sequencer.henryPlan;
        grid.sequencer.stegPlan = steg ?? grid.sequencer.stegPlan;
        Run(3.5f);
        return grid;
    }

    // Runs frames for at most the given seconds, until the condition holds; true if it did.
    public static bool Run(float seconds, Func<bool> until = null, Action eachFrame = null)
    {
        for (float t = 0f; t < seconds; t += Frame)
        {
            if (until != null && until()) return true;
            eachFrame?.Invoke();
            EngineLoop.Step(Frame);
        }
        return until != null && until();
    }

    public static string Said(GridManager grid)
    {
        return grid.susie.GetComponent<SusieSpeech>().speechText.text;
    }

    // Presses the digit Susie names, as a player would.
    public static void Answer(GridManager grid)
    {
        char digit = Said(grid).FirstOrDefault(char.IsDigit);
        if (digit != '\0') EngineLoop.PressKey(Key.Digit1 + (digit - '1'));
    }

    public static bool Active(UIHealthBar bar)
    {
        return bar.hearts[0].color.a == 1f;
    }

    public static int Hearts(PlayerController p)
    {
        return p.GetComponent<PlayerHealth>().healthBar.hearts.Count(h => h.gameObject.activeSelf && h.fillAmount > 0f);
    }

    // Runs until the character's turn has come and gone, answering Susie's number on the way.
    public static void Turn(GridManager grid, UIHealthBar bar, Action eachFrame = null)
    {
        Assert.True(Run(60f, () => Active(bar), () => Answer(grid)));
        Assert.True(Run(60f, () => !Active(bar), () => { Answer(grid); eachFrame?.Invoke(); }));
    }

    // The line Susie shows for a key.
    public static string Line(string key)
    {
        SusieSpeech probe = new GameObject("Probe").AddComponent<SusieSpeech>();
        probe.speechText = new GameObject("Probe Text").AddComponent<TMPro.TextMeshProUGUI>();
        probe.Say(key);
        return probe.speechText.text;
    }

    // The names of the objects standing on a character's route tile.
    public static string[] At(GridManager grid, int row, int index)
    {
        Vector3 center = grid.roadTilemap.GetCellCenterWorld(new Vector3Int(index, row, 0));
        return Physics2D.OverlapCircleAll(center, 0.01f).Select(c => c.gameObject.name).ToArray();
    }
}
