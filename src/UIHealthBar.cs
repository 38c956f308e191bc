using UnityEngine;
using UnityEngine.UI;

public class UIHealthBar : MonoBehaviour
{
    [Header("Сердечки")]
    public Image[] hearts;

    [Header("Подсветка хода")]
    public float inactiveAlpha = 0.4f;

    public void SetupHearts(int current, int max)
    {
        for (int i = 0; i < hearts.Length; i++)
        {
            hearts[i].gameObject.SetActive(i < max);
            // A full heart is filled, an empty one stays as an outline.
            hearts[i].fillAmount = (i < current) ? 1f : 0f;
        }
    }

    public void SetActiveState(bool isActive)
    {
        // The bar of the character whose turn it is shows fully, the others are dimmed.
        foreach (Image heart in hearts)
        {
            Color c = heart.color;
            c.a = isActive ? 1f : inactiveAlpha;
            heart.color = c;
        }
    }
}
