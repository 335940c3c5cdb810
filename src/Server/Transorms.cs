using UnityEngine;

/// <summary>
/// Transform helpers. Kept outside any namespace so that scripts without `using Server`, such as
/// the lobby, see them too.
/// </summary>
public static class Transorms
{
    /// <summary>
    /// Destroys every child of the transform; immediate removes them at once instead of at the end
    /// of the frame.
    /// </summary>
    public static void DestroyChildren(this Transform transform, bool immediate = false)
    {
        for (var i = transform.childCount - 1; i >= 0; i--)
        {
            if (immediate) Object.DestroyImmediate(transform.GetChild(i).gameObject);
            else Object.Destroy(transform.GetChild(i).gameObject);
        }
    }
}
