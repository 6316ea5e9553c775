namespace LevelEditor
{
    /// <summary>
    /// Editor-wide actions, polled by name as Rewired actions.
    /// </summary>
    public enum GlobalInputAction
    {
        Undo,
        Redo,
        GridList,
        ToolList,
    }
}
