/*
 * Keeps the unlockable gallery images as inspector lists, keyed by route name in routeRef. An item
 * is addressed by route name plus list index, written as "route_index" in the backlog and
 * wallpaper saves. Unlocking sets a flag on the item asset, spawns a gallery tile at the front and
 * logs the id. LoadGallery rebuilds the tiles from those flags, ordered by the stored unlock
 * order.
 */
using System;
using System.Collections.Generic;
using Ink.Runtime;
using UnityEngine;

public class GalleryManager : MonoBehaviour
{
    //full list of gallery items
    [SerializeField] private List<GalleryItemSO> route0;

    [Header("Rachel routes")]
    [SerializeField] private List<GalleryItemSO> route1;
    [SerializeField] private List<GalleryItemSO> route1A;
    [SerializeField] private List<GalleryItemSO> route1B;
    [SerializeField] private List<GalleryItemSO> route1C;
    [SerializeField] private List<GalleryItemSO> route1D;

    [Header("Lisa routes")]
    [SerializeField] private List<GalleryItemSO> route2;
    [SerializeField] private List<GalleryItemSO> route2A;
    [SerializeField] private List<GalleryItemSO> route2B;
    [SerializeField] private List<GalleryItemSO> route2D;

    [Header("Alice routes")]
    [SerializeField] private List<GalleryItemSO> alicePrologue1;
    [SerializeField] private List<GalleryItemSO> aliceChapter1;
    [SerializeField] private List<GalleryItemSO> aliceChapter2;

    [Header("Ashley routes")]
    [SerializeField] private List<GalleryItemSO> routeashley0;

    [Header("Holiday routes")]
    [SerializeField] private List<GalleryItemSO> halloween0;
    [SerializeField] private List<GalleryItemSO> christmas0;

    [SerializeField] private List<GalleryItemSO> badend;



    /// <summary>
    /// The keys are the route halves of "route_index" ids. Since ids are split on "_", no key may
    /// contain an underscore.
    /// </summary>
    public Dictionary<string, List<GalleryItemSO>> routeRef;

    [SerializeField]
    private Transform giPrefab;

    [SerializeField]
    private GameObject GalleryContentField;

    private BacklogManager blMan;

    private bool StarterWallpaperIsInPlace;

    private void Awake()
    {
        routeRef = new Dictionary<string, List<GalleryItemSO>>();
        routeRef.Add("route0", route0);

        routeRef.Add("route1", route1);
        routeRef.Add("route1A", route1A);
        routeRef.Add("route1B", route1B);
        routeRef.Add("route1C", route1C);
        routeRef.Add("route1D", route1D);
        routeRef.Add("route2", route2);
        routeRef.Add("route2A", route2A);
        routeRef.Add("route2B", route2B);
        routeRef.Add("route2D", route2D);

        routeRef.Add("badend", badend);

        routeRef.Add("alicePrologue1", alicePrologue1);
        routeRef.Add("aliceChapter1", aliceChapter1);
        routeRef.Add("aliceChapter2", aliceChapter2);

        routeRef.Add("routeashley0", routeashley0);

        routeRef.Add("halloween0", halloween0);
        routeRef.Add("christmas0", christmas0);

        blMan = ServerLocator.Instance.BacklogManager;
    }

    /// <summary>
    /// The non-short-circuit &amp; still evaluates both sides. The effect is the same: only a
    /// locked item with save true is unlocked and logged, e.g. "route1A" and index 2 give
    /// "route1A_2".
    /// </summary>
    public GalleryItemSO GetGalleryItem(string _routeName, int _itemID, bool save)
    {
        GalleryItemSO toReturn = routeRef[_routeName][_itemID];

        if (!toReturn.unlockStatus & save)
        {
            AddToGallery(toReturn);
            blMan.WriteGalleryLogLine(_routeName + "_" + _itemID.ToString());
        }

        return toReturn;
    }

    /// <summary>
    /// Same unlock-and-log behaviour as GetGalleryItem, but it unlocks by default and returns only
    /// the sprite.
    /// </summary>
    public Sprite GetGalleryItemSprite(string _routeName, int _itemID, bool _unlockGallery = true)
    {
        GalleryItemSO toReturn = routeRef[_routeName][_itemID];

        if (_unlockGallery && !toReturn.unlockStatus)
        {
            AddToGallery(toReturn);
            blMan.WriteGalleryLogLine(_routeName + "_" + _itemID.ToString());
        }

        return toReturn.sprite;
    }

