/*
 * Drives one heroine's card: a preview image that reveals more sprites as gallery completion
 * rises, and a route button whose label and behaviour follow saved preferences.
 * SetHeroineSMGGalleryInfo refreshes both and sets how far IterateSprite may cycle. Pressing the
 * route button toggles a confirmation prompt and rewires the prompt's button. That button either
 * starts or switches to this route, depending on the buttonMode left by the last
 * SetRouteActivationButton call.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HeroineSMGCard : MonoBehaviour
{
    [SerializeField] private string route;
    [SerializeField] private Image SmgImage;
    [SerializeField] private Sprite[] SmgSprites;
    /// <summary>
    /// Highest unlocked sprite index; IterateSprite cycles from 0 up to this value.
    /// </summary>
    private int SMGSpriteUnlockCounter;
    private int SMGSpriteIterator;
    [SerializeField] private GameObject IterateSpriteButton;
    [SerializeField] private TextMeshProUGUI GalleryUnlockCounter1;
    [SerializeField] private TextMeshProUGUI GalleryUnlockCounter2;
    [SerializeField] private Button routeActivationButton;
    [SerializeField] private TextMeshProUGUI routeActivationButtonText;
    private int buttonMode;
    [SerializeField] private GameObject SMGRouteStartButtonPrompt;
    [SerializeField] private Button PromptButton;
    [SerializeField] private ProgNode StartingNode;
    [SerializeField] private Color32 StartButtonActiveColor = new Color32(118, 150, 183, 255);
    [SerializeField] private Color32 StartButtonInactiveColor = new Color32(45, 72, 100, 255);
    [SerializeField] private Color32 StartButtonLabelColor = new Color32(255, 255, 255, 255);
    [SerializeField] private string StartAssignmentLabel = "Begin assignment";
    [SerializeField] private string CurrentAssignmentLabel = "Current assignment";
    [SerializeField] private string SwitchAssignmentLabel = "Switch assignment";
    [SerializeField] private string CompleteAssignmentLabel = "Assigment complete!";
    [SerializeField] private string CompleteTutorialLabel = "Complete tutorial";

    public void SetHeroineSMGGalleryInfo(string galleryUnlockString, float unlockPercentage) {
        routeActivationButton.GetComponentInChildren<TextMeshProUGUI>().color = StartButtonLabelColor; //make button text white
        SetRouteActivationButton();
        GalleryUnlockCounter1.text = galleryUnlockString;
        GalleryUnlockCounter2.text = galleryUnlockString;
        int _imgCount = SmgSprites != null ? SmgSprites.Length : 0;
 
        int unlockIndex = 0;

        // Completion is clamped to 0..1 and mapped to a sprite index: 0.5 with 4 sprites gives
        // floor(2.0) = 2, while 1.0 would give 4 and is capped to the last index, 3. With one
        // sprite the index stays 0.
        if (_imgCount > 1)
        {
            unlockPercentage = Mathf.Clamp01(unlockPercentage);
            unlockIndex = Mathf.FloorToInt(unlockPercentage * _imgCount);
            if (unlockIndex >= _imgCount)
                unlockIndex = _imgCount - 1;
        }

        if (_imgCount > 0)
        {
            SmgImage.sprite = SmgSprites[unlockIndex];
            SMGSpriteUnlockCounter = unlockIndex;
        }
        else
        {
            Debug.LogError($"[HeroineSMGCard] No sprites assigned for {name}");
            SMGSpriteUnlockCounter = 0;
        }
       // The cycle button appears only when more than the first sprite is unlocked, and cycling
       // starts from the newest unlocked sprite.
       IterateSpriteButton.SetActive(SMGSpriteUnlockCounter > 0);

       SMGSpriteIterator = SMGSpriteUnlockCounter;
    }

    /// <summary>
    /// Steps forward and wraps to 0 after the highest unlocked index, so with a counter of 2 the
    /// order is 2, 0, 1, 2.
    /// </summary>
    public void IterateSprite() {
        SMGSpriteIterator += 1;
        if(SMGSpriteIterator > SMGSpriteUnlockCounter) {
            SMGSpriteIterator = 0;
        }
        SmgImage.sprite = SmgSprites[SMGSpriteIterator];
    }

    /// <summary>
    /// Checks run in priority order: unfinished tutorial (a missing "tutorial" key reads as 0 and
    /// counts as done), this route already current, its story ended, a saved key for the route,
    /// then a fresh start. Only the last two enable the button and set buttonMode, 1 to switch and
    /// 0 to start.
    /// </summary>
    public void SetRouteActivationButton() {
        if(PlayerPrefs.GetInt("tutorial") != 0) { //Tutorial wasn't completed
            routeActivationButtonText.text = CompleteTutorialLabel;
            routeActivationButton.interactable = false;
            routeActivationButton.image.color = StartButtonInactiveColor;
            return; 
        }
        if(PlayerPrefs.GetString("currentRoute") == route) { //Heroine is current assignment
            routeActivationButtonText.text = CurrentAssignmentLabel;
            routeActivationButton.interactable = false;
            routeActivationButton.image.color = StartButtonInactiveColor;
            return; 
        }
        if(ServerLocator.Instance.ChatManager.CheckIfStoryEnded(route)){ //Assigment completed
            routeActivationButtonText.text = CompleteAssignmentLabel;
            routeActivationButton.interactable = false;
            routeActivationButton.image.color = StartButtonInactiveColor;
            return;
        }
        if(PlayerPrefs.HasKey(route)){ //Assigment can be switched to
            routeActivationButtonText.text = SwitchAssignmentLabel;
            routeActivationButton.interactable = true;
            routeActivationButton.image.color = StartButtonActiveColor;
            buttonMode = 1;
            return;
        }
        routeActivationButtonText.text = StartAssignmentLabel; //Assignment not started
        routeActivationButton.interactable = true;
        routeActivationButton.image.color = StartButtonActiveColor;
        buttonMode = 0;
    }

    /// <summary>
    /// Listeners are cleared before adding, so repeated presses never stack handlers; the first
    /// listener closes the prompt and the second starts or switches according to buttonMode.
    /// </summary>
    public void RouteActivationButton() {
        if(SMGRouteStartButtonPrompt.activeInHierarchy) {
            SMGRouteStartButtonPrompt.SetActive(false);
        } else {
            SMGRouteStartButtonPrompt.SetActive(true);
        }
        PromptButton.onClick.RemoveAllListeners();
        PromptButton.onClick.AddListener(delegate{ SMGRouteStartButtonPrompt.SetActive(false); }); //close the prompt window
        if(buttonMode == 0) {
            PromptButton.onClick.AddListener(StartHeroineRoute);
        } else {
            PromptButton.onClick.AddListener(SwitchToHeroineRoute);
        }
    }

    /// <summary>
    /// Applies the starting progress node's save state, then returns to the home page.
    /// </summary>
    public void StartHeroineRoute() {
        StartingNode.SetSaveState();
        ServerLocator.Instance.HPManager.HomeButton();
    }

    public void SwitchToHeroineRoute() {
        PlayerPrefs.SetString("currentRoute", route);
        if(ServerLocator.Instance.ActivePopup != null) {
            ServerLocator.Instance.ActivePopup.RemovePopup();
        }
        ServerLocator.Instance.ChatManager.SetContactList(true);
        ServerLocator.Instance.HPManager.HomeButton();
    }
}
