/*
 * Returns a copy of a UI Navigation with one directional link replaced.
 */
using UnityEngine;
using UnityEngine.UI;

public static class NavigationExtension {

    /// <summary>
    /// Navigation is a struct, so source is a copy and the caller must assign the result back. The
    /// default null item clears that link, and any other direction value changes nothing.
    /// </summary>
    public static Navigation GetModifiedNavigation(
        this Navigation source, 
        NavigationDirection direction, 
        Selectable item = null)
    {
        switch (direction)
        {
            case NavigationDirection.Down:
                source.selectOnDown = item;
                break;
            case NavigationDirection.Left:
                source.selectOnLeft = item;
                break;
            case NavigationDirection.Right:
                source.selectOnRight = item;
                break;
            case NavigationDirection.Up:
                source.selectOnUp = item;
                break;
        }

        return source;
    }
}
