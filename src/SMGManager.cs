/*
 * Runs the gallery, ending and progression screens. Awake builds the heroine-to-route map and
 * collects every ProgNode from the six charts; OnEnable, which Unity runs after Awake, then fills
 * the gallery viewport and each heroine card's count from GalleryManager.routeRef. Start lights
 * progression nodes from the backlog's progress log and sets up ending items. OnHALLOWEENSim and
 * OnCHRMSSim repeat the gallery pass for a single event card, while SwitchProgressNode and
 * UnlockEnding update single nodes and endings later.
 */
using Ink.Runtime;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SMGManager : MonoBehaviour
{
    [SerializeField] Sprite GIlockedSprite;
    [SerializeField] Sprite PatreonLockSprite;

    [SerializeField] Transform SMGalleryViewport;
    [SerializeField] GameObject SMGalleryGO; //Parent gameobject for the SMGallery part of the screen
    [SerializeField] GameObject EndingScreenGO;

    [SerializeField] EndingItem[] serializedEndingItems;
    /// <summary>
    /// Maps heroine keys to route names; LoadGalleryItems accepts only keys added in
    /// BuildDictionary.
    /// </summary>
    Dictionary<string, string[]> routeByHeroineDic;
    [SerializeField] Transform smgGIPrefab;

    GalleryManager gMan;

    [SerializeField] GameObject ProgScreenGO; //Parent gameobject for the Progression Screen
    [SerializeField] ScrollRect ProgScreenScrollRect;
    [SerializeField] Transform ProgScreenViewport;
    [SerializeField] Transform RachelProgChart;
    [SerializeField] Transform LisaProgChart;
    [SerializeField] Transform AliceProgChart;
    [SerializeField] Transform AshleyProgChart;
    [SerializeField] Transform HalloweenProgChart;
    [SerializeField] Transform ChristmasProgChart;

    /// <summary>
    /// Filled once in Awake, chart by chart, from the direct children of the six chart transforms.
    /// </summary>
    List<ProgNode> progNodeList;

    public NodeJumpPrompt nodeJumpPrompt;


    [SerializeField] GameObject HeroineRoutePrompt;
    [SerializeField] List<HeroineSMGCard> HeroineCards; //0 - Rachel, 1 - Lisa, 2 - Alice, 3 - Halloween, 4 - Ashley , 5 - Christmas

    void Awake()
    {
        gMan = ServerLocator.Instance.GalleryManager;
        nodeJumpPrompt.gameObject.SetActive(false);

        // BuildDictionary must run here because OnEnable, which follows Awake, already calls
        // LoadGalleryItems.
        BuildDictionary();
        InitializeProgressNodes();
    }

    void Start()
    {
        SetProgressNodes();
        SetEndingItems();
    }

    void OnEnable()
    {
        OnEnableSim();
    }


    public void OnHALLOWEENSim()
    {
        // Same pattern as OnEnableSim, but only the Halloween card (index 3) is shown and its
        // gallery loaded, with the panels on during the load and all closed afterwards.
        SMGalleryGO.SetActive(true);
        EndingScreenGO.SetActive(true);
        ProgScreenGO.SetActive(true);

        HeroineCards[0].gameObject.SetActive(false);
        HeroineCards[1].gameObject.SetActive(false);
        HeroineCards[2].gameObject.SetActive(false);
        HeroineCards[3].gameObject.SetActive(true);
        HeroineCards[4].gameObject.SetActive(false);
        HeroineCards[5].gameObject.SetActive(false);
        LoadGalleryItems("halloween");

        SMGalleryGO.SetActive(false);
        EndingScreenGO.SetActive(false);
        ProgScreenGO.SetActive(false);
        HeroineRoutePrompt.SetActive(false);
    }

    public void OnCHRMSSim()
    {
        // Christmas variant: only card 5 is shown and loaded.
        SMGalleryGO.SetActive(true);
        EndingScreenGO.SetActive(true);
        ProgScreenGO.SetActive(true);
        HeroineCards[0].gameObject.SetActive(false);
        HeroineCards[1].gameObject.SetActive(false);
        HeroineCards[2].gameObject.SetActive(false);
        HeroineCards[3].gameObject.SetActive(false);
        HeroineCards[4].gameObject.SetActive(false);
        HeroineCards[5].gameObject.SetActive(true);

        LoadGalleryItems("christmas");

        SMGalleryGO.SetActive(false);
        EndingScreenGO.SetActive(false);
        ProgScreenGO.SetActive(false);
        HeroineRoutePrompt.SetActive(false);
    }

    public void OnEnableSim()
	{
        // Panels are opened for the load and closed again at the end, so the screen leaves this
        // method with all three panels and the route prompt hidden.
        SMGalleryGO.SetActive(true);
        EndingScreenGO.SetActive(true);
        ProgScreenGO.SetActive(true);
        HeroineCards[0].gameObject.SetActive(true);
        HeroineCards[1].gameObject.SetActive(true);
        HeroineCards[2].gameObject.SetActive(true);
        HeroineCards[3].gameObject.SetActive(false);
        HeroineCards[4].gameObject.SetActive(true);
        HeroineCards[5].gameObject.SetActive(false);

        // Each call clears the viewport first, so after these four calls only the Ashley items
        // stay in it; the earlier calls still set their cards' counts.
        LoadGalleryItems("rachel");
        LoadGalleryItems("lisa");
        LoadGalleryItems("alice");
        LoadGalleryItems("ashley");

        SMGalleryGO.SetActive(false);
        EndingScreenGO.SetActive(false);
        ProgScreenGO.SetActive(false);
        HeroineRoutePrompt.SetActive(false);
    }

    public void LoadGalleryItems(string _heroineName)
	{
        ClearGalleryItems();

        bool patreonVersion = ServerLocator.Instance.IsPatreonVersion;
        int totalGalleryItems = 0;
        int totalUnlockedGalleryItems = 0;
        //Loop for every route in the array
        foreach (string route in routeByHeroineDic[_heroineName])
        {
            //Loop for every gallery item in the route's array
            foreach (GalleryItemSO gi in gMan.routeRef[route])
            {
                // Each item gets a new prefab instance parented without keeping world position, so
                // it lays out under the viewport.
                Transform newSMGItem = Instantiate(smgGIPrefab, Vector3.zero, Quaternion.identity);
                GalleryItem newGI = newSMGItem.GetComponent<GalleryItem>();
                newSMGItem.SetParent(SMGalleryViewport, false);
                // A patreonExclusive item when IsPatreonVersion is false gets the lock sprite and
                // counts toward the total but never toward the unlocked count.
                if (gi.patreonExclusive == true)
				{
                    if (patreonVersion == false)
                    {
                        //Patreon item but non-patreon version of the game. Set item to Patreon Locked and disable interaction.
                        newGI.SetLockedItem(PatreonLockSprite);
                    }
                    else
					{
                        //Patreon item with patreon version of the game. Load up like a regular gallery item.
                        if (gi.unlockStatus == true)
                        {
                            //Unlocked
                            newGI.SetGalleryItem(gi);
                            totalUnlockedGalleryItems++;
                        }
                        else
                        {
                            //Locked
                            newGI.SetLockedItem(GIlockedSprite);
                        }
                    }
                }
                else if (gi.unlockStatus == true)
				{
                    //Unlocked
                    newGI.SetGalleryItem(gi);
                    totalUnlockedGalleryItems++;
                }
				else
				{
                    //Locked
                    newGI.SetLockedItem(GIlockedSprite);
                }

                totalGalleryItems++;

            }
        }

        // For example, five items with three unlocked give "3/5" and 0.6; with no items, the float
        // division yields NaN.
        string galleryInfo = totalUnlockedGalleryItems.ToString() + "/" + totalGalleryItems.ToString();
        float fraction = totalUnlockedGalleryItems * 1.0f / totalGalleryItems;
        // Card indices follow the order noted on HeroineCards, so Halloween is 3 and Ashley is 4.
        switch (_heroineName)
        {
            case "rachel":
                HeroineCards[0].SetHeroineSMGGalleryInfo(galleryInfo, fraction);
                break;
            case "lisa":
                HeroineCards[1].SetHeroineSMGGalleryInfo(galleryInfo, fraction);
                break;
            case "alice":
                HeroineCards[2].SetHeroineSMGGalleryInfo(galleryInfo, fraction);
                break;
            case "halloween":
                HeroineCards[3].SetHeroineSMGGalleryInfo(galleryInfo, fraction);
                break;
            case "ashley":
                HeroineCards[4].SetHeroineSMGGalleryInfo(galleryInfo, fraction);
                break;
            case "christmas":
                HeroineCards[5].SetHeroineSMGGalleryInfo(galleryInfo, fraction);
                break;
            default:
                Debug.Log("wrong heroine name in SMGGallery load  func");
                break;
        }

    }

    public void UnlockEnding(int _edID)
    {
        // _edID indexes serializedEndingItems directly, and a value outside 0 to Length-1 throws
        // IndexOutOfRangeException.
        serializedEndingItems[_edID].UnlockEnding();
    }

    void ClearGalleryItems()
	{
        // Iterates backwards over the viewport's children; Destroy takes effect at the end of the
        // frame, so childCount still includes them until then.
        for (int i = SMGalleryViewport.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(SMGalleryViewport.transform.GetChild(i).gameObject);
        }
    }

#region TrackProgression

    //Get every progression node
    void InitializeProgressNodes()
	{
        progNodeList = new List<ProgNode>();
		// Only direct children are visited, so each node must sit immediately under its chart.
		foreach (Transform t in RachelProgChart)
		{
            progNodeList.Add(t.GetComponent<ProgNode>());
		}

        foreach (Transform t in LisaProgChart)
		{
            progNodeList.Add(t.GetComponent<ProgNode>());
        }

        foreach (Transform t in AliceProgChart)
		{
            progNodeList.Add(t.GetComponent<ProgNode>());
        }

        foreach (Transform t in HalloweenProgChart)
        {
            progNodeList.Add(t.GetComponent<ProgNode>());
        }

        foreach (Transform t in AshleyProgChart)
        {
            progNodeList.Add(t.GetComponent<ProgNode>());
        }

        foreach (Transform t in ChristmasProgChart)
        {
            progNodeList.Add(t.GetComponent<ProgNode>());
        }
    }

    public void SetProgressNodes()
	{
        string[] progList = ServerLocator.Instance.BacklogManager.GetProgressLog();

		//Turn every prog node off 
		if (progList == null)
		{
			foreach (ProgNode pn in progNodeList)
			{
				pn.SwitchNode(false);
			}
		}
		//Switch on every node that matches with data path
		else
		{
            for (int i = 0; i < progList.Length; i++)
            {
                // Entries are trimmed in place so that surrounding whitespace in the log does not
                // prevent an exact match with knotPath.
                progList[i] = progList[i].Trim();
            }

            foreach (ProgNode pn in progNodeList)
            {
                // A node is lit only if some log entry equals its knotPath exactly; with a null
                // log every node is switched off.
                bool result = System.Array.Exists(progList, element => element == pn.knotPath);
                pn.SwitchNode(result);

			}
		}
	}

    public void SwitchProgressNode(bool on, string nodeID)
    {
        foreach (ProgNode pn in progNodeList)
        {
            // Stops at the first node whose knotPath matches; if none matches, it logs an error
            // and changes nothing.
            if (pn.knotPath == nodeID)
            {
                pn.SwitchNode(on);
                return;
            }
        }

        Debug.LogError("Progress Node not found:" + nodeID);
    }
    #endregion

    public void SetProgressionChartMenuForHeroine(RectTransform progMenu)
    {
        // Hides every chart under the viewport, shows the chosen one and points the ScrollRect at
        // it so that scrolling moves that chart.
        foreach (Transform t in ProgScreenViewport)
        {
            t.gameObject.SetActive(false);
        }

        progMenu.gameObject.SetActive(true);
        ProgScreenScrollRect.content = progMenu;
    }
    #region Ending Screen
    public void SetEndingItems()
    {
        // Called from Start, so each EndingItem sets itself up once; UnlockEnding updates single
        // items afterwards.
        for (int i = 0; i < serializedEndingItems.Length; i++)
        {
            serializedEndingItems[i].SetEnding();
        }

    }

    #endregion

    void BuildDictionary()
	{
        // Route names here must match keys in GalleryManager.routeRef, which LoadGalleryItems
        // indexes directly.
        routeByHeroineDic = new Dictionary<string, string[]>();
        string[] rachelRoutes = { "route1", "route1A", "route1B", "route1C", "route1D" };
        string[] lisaRoutes = { "route2", "route2A", "route2B", "route2D" };
        string[] aliceRoutes = { "alicePrologue1", "aliceChapter1", "aliceChapter2" };
        string[] ashleyRoutes = { "routeashley0" };
        string[] halloweenRoutes = { "halloween0" };
        string[] christmasRoutes = { "christmas0" };
        routeByHeroineDic.Add("rachel", rachelRoutes);
        routeByHeroineDic.Add("lisa", lisaRoutes);
        routeByHeroineDic.Add("alice", aliceRoutes);
        routeByHeroineDic.Add("ashley", ashleyRoutes);
        routeByHeroineDic.Add("halloween", halloweenRoutes);
        routeByHeroineDic.Add("christmas", christmasRoutes);
    }
}
