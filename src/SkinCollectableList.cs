/*
 * Asset type for a skin collectable list that can be created from the Editor.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SkinCollectables", menuName = "Collectables/Skin", order = 1)]
public class SkinCollectableList : Collectables<SkinCollectable>
{

}
