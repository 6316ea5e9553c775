/*
 * Abstract ScriptableObject base that exposes all collectables and the equipped subset as
 * base-typed lists.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class ICollectables : ScriptableObject
{
    public abstract List<ICollectable> CollectableList { get; }
    public abstract List<ICollectable> EquippedCollectableList { get; }
}
