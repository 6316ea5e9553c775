namespace LevelEditor
{
    /// <summary>
    /// Modifier buttons, read by name as Rewired actions.
    /// </summary>
    public enum ModifierInputAction
    {
        ButtonModifier,
        CameraModifier,
    }
}
