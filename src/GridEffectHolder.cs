/*
 * Keeps the effects active on one grid and passes grid updates and player enter, stay, leave and
 * owner changes to each of them; after each update it drops effects that report IsToRemove.
 * AddEffect decides admission. An exclusive effect is refused if an exclusive one with a higher
 * effect enum is present; otherwise it clears all current effects. A non-exclusive effect is
 * refused while any exclusive one is present, and it replaces a same-type effect only if that
 * effect's OnReplace returns true.
 */
using UnityEngine;
using System.Collections.Generic;

public class GridEffectHolder : GridComponent
{
    private List<GridEffect> m_GridEffects = new List<GridEffect>();

    /// <summary>
    /// Each access wraps the live list, so callers see later changes but cannot modify it.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<GridEffect> GridEffects
    {
        get { return m_GridEffects.AsReadOnly(); }
    }

    protected override void onAwake()
    {
    }

    protected override void registerGridBaseEvent(GridBase gridBase)
    {
        gridBase.OnUpdate += onUpdate;
        gridBase.OnPlayerEnter += handleOnPlayerEnter;
        gridBase.OnPlayerStay += handleOnPlayerStay;
        gridBase.OnPlayerLeave += handleOnPlayerLeave;
        gridBase.OnPlayerOwnerChanged += handleOnGridOwnerChanged;
    }

    private void onUpdate(float timeStep)
    {
        foreach (var effect in GridEffects)
        {
            effect._Update(timeStep);
        }

        // Walks backwards so that RemoveAt does not shift entries still to be checked.
        for (int i = m_GridEffects.Count - 1; i >= 0; --i)
        {
            if (m_GridEffects[i].IsToRemove())
            {
                m_GridEffects.RemoveAt(i);
            }
        }
    }

    private void handleOnPlayerEnter(int identity)
    {
        foreach (var effect in GridEffects)
        {
            effect.OnPlayerEnterGrid(identity);
        }
    }

    private void handleOnPlayerStay(int identity)
    {
        foreach (var effect in GridEffects)
        {
            effect.OnPlayerStayGrid(identity);
        }
    }

    private void handleOnPlayerLeave(int identity)
    {
        foreach (var effect in GridEffects)
        {
            effect.OnPlayerLeaveGrid(identity);
        }
    }

    private void handleOnGridOwnerChanged(int prevId, int identity)
    {
        foreach (var effect in GridEffects)
        {
            // Effects receive only the new owner; the previous id is dropped.
            effect.OnPlayerTakeOverGrid(identity);
        }
    }

    public bool AddEffect(GridEffect gridEffect)
    {
        if (gridEffect.IsExclusive())
        {
            foreach (var effect in GridEffects)
            {
                if (effect.IsExclusive() && effect.GetEffectEnum() > gridEffect.GetEffectEnum())
                {
                    return false;
                }
            }

            // Clears every effect, exclusive or not, and terminates each one after removing it.
            for (int i = m_GridEffects.Count - 1; i >= 0; i--)
            {
                var effect = m_GridEffects[i];
                RemoveEffect(effect);
                effect._Terminate();
            }
        }
        else
        {
            foreach (var effect in GridEffects)
            {
                if (effect.IsExclusive()) return false;
            }

            foreach (var effect1 in GridEffects)
            {
                // Only the first same-type effect is examined. It is terminated and replaced if it
                // allows this; otherwise the new effect is rejected.
                if (effect1.GetType() == gridEffect.GetType())
                {
                    if (effect1.OnReplace())
                    {
                        effect1._Terminate();
                        RemoveEffect(effect1);

                        break;
                    }

                    return false;
                }
            }
        }
        
        m_GridEffects.Add(gridEffect);
        // The effect is initialised with this grid only after it has joined the list.
        gridEffect._Init(Grid);
        return true;
    }

    public void RemoveEffect(GridEffect gridEffect)
    {
        m_GridEffects.Remove(gridEffect);
    }

    public void ForceRemoveAllEffects()
    {
        for (int i = GridEffects.Count - 1; i >= 0; i--)
        {
            GridEffects[i]._Terminate();
            m_GridEffects.RemoveAt(i);
        }
    }

    public bool ContainEffect(GridEffectEnum type)
    {
        foreach (var effect in GridEffects)
        {
            if (effect.GetEffectEnum() == type) return true;
        }

        return false;
    }
}
