/*
 * Base collectable data: id, name, price and an equipped flag that starts true; the base Type
 * returns NumOfCollectables.
 */
using System;
using UnityEngine;

public abstract class ICollectable
{
    public int Identity;
    public string Name;
    public int Price;
    public bool IsEquipped = true;

    // properties
    public virtual CollectableType Type
    {
        get { return CollectableType.NumOfCollectables; }
    }
}
