/*
 * Shakes this camera around its starting position and flashes screenshot strips over the screen
 * through a RawImage. AddGlitch and InstantGlitch raise targetIntensity, which decays to zero
 * while currentIntensity follows it, and currentIntensity sets both the shake and the overlay
 * opacity. A timer starts a short strip every 30 to 50 seconds. StartFinalGlitchLoop pins
 * intensity at 1 and chains strips with no end. activeGlitchCoroutines counts the strips that are
 * running, which caps the final loop and decides when the overlay may be hidden.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Производит глитч-эффект на основе снимков полос экрана.
/// </summary>
public class CameraGlitch : MonoBehaviour
{
    [Header("Настройки интенсивности")]
    public float currentIntensity = 0f; 
    public float targetIntensity = 0f;
    
    [Header("UI элементы")]
    public RawImage glitchScreen;       // Слой RawImage для глитча

    /// <summary>
    /// Each Update writes position from this value, so any other movement of this transform is
    /// overwritten while the component runs.
    /// </summary>
    private Vector3 originalCameraPos;
    private GridManager gridManager;
    private bool isFinalLoop = false;
    private float nextRandomGlitchTime;

    private void Start()
    {
        originalCameraPos = transform.position;
        // Слой должен быть прозрачным без активации глитча
        if (glitchScreen != null) glitchScreen.color = new Color(1, 1, 1, 0);
        gridManager = Object.FindObjectOfType<GridManager>();
        nextRandomGlitchTime = Time.time + Random.Range(30f, 50f);
    }

    private void Update()
    {
        // Если мы в тупике (финальный цикл), эффект вечный
        if (isFinalLoop)
        {
            currentIntensity = 1.0f;
            // This runs on top of PermanentGlitchRoutine: each frame it adds another 0.5 s strip
            // until 10 are registered.
            if (activeGlitchCoroutines.Count < 10) StartCoroutine(CaptureStrip(0.5f));
        }
        else
        {
            // Плавное затухание
            currentIntensity = Mathf.MoveTowards(currentIntensity, targetIntensity, Time.deltaTime * 2f);
            // currentIntensity moves 2 units per second and targetIntensity decays 1.5 per second,
            // so the 0.8 set by InstantGlitch reaches zero in about 0.53 s.
            targetIntensity = Mathf.MoveTowards(targetIntensity, 0, Time.deltaTime * 1.5f);

            // Случайный глитч по таймеру
            if (Time.time >= nextRandomGlitchTime)
            {
                StartCoroutine(CaptureStrip(0.15f));
                nextRandomGlitchTime = Time.time + Random.Range(30f, 50f);
            }
        }

        // Применение тряски камеры
        if (currentIntensity > 0.05f)
        {
            float shakeAmount = currentIntensity * 0.3f;
            // The offset is in x and y only, up to 0.3 units at full intensity; z stays at its
            // original value.
            transform.position = originalCameraPos + (Vector3)Random.insideUnitCircle * shakeAmount;
        }
        else
        {
            transform.position = originalCameraPos;
            // Hiding the overlay waits until no strip is registered, so a strip that runs at low
            // intensity is not cut short.
            if (activeGlitchCoroutines.Count == 0 && glitchScreen != null)
                glitchScreen.color = new Color(1, 1, 1, 0);
        }
    }

    public void InstantGlitch(float durationMultiplier)
    {
        if (isFinalLoop) return;
        targetIntensity = 0.8f; 
        // The base length is 0.3 s, so a multiplier of 2 gives 0.6 s.
        StartCoroutine(CaptureStrip(0.3f * durationMultiplier));
    }

    public void AddGlitch(float amount)
    {
        targetIntensity = Mathf.Clamp(targetIntensity + amount, 0f, 1f);
    }

    #region FinalSequence

    public void StartFinalGlitchLoop()
    {
        isFinalLoop = true;
        StartCoroutine(PermanentGlitchRoutine());
    }

    private IEnumerator PermanentGlitchRoutine()
    {
        while (true)
        {
            // Each strip finishes before the 0.02 s pause, and nothing stops this loop.
            yield return StartCoroutine(CaptureStrip(Random.Range(0.05f, 0.15f)));
            yield return new WaitForSeconds(0.02f);
        }
    }

    #endregion

    public IEnumerator CaptureStrip(float duration)
    {
        // One null entry per running strip: Count is the number of active strips, and Remove(null)
        // at the end takes away one entry.
        activeGlitchCoroutines.Add(null); // Регистрация глитча

        float timer = 0f;
        // Звук глитча со случайной высотой тона
        AudioSource audio = GetComponent<AudioSource>();
        if (audio != null) { audio.pitch = Random.Range(0.8f, 1.2f); audio.Play(); }

        while (timer < duration)
        {
            // ReadPixels copies the rendered frame, so it must run after rendering completes.
            yield return new WaitForEndOfFrame();

            if (glitchScreen != null)
            {
                // 1. Полоса случайной высоты (от 50 пикселей до высоты экрана)
                int stripHeight = Random.Range(50, Screen.height);
                Texture2D strip = new Texture2D(Screen.width, stripHeight, TextureFormat.RGB24, false);
                    
                // The vertical offset keeps the strip inside the screen for any height that was
                // drawn.
                strip.ReadPixels(new Rect(0, Random.Range(0, Screen.height - stripHeight), Screen.width, stripHeight), 0, 0);
                strip.Apply();

                glitchScreen.texture = strip;
                    
                // 2. Непрозрачность зависит от интенсивности (не меньше 0.4)
                // currentIntensity может быть 0.2 при случайном глитче, поэтому скриншот будет виден лишь частично
                glitchScreen.color = new Color(1, 1, 1, Mathf.Clamp(currentIntensity + 0.4f, 0.4f, 1f));

                // 3. Радикальные искажения геометрии
                glitchScreen.rectTransform.localScale = new Vector3(1f, Random.Range(0.8f, 1.2f), 1f);
                glitchScreen.rectTransform.anchoredPosition = new Vector2(Random.Range(-10, 10), Random.Range(-10, 10));

                // The timer counts only these waits, so a 0.15 s strip shows 4 to 8 flashes.
                float waitTime = Random.Range(0.02f, 0.04f); 
                yield return new WaitForSeconds(waitTime);
                    
                timer += waitTime;

                // 4. Резкий сброс
                glitchScreen.color = new Color(1, 1, 1, 0);
                // Each texture is destroyed after its flash, so textures do not pile up across
                // frames.
                Destroy(strip);
            }
            else
            {
                // Если нет UI, просто ждем завершения
                timer += 0.1f;
                yield return new WaitForSeconds(0.1f);
            }
        }

        if (audio != null) audio.Stop();
        activeGlitchCoroutines.Remove(null);
    }

    private List<Coroutine> activeGlitchCoroutines = new List<Coroutine>();

    public void PlayGlitchSound()
    {
        AudioSource audio = GetComponent<AudioSource>();
        // The loop flag stays set afterwards, so sounds that CaptureStrip plays later also loop
        // until they are stopped.
        if (audio != null) { audio.loop = true; audio.Play(); }
    }

    public void StopGlitchSound()
    {
        AudioSource audio = GetComponent<AudioSource>();
        if (audio != null) audio.Stop();
    }
}
