/*
 * Asset describing one gallery picture: route, character, sprite, orientation, exclusivity and
 * unlock data, created from the editor's asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GalleryItem", menuName = "ScriptableObjects/GalleryItem", order = 1)]
public class GalleryItemSO : ScriptableObject
{
    public string routeName;
    public string charaName;
    public int itemID;
    public Sprite sprite;
    public bool isHorisontal;
    public bool patreonExclusive;
    public bool unlockStatus;
    public int unlockOrder;
}
