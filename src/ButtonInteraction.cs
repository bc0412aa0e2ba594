/*
 * Tints this object's Image with hoverColor while the pointer is over it and puts the earlier
 * color back when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ButtonInteraction : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Color hoverColor = Color.green;
    private Image image;
    private Color originalColor;

    private void Start()
    {
        if(image == null)
        {
            image = GetComponent<Image>();
        }
        // Read once in Start, so pointer exit always restores this color.
        originalColor = image.color;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        image.color = hoverColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        image.color = originalColor;
    }
}
