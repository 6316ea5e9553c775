/*
 * Asset type for an emoji collectable list that can be created from the Editor.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "EmojiCollectables", menuName = "Collectables/Emoji", order = 1)]
public class EmojiCollectableList : Collectables<EmojiCollectable>
{

}
