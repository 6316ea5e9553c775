namespace LevelEditor
{
    /// <summary>
    /// What a pointer button does on a grid. The first values follow the pointer button index
    /// (0 left, 1 right); the button modifier adds 2 to them. The names are Rewired action names.
    /// </summary>
    public enum GridInputAction
    {
        Paint,
        OpenParameterPanel,
        Remove,
        Copy,
        None,
        // A plain left click on a palette entry picks it.
        ChangeCurrentPaletteItem = Paint,
    }
}
