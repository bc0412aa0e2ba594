/*
 * Manages the phone home screen: it closes chat and menu apps and sets and restores the wallpaper.
 * The wallpaper is saved in PlayerPrefs as the gallery id "route_index" and resolved back through
 * GalleryManager at startup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HomePageManager : MonoBehaviour
{
    private List<AppAnimation> AppAnimatorListChats;

    //APPS ANIMATION COMPONENTS
    [SerializeField]
    private List<AppAnimation> AppAnimatorList;

    [SerializeField]
    private Image WallpaperImg;

    [SerializeField]
    private GalleryItemSO DefaultWallpaper;

    /// <summary>
    /// Relies on ServerLocator.Instance and its ChatManager already being set when this runs, and
    /// collects each chat's AppAnimation for HomeButton.
    /// </summary>
    private void Awake()
    {
        AppAnimatorListChats = new List<AppAnimation>();
        //ADD ANIMATOR TO THE LIST
        foreach (ChatHandler c in ServerLocator.Instance.ChatManager.GetChatList())
        {
            AppAnimatorListChats.Add(c.GetComponent<AppAnimation>());
        }

        HomeButton();

        if (PlayerPrefs.HasKey("wallpaper"))
        {
            string[] savedData = PlayerPrefs.GetString("wallpaper").Split("_");
            // Passes false so restoring the wallpaper neither unlocks nor logs the item.
            GalleryItemSO _so = ServerLocator.Instance.GalleryManager.GetGalleryItem(savedData[0], int.Parse(savedData[1]), false);
            SetWallpaper(_so);
        }
        
    }

    public void SetWallpaper(GalleryItemSO _so)
    {
        WallpaperImg.sprite = _so.sprite;
        // Saves the id in the same "route_index" format that Awake and GRebuildFromBacklog split
        // on "_".
        string wallpaperID = _so.routeName + "_" + _so.itemID.ToString();
        //save current wallpaper
        PlayerPrefs.SetString("wallpaper", wallpaperID);
    }

    public void ResetWallpaper()
    {
        WallpaperImg.sprite = DefaultWallpaper.sprite;
        PlayerPrefs.SetString("wallpaper", "route0_3");
    }

    public void SetMenuToggleOn(int _menuId)
    {
        AppAnimatorList[_menuId].GetComponent<Toggle>().isOn = true;
    }

    /// <summary>
    /// Closes only chats active in the hierarchy, then turns every menu toggle off before calling
    /// ToggleMenu on it.
    /// </summary>
    public void HomeButton()
    {
        //DISABLE ANY OPENED CHAT
        foreach (AppAnimation c in AppAnimatorListChats)
        {
            //if currentchat is active DISABLE
            if (c.gameObject.activeInHierarchy)
            {
                c.DisableAnimation();
            }
        }

        //DISABLE ACTIVE MENU
        foreach (AppAnimation c in AppAnimatorList)
        {
            //disable menu
            c.GetComponent<Toggle>().isOn = false;
            c.ToggleMenu();
        }
    }

    public void OpenURL(string _url)
    {
        Application.OpenURL(_url);
    }
}
