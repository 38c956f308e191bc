using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;

/// <summary>
/// Shows a dice roll in a TextMeshPro label: flickering fake faces, the final value, then a fade
/// that empties the text.
/// </summary>
public class DiceRollVisualizerDebug : MonoBehaviour 
{
    public Image backgroundImage;
    public TextMeshProUGUI numberText;

    // Переменные для корутин, чтобы можно было управлять анимацией
    private Coroutine colorCoroutine;
    private Coroutine fadeCoroutine;

    // Плавно переключает цвет фона и текста
    public void SetupColors(Color bg, Color txt, float duration)
    {
        // Stopping the previous lerp keeps two coroutines from fighting over the same colours.
        if (colorCoroutine != null) StopCoroutine(colorCoroutine);
        colorCoroutine = StartCoroutine(LerpColors(bg, txt, duration));
    }

    private System.Collections.IEnumerator LerpColors(Color targetBG, Color targetTxt, float duration)
    {
        Color startBG = backgroundImage.color;
        Color startTxt = numberText.color;
        float elapsed = 0;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // duration 0 or less skips the loop and jumps straight to the final colours.
            float t = elapsed / duration;

            // Интерполируем цвет фона
            backgroundImage.color = Color.Lerp(startBG, targetBG, t);
            
            // Берем ТЕКУЩУЮ альфу текста (которая может быть 0 после очистки)
            // Берем новый цвет RGB (targetTxt), но НАКЛАДЫВАЕМ текущую Alpha
            float currentAlpha = numberText.color.a;
            Color newTxtColor = Color.Lerp(startTxt, targetTxt, t); // Это RGB
            // Alpha is owned by RollAnimation and the fade, so the colour lerp must not overwrite
            // it.
            newTxtColor.a = currentAlpha; // Тут мы сохраняем альфу (0 или 1)
            
            numberText.color = newTxtColor;

            yield return null;
        }

        // Финальное значение цвета фона
        backgroundImage.color = targetBG;
        
        // Финальное значение цвета текста + сохранение альфы
        Color finalTxt = targetTxt;
        finalTxt.a = numberText.color.a; // Берем текущую альфу
        numberText.color = finalTxt;
    }

    public System.Collections.IEnumerator RollAnimation(int finalResult)
    {
        // Если идет анимация затухания от прошлого раза - стоп, мы снова начинаем
        if (fadeCoroutine != null) StopCoroutine(fadeCoroutine);

        // Возвращаем видимость числу (если оно было прозрачным)
        Color visibleColor = numberText.color;
        visibleColor.a = 1f;
        numberText.color = visibleColor;

        float duration = 1.2f;
        float elapsed = 0f;
        float lastTick = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;

            // Замедляем смену чисел к концу
            float currentInterval = Mathf.Lerp(0.05f, 0.2f, t);

            // The interval grows from 0.05 to 0.2 seconds, so the faces change about 20 times a
            // second at first and about 5 at the end.
            if (elapsed - lastTick > currentInterval)
            {
                int fakeNumber = UnityEngine.Random.Range(1, 7);
                numberText.text = fakeNumber.ToString();
                
                // Визуальные эффекты во время тряски (масштаб)
                float fakeScale = 0.8f + (fakeNumber * 0.15f);
                numberText.rectTransform.localScale = new Vector3(fakeScale, fakeScale, 1f);

                lastTick = elapsed;
            }

            // Легкое пульсирование
            float shakeScale = Mathf.Lerp(1.0f, 1.05f, Mathf.PingPong(elapsed * 4f, 1f));
            transform.localScale = new Vector3(shakeScale, shakeScale, 1f);

            yield return null;
        }

        // Финальный результат
        numberText.text = finalResult.ToString();
        // The final face is drawn larger than the fake ones: a 6 gives 1.9, against 1.7 during the
        // flicker.
        float finalScale = 1.0f + (finalResult * 0.15f);
        numberText.rectTransform.localScale = new Vector3(finalScale, finalScale, 1f);
        // Resets the pulse so the panel never ends slightly enlarged.
        transform.localScale = Vector3.one;

        // Ждем паузу ~0.8 сек для понимания, сколько выпало
        yield return new WaitForSeconds(0.8f);
    }

    // Плавно скрывает число перед ходом следующего игрока
    public void ClearForNextPlayer(float duration)
    {
        if (fadeCoroutine != null) StopCoroutine(fadeCoroutine);
        fadeCoroutine = StartCoroutine(FadeAlphaRoutine(duration));
    }

    private System.Collections.IEnumerator FadeAlphaRoutine(float duration)
    {
        // Fades from whatever alpha is current, so a fade started mid-roll still ends at 0.
        float startAlpha = numberText.color.a;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;

            Color c = numberText.color;
            c.a = Mathf.Lerp(startAlpha, 0f, t);
            numberText.color = c;

            yield return null;
        }

        // В конце очищаем текст
        numberText.text = "";
        // Text is only cleared when the fade runs to the end; a stopped fade leaves the number in
        // place.
        fadeCoroutine = null;
    }
}
