using UnityEngine;
using Unity.Cinemachine;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem;

/// <summary>
/// Drives the ortho size of the CinemachineCamera on the same object toward a target set by the
/// wheel or by SetZoom; a smaller size means a closer view.
/// </summary>
public class CameraController : MonoBehaviour
{
    public float minZoom = 0.45f;
    public float maxZoom = 0.81f; 
    public float zoomSpeed = 0.05f;
    public float smoothSpeed = 5f;

    private CinemachineCamera vcam;
    private CinemachinePositionComposer composer;
    private float targetOrthoSize;

    void Awake()
    {
        vcam = GetComponent<CinemachineCamera>();
        composer = GetComponent<CinemachinePositionComposer>();

        if (vcam != null)
        {
            // Starting the target at the current lens size keeps the first frames from lerping
            // toward zero.
            targetOrthoSize = vcam.Lens.OrthographicSize;
            
            // Устанавливаем начальное плавное демпфирование (1.5f)
            if (composer != null)
            {
                composer.Damping.x = 1.5f;
                composer.Damping.y = 1.5f;
            }
        }
    }

    void Update()
    {
        HandleZoomInput();
        if (vcam != null) SmoothZoomToTarget();
    }

    private void HandleZoomInput()
    {
        if (Mouse.current == null) return;
        float scroll = Mouse.current.scroll.y.value;
        if (Mathf.Abs(scroll) > 0.1f)
        {
            // Only the sign of the scroll is used, so each frame with wheel input moves the target
            // by exactly zoomSpeed; scrolling up shrinks the size, e.g. 0.81 to 0.76.
            targetOrthoSize = Mathf.Clamp(targetOrthoSize + (Mathf.Sign(-scroll) * zoomSpeed), minZoom, maxZoom);
        }
    }

    private void SmoothZoomToTarget()
    {
        LensSettings lens = vcam.Lens;
        // Frame-rate dependent lerp: at 60 fps with smoothSpeed 5 each frame closes about 8% of
        // the remaining gap, so the size approaches the target but never lands on it exactly.
        lens.OrthographicSize = Mathf.Lerp(lens.OrthographicSize, targetOrthoSize, Time.deltaTime * smoothSpeed);
        vcam.Lens = lens;
    }

    public void SetTarget(Transform target)
    {
        if (vcam != null && target != null) vcam.Follow = target;
    }

    // Метод не обнуляет демпфирование
    public void SetTargetSmooth(Transform target, float dampingValue)
    {
        // Unlike Awake, this also sets the z damping, and the value stays until another call
        // changes it.
        if (vcam != null && composer != null && target != null)
        {
            vcam.Follow = target;
            composer.Damping.x = dampingValue;
            composer.Damping.y = dampingValue;
            composer.Damping.z = dampingValue;
        }
    }

    // Метод для принудительного сброса плавности (например, при смене хода)
    public void ResetDamping()
    {
        if (composer != null)
        {
            composer.Damping.x = 1f;
            composer.Damping.y = 1f;
            composer.Damping.z = 1f;
        }
    }

    public void SetZoom(bool isAction)
    {
        // True picks the close view (minZoom), false the wide view (maxZoom).
        targetOrthoSize = isAction ? minZoom : maxZoom;
    }

    public System.Collections.IEnumerator WaitForArrive()
    {
        // Returns at once when nothing is followed, so callers never wait on a missing target.
        if (vcam == null || vcam.Follow == null) yield break;
        float timeout = 3.0f; 
        float elapsed = 0f;
        while (elapsed < timeout)
        {
            // Gives up after 3 seconds of scaled time so a target the camera cannot reach within
            // 0.1 units never stalls the caller; with Time.timeScale at 0 the timeout never
            // advances. Only x and y count: the camera stays at its depth behind the target.
            if (vcam.Follow == null || Vector2.Distance(transform.position, vcam.Follow.position) < 0.1f) break;
            elapsed += Time.deltaTime;
            yield return null;
        }
    }

    public void DisableFollow()
    {
        if (vcam != null) vcam.Follow = null;
    }
}
