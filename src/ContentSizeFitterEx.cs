/*
 * ContentSizeFitter that lets the base fitter size the RectTransform, then clamps the result on
 * each axis to sizeMin and sizeMax. With sizeMax.x at 600, a preferred width of 800 becomes 600.
 * The default maximum is 1920 by 1080.
 */
using UnityEngine;
using UnityEngine.UI;


public class ContentSizeFitterEx : ContentSizeFitter
{
    // Max and Min sizes.
    public Vector2 sizeMin = new Vector2(0.0f, 0.0f);
    public Vector2 sizeMax = new Vector2(1920.0f, 1080.0f);


    #region IMPLEMENTATION OF INTERFACE ILayoutController


    public override void SetLayoutHorizontal()
    {
        base.SetLayoutHorizontal();
        RectTransform rectTransform = transform as RectTransform;

        // Clamp the default size.
        Vector2 defSize = rectTransform.sizeDelta;
        defSize.x = Mathf.Clamp(defSize.x, sizeMin.x, sizeMax.x);

        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, defSize.x);
    }


    public override void SetLayoutVertical()
    {
        base.SetLayoutVertical();
        RectTransform rectTransform = transform as RectTransform;

        // Clamp the default size.
        Vector2 defSize = rectTransform.sizeDelta;
        defSize.y = Mathf.Clamp(defSize.y, sizeMin.y, sizeMax.y);

        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, defSize.y);
    }


    #endregion
}
