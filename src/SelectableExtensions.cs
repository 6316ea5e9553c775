/*
 * Re-links one direction of a selectable's UI navigation to another selectable.
 */
using UnityEngine;
using UnityEngine.UI;

public static class SelectableExtensions
{
    public static void SetNavigation(
        this Selectable source, 
        NavigationDirection direction, 
        Selectable item)
    {
        // navigation returns a struct copy, so the change only takes effect through the assignment
        // back at the end. Direction values other than the four listed leave the links unchanged.
        var nav = source.navigation;
        switch (direction)
        {
            case NavigationDirection.Down:
                nav.selectOnDown = item;
                break;
            case NavigationDirection.Left:
                nav.selectOnLeft = item;
                break;
            case NavigationDirection.Right:
                nav.selectOnRight = item;
                break;
            case NavigationDirection.Up:
                nav.selectOnUp = item;
                break;
        }
        source.navigation = nav;
    }
}
