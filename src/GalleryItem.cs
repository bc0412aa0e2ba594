/*
 * Renders a gallery thumbnail that opens the shared full-screen overlay when unlocked. Locked
 * items show a placeholder sprite, centred and sized to 155 by 155, and ignore clicks.
 */
using UnityEngine;
using UnityEngine.UI;

public class GalleryItem : MonoBehaviour
{
    [SerializeField] private GalleryItemSO so;
    [SerializeField] private Image galleryImage;
    private bool clickable;

    public void SetGalleryItem(GalleryItemSO _so) {
        so = _so;
        galleryImage.sprite = so.sprite;
        clickable = true;
    }

    public void SetLockedItem(Sprite _sprite) {
        galleryImage.sprite = _sprite;
        clickable = false;
        galleryImage.transform.localPosition = Vector2.zero;
        galleryImage.rectTransform.sizeDelta = new Vector2(155, 155);
    }

    /// <summary>
    /// Clicks on locked items return early; otherwise the overlay is shown and handed this item's
    /// asset.
    /// </summary>
    public void GoFullScreen() {
        if(clickable == false) { return; }
        ServerLocator.Instance.FullScreenOverlay.SetActive(true);
        ServerLocator.Instance.FullScreenOverlay.GetComponent<FullScreenPhoto>().GetPhoto(so);
    }
}