    private void AddToGallery(GalleryItemSO _item)
    {
        //UNLOCK ITEM
        _item.unlockStatus = true;

        //SPAWN GI
        Transform t = Instantiate(giPrefab, Vector3.zero, Quaternion.identity);
        t.GetComponent<GalleryItem>().SetGalleryItem(_item);
        //SET GI IN THE GALLERY
        t.SetParent(GalleryContentField.transform, false);
        // Putting the tile first keeps newly unlocked items at the top, matching the newest-first
        // order that LoadGallery builds.
        t.SetAsFirstSibling();
    }

    //ONLY USED FOR REBUILDS
    public void GRebuildFromBacklog(string _gID, int _unlockOrder)
    {
        string[] tempArray = _gID.Split("_");
        // Parses the logged id back into its parts: "route1A_2" gives route "route1A", index 2.
        // Passing false avoids logging it again.
        GalleryItemSO itemSO = GetGalleryItem(tempArray[0], int.Parse(tempArray[1]), false);
        itemSO.unlockStatus = true;
        itemSO.unlockOrder = _unlockOrder;
    }

    public void LoadGallery()
    {
        //UNLOCK ORDERS OF THE ITEMS PLACED SO FAR
        List<int> placedOrders = new List<int>();
        //FOR ALL THE LISTS
        foreach (List<GalleryItemSO> route in routeRef.Values)
        {
            //FOR ALL THE ITEMS
            foreach (GalleryItemSO item in route)
            {
                //IF THE ITEM IS UNLOCKED
                if (item.unlockStatus)
                {
                    //SPAWN GI
                    Transform t = Instantiate(giPrefab, Vector3.zero, Quaternion.identity);
                    t.GetComponent<GalleryItem>().SetGalleryItem(item);
                    //SET GI IN THE GALLERY
                    t.SetParent(GalleryContentField.transform, false);
                    // The index is the count of placed orders below this item's order, which keeps
                    // children in ascending order. Example: placed [5, 2] and new order 3 gives
                    // index 1, so the result is [2, 3, 5].
                    t.SetSiblingIndex(placedOrders.FindAll(o => o < item.unlockOrder).Count);
                    placedOrders.Add(item.unlockOrder);
                }
            }
        }

        //LINE TO AVOID THE FIRST ITEMS TO BE LAST ON THE LIST
        for (int i = 0; i < GalleryContentField.transform.childCount - 1; i++)
        {
            // Moves child 0 to positions from last down to 1, which reverses the list. Example:
            // [A, B, C] becomes [B, C, A], then [C, B, A], so the highest unlock order comes
            // first.
            GalleryContentField.transform
                .GetChild(0)
                .SetSiblingIndex(GalleryContentField.transform.childCount - 1 - i);
        }

        //ADD STARTING WP
        if (!StarterWallpaperIsInPlace)
        {
            // The flag keeps the starter wallpaper from being added twice on repeated loads;
            // GalleryReset clears it.
            AddStarterWPToGallery();
            StarterWallpaperIsInPlace = true;
        }
    }

    //JUST AS A WAY TO RESET THE GALLERY
    public void GalleryReset()
    {
        // Relocks every item by clearing its flag, then destroys all tiles from the last index
        // down to the first.
        foreach (List<GalleryItemSO> route in routeRef.Values)
        {
            foreach (GalleryItemSO item in route)
            {
                item.unlockStatus = false;
            }
        }

        Transform parent = GalleryContentField.transform;
        for (int i = parent.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(parent.transform.GetChild(i).gameObject);
        }

        StarterWallpaperIsInPlace = false;
    }

    public void AddStarterWPToGallery()
    {
        // The starter wallpaper is item 3 of route0, the same id "route0_3" that
        // HomePageManager.ResetWallpaper saves.
        GalleryItemSO _item = routeRef["route0"][3];

        //SPAWN GI
        Transform t = Instantiate(giPrefab, Vector3.zero, Quaternion.identity);
        t.GetComponent<GalleryItem>().SetGalleryItem(_item);
        //SET GI IN THE GALLERY
        t.SetParent(GalleryContentField.transform, false);
        t.SetAsLastSibling();
    }
}
