using UnityEngine;

public static class RectTransformExtensions
{
    /// <summary>
    /// A new child GameObject with a RectTransform under this one, at its local origin.
    /// </summary>
    public static GameObject AddChild(this RectTransform parent, string name)
    {
        var child = new GameObject(name);
        var rectTransform = child.AddComponent<RectTransform>();
        rectTransform.SetParent(parent, false);
        rectTransform.localScale = Vector3.one;
        return child;
    }

    /// <summary>
    /// Stretches to fill the parent exactly.
    /// </summary>
    public static void FitParent(this RectTransform rectTransform)
    {
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.offsetMin = Vector2.zero;
        rectTransform.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// The rect in screen pixels, through the canvas's camera unless it is an overlay canvas.
    /// </summary>
    public static Rect GetScreenRect(this RectTransform rectTransform, Canvas canvas)
    {
        var corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        Camera cam = canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
        Vector2 min = RectTransformUtility.WorldToScreenPoint(cam, corners[0]);
        Vector2 max = RectTransformUtility.WorldToScreenPoint(cam, corners[2]);
        return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
    }
}
