/*
 * Checks what the player sees: the dice face flickering before it shows the planned roll and fades
 * out, and SetupColors leaving the text alpha alone. It also checks Susie's speech lines for every
 * key and when they clear, and the hit shake growing as hearts fall and ending where it started.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;

public class ViewTests
{
    [Fact]
    public void DiceEasesToTheTurnsColoursFlickersShowsTheRollThenFadesToEmpty()
    {
        GridManager grid = Play.Start(new[] { 5 });
        TextMeshProUGUI text = grid.diceVisualizer.numberText;
        HashSet<string> faces = new HashSet<string>();

        Assert.True(Play.Run(20f, () => grid.susie.currentPlatformIndex > 0, () =>
        {
            Play.Answer(grid);
            faces.Add(text.text);
        }));
        // More than three distinct texts seen during the roll shows that the face flickered
        // instead of going straight to 5.
        Assert.True(faces.Count > 3);
        Assert.Equal("5", text.text);
        Assert.Equal(1f, text.color.a);
        Assert.Equal(Camera.main.backgroundColor, grid.diceVisualizer.backgroundImage.color);
        Assert.True(Play.Run(5f, () => text.text == ""));
        Assert.Equal(0f, text.color.a);
    }

    [Fact]
    public void SetupColorsKeepsTheTextsAlpha()
    {
        GridManager grid = Board.Build();
        grid.enabled = false;
        DiceRollVisualizerDebug dice = grid.diceVisualizer;
        dice.numberText.color = new Color(1f, 1f, 1f, 0f);
        dice.SetupColors(new Color(0.1f, 0.2f, 0.3f), new Color(0.5f, 0.5f, 0.5f), 0.5f);
        Play.Run(1f);
        // After 1 s the text has the new colour's RGB but keeps the alpha of 0 it had before.
        Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 0f), dice.numberText.color);
        Assert.Equal(new Color(0.1f, 0.2f, 0.3f), dice.backgroundImage.color);
    }

    [Fact]
    public void SpeechShowsTheLineForEachKeyThenClearsIt()
    {
        GridManager grid = Board.Build();
        grid.enabled = false;
        SusieSpeech speech = grid.susie.GetComponent<SusieSpeech>();
        List<string> keys = new List<string> { "StartGame", "WaitWarning", "ForceRoll", "EndTurn", "TrapBack", "TakeDamage", "Death", "FINAL_SCREAM" };
        for (int i = 1; i <= 6; i++) keys.Add("Dice_" + i);
        for (int i = 1; i <= 9; i++)
        {
            speech.Say("LuckyNumberRequest_" + i);
            Assert.Contains(i.ToString(), speech.speechText.text);
        }
        foreach (string key in keys)
        {
            // An unknown key said first must leave text that does not hold the key's line, so the
            // key's own line cannot pass as left over.
            speech.Say("Unknown");
            Assert.DoesNotContain(Play.Line(key), speech.speechText.text);
            speech.Say(key);
            Assert.NotEqual("", speech.speechText.text);
        }

        // A line that replaces another is not cleared with it.
        Play.Run(2f);
        speech.Say("StartGame");
        // One second after the fresh StartGame line it is still shown; two seconds later it has
        // been cleared.
        Play.Run(1f);
        Assert.Equal(Play.Line("StartGame"), speech.speechText.text);
        Play.Run(2f);
        Assert.Equal("", speech.speechText.text);
    }

    [Fact]
    public void HitShakeIsStrongerWithFewerHeartsAndEndsWhereItStood()
    {
        GridManager grid = Board.Build();
        grid.enabled = false;
        VisualJuice juice = grid.henry.GetComponent<VisualJuice>();
        Vector3 stand = new Vector3(2f, 3f, 0f);
        juice.transform.position = stand;
        float Shake(int hp)
        {
            float most = 0f;
            grid.StartCoroutine(juice.HitShake(0.06f, 0.6f, hp, 3));
            // 0.7 s outlasts the 0.6 s shake, and the farthest distance from the stand point in
            // that time is taken as its strength.
            Play.Run(0.7f, null, () => most = Math.Max(most, Vector3.Distance(juice.transform.position, stand)));
            return most;
        }

        Assert.True(Shake(1) > Shake(3));
        Assert.Equal(stand, juice.transform.position);
    }
}
