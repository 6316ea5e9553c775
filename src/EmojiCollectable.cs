/*
 * Emoji entry for collectable lists, pairing an Emoji object with an id and name, and reporting
 * type Emoji.
 */
using System;
using UnityEngine;

[Serializable]
public class EmojiCollectable : ICollectable
{
    public Emoji EmojiObject;

    public override CollectableType Type
    {
        get
        {
            return CollectableType.Emoji;
        }
    }

    public EmojiCollectable(int id, string name = "NewEmoji")
	{
		Identity = id;
		Name = name;
	}
}
