/*
 * Displays a gallery picture full screen, lets the player rotate it a quarter turn, and passes it
 * to the home page manager as wallpaper. GetPhoto must run first, since it stores the item used by
 * SetWallpaper and picks the scale FlipImage applies.
 */
using UnityEngine;
using UnityEngine.UI;

public class FullScreenPhoto : MonoBehaviour
{
    [SerializeField] private Image mainPhoto;
    private GalleryItemSO giso;
    [SerializeField] private Transform wallpaperButton;
    [SerializeField] private HomePageManager HPman;
    private bool isFlipped = false;
    private float scaleFactor;

    public void GetPhoto(GalleryItemSO _so) {
        giso = _so;
        mainPhoto.sprite = _so.sprite;
        RectTransform rectTransform = mainPhoto.rectTransform;
        // When rotated, a horizontal picture is scaled up by a third (1.33) and any other picture
        // down by a quarter (0.75); GetPhoto also clears any earlier rotation.
        if(_so.isHorisontal == true) {
            scaleFactor = 0.33f;
        } else {
            scaleFactor = -0.25f;
        }
        isFlipped = false;
        rectTransform.localScale = Vector3.one;
        rectTransform.localRotation = Quaternion.Euler(0f, 0f, 0f);
    }

    public void ExitFullScreen() {
        giso = null;
        gameObject.SetActive(false);
    }

    public void SetWallpaper() {
        HPman.SetWallpaper(giso);
    }

    public void FlipImage() {
        RectTransform rectTransform = mainPhoto.rectTransform;
        if(isFlipped == true) {
            rectTransform.localRotation = Quaternion.Euler(0f, 0f, 0f);
            rectTransform.localScale = Vector3.one;
        } else {
            rectTransform.localRotation = Quaternion.Euler(0f, 0f, 90f);
            rectTransform.localScale = new Vector3(1f + scaleFactor, 1f + scaleFactor, 1f + scaleFactor);
        }
        isFlipped = !isFlipped;
    }

    public void SetFavorite() {
    }

    /// <summary>
    /// Every child under the wallpaper button is destroyed whenever the overlay is disabled.
    /// </summary>
    private void OnDisable() {
        for(int i = wallpaperButton.childCount - 1; i >= 0; --i) {
            Destroy(wallpaperButton.GetChild(i).gameObject);
        }
    }
}
