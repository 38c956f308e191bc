using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.InputSystem;
using Unity.Cinemachine;

/// <summary>
/// Plays the host's part: builds the board, runs frames in real time until the game quits, turns
/// typed keys into input and prints what a screen would show.
/// </summary>
public static class Program
{
    public static void Main()
    {
        GridManager grid = Board.Build();
        SusieSpeech speech = grid.susie.GetComponent<SusieSpeech>();
        CinemachineCamera vcam = grid.camController.GetComponent<CinemachineCamera>();
        bool keys = !Console.IsInputRedirected;
        string shownLine = "", shownState = "";
        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;

        while (!EngineLoop.quitRequested)
        {
            while (keys && Console.KeyAvailable)
            {
                char c = Console.ReadKey(true).KeyChar;
                if (c >= '1' && c <= '9') EngineLoop.PressKey(Key.Digit1 + (c - '1'));
                if (c == '+') EngineLoop.Scroll(1f);
                if (c == '-') EngineLoop.Scroll(-1f);
            }

            double now = clock.Elapsed.TotalSeconds;
            EngineLoop.Step((float)(now - last));
            last = now;

            if (speech.speechText.text != shownLine && speech.speechText.text != "") Console.WriteLine("Susie: " + speech.speechText.text);
            shownLine = speech.speechText.text;

            // A status line whenever the round, the turn, a tile, hearts, rage or the zoom changes.
            string turn = grid.susieUI.hearts[0].color.a == 1f ? "Susie" : grid.henryUI.hearts[0].color.a == 1f ? "Henry" : "Steg";
            string state = $"round {grid.roundNumber} | turn {turn} | Susie {Place(grid.susie)} Henry {Place(grid.henry)} Steg {Place(grid.steg)} | rage {speech.RageLevel} | zoom {vcam.Lens.OrthographicSize:0.00}";
            if (state != shownState) Console.WriteLine($"{state} | dice '{grid.diceVisualizer.numberText.text}' | glitch {grid.glitch.currentIntensity:0.00}");
            shownState = state;

            Thread.Sleep(16);
        }
    }

    private static string Place(PlayerController p)
    {
        UIHealthBar bar = p.GetComponent<PlayerHealth>().healthBar;
        return $"tile {p.currentPlatformIndex} hearts {bar.hearts.Count(h => h.gameObject.activeSelf && h.fillAmount > 0f)}";
    }
}
