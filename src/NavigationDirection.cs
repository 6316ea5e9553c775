/// <summary>
/// A navigation direction. The order matters: Scroller takes Down as Up + 1.
/// </summary>
public enum NavigationDirection
{
    Up,
    Down,
    Left,
    Right,
}
