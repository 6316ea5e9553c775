/// <summary>
/// Undoable action with a name; CommandManager calls Execute once, then Undo and Redo while
/// stepping history.
/// </summary>
public abstract class Command
{
  private string m_CommandName;

  public string CommandName { get => m_CommandName; set => m_CommandName = value; }

  public abstract void Execute();

  public abstract void Undo();

  public abstract void Redo();

  protected Command(string name) { m_CommandName = name; }
}
