/*
 * Drives a phone camera screen: SetupCamera shows a captured sprite and remembers the target chat,
 * ShootCamera hands the shot to that chat and switches to the chats tab, and DeactivateCamera
 * blanks the screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class PhoneCamera : MonoBehaviour
{
    [SerializeField] Image GalleryPreview;
    [SerializeField] Image CameraShotImage;
    [SerializeField] Toggle chatsToggle;
    public bool cameraActive { get; private set; }

    ChatHandler chatLink;

    public void DeactivateCamera()
	{
        cameraActive = false;
        chatLink = null;
        CameraShotImage.sprite = null;
        CameraShotImage.color = Color.black;
        ServerLocator.Instance.AC.Play("Empty0");
    }

    public void SetupCamera(Sprite _camShot, ChatHandler _chat)
	{
        ServerLocator.Instance.AC.Play("CameraShake");
        cameraActive = true;
        CameraShotImage.color = Color.white;
        CameraShotImage.sprite = _camShot;
        chatLink = _chat;
    }

    public void ShootCamera()
	{
        // Shooting does nothing until SetupCamera has armed the camera, and DeactivateCamera
        // disarms it again after each shot.
        if (cameraActive == false)
            return;

        chatLink.GetFromCamera();
        chatsToggle.isOn = true;
        ServerLocator.Instance.AudioManager.Play("shutter",0.4f);

        DeactivateCamera();
    }


}
