/*
 * Keeps hit points within 0 to maxHp and redraws the heart bar after each change; damage down to 0
 * starts a coroutine that hands the character to the scene's GridManager, waits out its death
 * display, then heals fully.
 */
using UnityEngine;
using System.Collections;

public class PlayerHealth : MonoBehaviour
{
    [Header("Здоровье")]
    public int maxHp = 3;
    public int currentHp = 3;

    [Header("UI")]
    public UIHealthBar healthBar;

    public void Heal(int amount)
    {
        currentHp = Mathf.Min(maxHp, currentHp + amount);
        if (healthBar != null) healthBar.SetupHearts(currentHp, maxHp);
    }

    public void TakeDamage(int amount)
    {
        currentHp = Mathf.Max(0, currentHp - amount);
        if (healthBar != null) healthBar.SetupHearts(currentHp, maxHp);
        if (currentHp == 0) StartCoroutine(RespawnRoutine());
    }

    private IEnumerator RespawnRoutine()
    {
        // GridManager sends the character back and shows the death; the hearts refill once it is over.
        GridManager grid = Object.FindObjectOfType<GridManager>();
        if (grid != null) grid.TeleportToStart(GetComponent<PlayerController>());
        while (grid != null && grid.isWaitingForDeathDisplay) yield return null;
        Heal(maxHp);
    }
}
