/*
 * Shows one line at a time on a text label, picked by key from a fixed table, and blanks the label
 * showTime seconds after the latest Say; RageLevel is only stored here for other code to read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;

public class SusieSpeech : MonoBehaviour
{
    [Header("Реплики")]
    public TextMeshProUGUI speechText;
    /// <summary>
    /// Counted with WaitForSeconds, so it follows scaled game time.
    /// </summary>
    public float showTime = 2.5f;

    [Header("Ярость")]
    public int RageLevel = 0;

    private Coroutine clearCoroutine;

    /// <summary>
    /// Keys are matched exactly and case-sensitively; numbered keys carry their number as a suffix,
    /// as in Dice_4.
    /// </summary>
    private Dictionary<string, string> lines = new Dictionary<string, string>
    {
        { "StartGame", "Ну что, мальчики, наперегонки?" },
        { "LuckyNumberRequest_1", "Загадываю единицу. Жми 1!" },
        { "LuckyNumberRequest_2", "Двойка, я чувствую. Жми 2!" },
        { "LuckyNumberRequest_3", "Три - моё число. Жми 3!" },
        { "LuckyNumberRequest_4", "Пусть будет четыре. Жми 4!" },
        { "LuckyNumberRequest_5", "Пятёрка, не подведи. Жми 5!" },
        { "LuckyNumberRequest_6", "Шесть! Жми 6!" },
        { "LuckyNumberRequest_7", "Семь, на удачу. Жми 7!" },
        { "LuckyNumberRequest_8", "Восемь... Жми 8!" },
        { "LuckyNumberRequest_9", "Девять, ну же. Жми 9!" },
        { "WaitWarning", "Эй... ты ещё здесь?" },
        { "ForceRoll", "Не хочешь - брошу сама." },
        { "Dice_1", "Одна клетка. Серьёзно?" },
        { "Dice_2", "Всего две..." },
        { "Dice_3", "Три. Сойдёт." },
        { "Dice_4", "Четыре! Уже лучше." },
        { "Dice_5", "Пять! Догоняю!" },
        { "Dice_6", "Шесть! Держитесь!" },
        { "EndTurn", "Твой ход." },
        { "TrapBack", "Ай! Назад?!" },
        { "TakeDamage", "Больно же!" },
        { "Death", "Нет... только не снова." },
        { "FINAL_SCREAM", "ХВАТИТ! ВЫПУСТИ МЕНЯ!" }
    };

    public void Say(string key)
    {
        // An unknown key shows nothing.
        if (speechText == null || !lines.ContainsKey(key)) return;
        speechText.text = lines[key];

        // A new line replaces the old one and its clearing.
        if (clearCoroutine != null) StopCoroutine(clearCoroutine);
        // The handle is kept so that a later Say can stop this timer before it blanks the newer
        // line.
        clearCoroutine = StartCoroutine(ClearAfter(showTime));
    }

    private IEnumerator ClearAfter(float delay)
    {
        yield return new WaitForSeconds(delay);
        speechText.text = "";
        // Resetting the handle keeps the next Say from stopping a routine that has already
        // finished.
        clearCoroutine = null;
    }

    public void SetRage(int level)
    {
        RageLevel = level;
    }
}
