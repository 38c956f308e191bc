using UnityEngine;
using System.Collections;

public class VisualJuice : MonoBehaviour
{
    public IEnumerator HitShake(float magnitude, float duration, int currentHp, int maxHp)
    {
        Vector3 origin = transform.position;
        // The fewer hearts are left, the stronger the shake: up to twice the magnitude at 0.
        float strength = magnitude * (2f - (float)currentHp / maxHp);
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            transform.position = origin + (Vector3)Random.insideUnitCircle * strength;
            yield return null;
        }

        // The character ends exactly where it stood, since GridManager moves it from there.
        transform.position = origin;
    }
}
