/*
 * Passes this transform, the serialized text and the serialized offset to
 * PopupMessage.CreateGeneric when CallPopup runs.
 */
using UnityEngine;

public class CallGenericPopup : MonoBehaviour
{
    [SerializeField]
    private string TextToPopup;
    [SerializeField]
    private Vector2 LocalPositionOffset;

    public void CallPopup()
    {
        PopupMessage.CreateGeneric(transform, TextToPopup, LocalPositionOffset);
    }


}
