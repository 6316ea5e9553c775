/*
 * Skin entry for collectable lists, pairing a Skin object with an id and name, and reporting type
 * Skin.
 */
using System;
using UnityEngine;

[Serializable]
public class SkinCollectable : ICollectable
{
    public Skin SkinObject;

    public override CollectableType Type
    {
        get
        {
            return CollectableType.Skin;
        }
    }

    public SkinCollectable(int id, string name = "NewSkin")
	{
		Identity = id;
		Name = name;
	}
}
