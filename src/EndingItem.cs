/*
 * Shows one ending tile in one of three states: locked to the exclusive build, unlocked, or not
 * yet reached. Awake records the name, picture and background colour set in the scene as the
 * unlocked look. SetEnding can then restore them after writing placeholder text and the locked
 * colour.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EndingItem : MonoBehaviour
{
    [SerializeField] private bool isPatreonEnding;
    [SerializeField] private ProgNode edNode;
    [SerializeField] private TextMeshProUGUI EndingNameField;
    [SerializeField] private GameObject Cover;
    [SerializeField] private Image EndingPic;
    [SerializeField] private Image EndingBGImage;
    [SerializeField] private GameObject PatreonMark;
    private Color LockedColor = new Color32(71, 75, 85, 255);
    private Color UnlockedColor;
    private Sprite UnlockedSprite;
    private string UnlockedEndingName;
    [SerializeField] private Sprite LockedSprite;

    private void Awake() {
        UnlockedSprite = EndingPic.sprite;
        UnlockedEndingName = EndingNameField.text;
        UnlockedColor = EndingBGImage.color;
        PatreonMark.SetActive(false);
    }

    public void SetEnding() {
        // The exclusive check runs first, so an exclusive ending stays covered in a non-exclusive
        // build even when its progress node is on.
        if(isPatreonEnding == true && ServerLocator.Instance.IsPatreonVersion == false) { //setting to patreon locked
            PatreonMark.SetActive(true);
            Cover.gameObject.SetActive(true);
            EndingNameField.text = "Patreon Exclusive";
            EndingBGImage.color = LockedColor;
        } else if(edNode.isOn == true){ //setting to unlocked
            Cover.gameObject.SetActive(false);
            EndingNameField.text = UnlockedEndingName;
            EndingBGImage.color = UnlockedColor;
        } else { //setting to locked
            Cover.gameObject.SetActive(true);
            EndingNameField.text = "???";
            EndingBGImage.color = LockedColor;
        }
    }

    /// <summary>
    /// The popup gets the stored unlocked art and name, then the tile refreshes from the node's
    /// current state.
    /// </summary>
    public void UnlockEnding() {
        PopupMessage.CreateEnding(UnlockedSprite, UnlockedEndingName);
        SetEnding();
    }
}
