/*
 * Linear undo/redo history: m_LatestCommandIndex marks the last applied command, -1 when none, and
 * entries after it are redoable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

[Serializable]
public class CommandManager
{
  private List<Command> m_Commands = new List<Command>();
  private int m_LatestCommandIndex = -1;

  public ReadOnlyCollection<Command> Commands => m_Commands.AsReadOnly();

  public int LatestCommandIndex => m_LatestCommandIndex;

  public Command LatestCommand
  {
    get
    {
      if (m_LatestCommandIndex >= 0)
        return m_Commands[m_LatestCommandIndex];
      return null;
    }
  }

  public Command NextCommand
  {
    get
    {
      if (m_LatestCommandIndex + 1 < m_Commands.Count)
        return m_Commands[m_LatestCommandIndex + 1];
      return null;
    }
  }

  public void Clear()
  {
    m_LatestCommandIndex = -1;
    m_Commands.Clear();
  }

  public void ExecuteCommand(Command cmd)
  {
    // Handling redo history.
    m_Commands.RemoveRange(m_LatestCommandIndex + 1,
                           m_Commands.Count - (m_LatestCommandIndex + 1));
    // Once the redoable tail is dropped, e.g. five commands at index 2 lose two, the new command
    // lands at 3 and the index becomes 3.
    m_Commands.Add(cmd);
    ++m_LatestCommandIndex;
    cmd.Execute();
  }

  // Return true if a command is redone.
  public bool Redo()
  {
    if (NextCommand == null)
      return false;
    ++m_LatestCommandIndex;
    // Redo, not Execute, is called when stepping forward again.
    LatestCommand.Redo();
    return true;
  }

  // Return true if sucessfully undo latest 'Execute'ed command.
  public bool Undo()
  {
    // Undo fails only when we have zero command on stack.
    if (LatestCommand == null)
      return false;
    LatestCommand.Undo();
    // The index drops after Undo so the undone command stays available as NextCommand for Redo.
    --m_LatestCommandIndex;
    return true;
  }
}
