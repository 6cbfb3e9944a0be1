using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A screen-space marker, child of a screen canvas, that stands over its target and stays on
/// screen when the target is off it or behind the camera.
/// </summary>
public class TargetIndicator : MonoBehaviour
{
    GameObject target;
    Camera targetCamera;
    Vector3 offset;

    public void InitializeIndicator(GameObject target, Camera camera, Canvas canvas, Vector3 offset, Color color, Sprite sprite)
    {
        this.target = target;
        targetCamera = camera;
        this.offset = offset;
        Image image = GetComponent<Image>();
        image.color = color;
        if (sprite != null) image.sprite = sprite;
        UpdateIndicator();
    }

    public void UpdateIndicator()
    {
        if (target == null) return;
        Vector3 point = targetCamera.WorldToScreenPoint(target.transform.position + offset);
        if (point.z < 0)
        {
            // Behind the camera the projection is mirrored through the centre: flip it back and
            // push it out to the screen edge.
            Vector3 center = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
            Vector3 direction = center - new Vector3(point.x, point.y, 0);
            if (direction == Vector3.zero) direction = Vector3.down;
            point = center + direction / Mathf.Max(Mathf.Abs(direction.x) / center.x, Mathf.Abs(direction.y) / center.y);
        }
        transform.position = new Vector3(Mathf.Clamp(point.x, 0, Screen.width), Mathf.Clamp(point.y, 0, Screen.height), 0);
    }
}
