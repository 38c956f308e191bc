/*
 * Holds just the index of the route tile a character stands on.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    [Header("Маршрут")]
    public int currentPlatformIndex = 0;
}
