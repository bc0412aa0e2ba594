/*
 * Keeps one shared instance that exposes the game's managers and scene references. The four
 * manager properties are filled from child components in Awake, and the other fields are set in
 * the inspector.
 */
using UnityEngine;

//Singleton
public class ServerLocator : MonoBehaviour
{
    public static ServerLocator Instance { get; private set; }
    public GalleryManager GalleryManager { get; private set; }
    public AudioManager AudioManager { get; private set; }
    public ChatManager ChatManager { get; private set; }
    public BacklogManager BacklogManager { get; private set; }

    //HOME PAGE
    public GameObject FullScreenOverlay;
    public HomePageManager HPManager;
    public SMGManager SMGManager;
    public Clock CornerClock;
    public Settings Settings;
    public Canvas MainCanvas;
    public PopupMessage ActivePopup;

    public Transform PopupMessagePrefab,
        PopupAlertPrefab,
        PopupGenericPrefab,
        PopupTimeSkipPrefab,
        PopupEndingPrefab;

    public Animator AC;
    public bool IsPatreonVersion;

    private void Awake()
    {
        // A duplicate destroys only this component, not its GameObject, and returns before
        // overwriting Instance or the manager lookups.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;

        GalleryManager = GetComponentInChildren<GalleryManager>();
        AudioManager = GetComponentInChildren<AudioManager>();
        ChatManager = GetComponentInChildren<ChatManager>();
        BacklogManager = GetComponentInChildren<BacklogManager>();
        // Ties frame pacing to the display refresh and also requests 60 frames per second.
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 60;
    }
}
