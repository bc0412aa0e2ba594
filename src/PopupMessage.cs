/*
 * Builds the phone's sliding notifications: static Create methods instantiate a prefab under the
 * main canvas or a sender transform, and a private Setup method fills the fields and starts an
 * animation coroutine. Sliding popups register themselves in ServerLocator.Instance.ActivePopup,
 * removing any popup already there, then slide in, hold, slide out and destroy themselves. Generic
 * popups instead drift down and fade on their sender without registering. Clicking a message or
 * alert popup opens its chat and removes the popup.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

//Manually created popup for the smartphone

public class PopupMessage : MonoBehaviour
{
    [SerializeField] Image Pic; //Contact Icon
    [SerializeField] TextMeshProUGUI Name; //Contact Name
    [SerializeField] TextMeshProUGUI Text; //Preview of whatever message the character sent
    ChatHandler Chat; //Chat match for the character who sends the message
    /// <summary>
    /// Local positions for the slide: the popup starts above at y 500 and rests at y 385, a travel
    /// of 115 units.
    /// </summary>
    Vector2 StartPoint = new Vector2(0, 500);
    Vector2 EndPoint = new Vector2(0, 385);
    Coroutine PopupAppear;


    /// <summary>
    /// Unlike the other factories, Create never checks ActivePopup, so a new message replaces the
    /// current popup once its coroutine starts.
    /// </summary>
    public static PopupMessage Create(ChatHandler _chat, Sprite _pic, string _name, string _text)
	{

        Vector2 spawnPoint = new Vector2(0,500);
        Transform newPopup = Instantiate(ServerLocator.Instance.PopupMessagePrefab, spawnPoint, Quaternion.identity);
        // SetParent with false keeps local values, so the world position is assigned again after
        // parenting.
        newPopup.SetParent(ServerLocator.Instance.MainCanvas.transform, false);
        newPopup.position = spawnPoint;
        PopupMessage pm = newPopup.GetComponent<PopupMessage>();

        pm.SetupPopup(_chat, _pic, _name, _text);
        return pm;
    }

    public static PopupMessage CreateAlert(ChatHandler _chat, Sprite _pic, string _name)
    {
        // A destroyed popup compares equal to null in Unity, so this guard blocks only while the
        // previous popup is still alive.
        if (ServerLocator.Instance.ActivePopup != null)
            return null;

        Vector2 spawnPoint = new Vector2(0, 500);
        Transform newPopup = Instantiate(ServerLocator.Instance.PopupAlertPrefab, spawnPoint, Quaternion.identity);
        newPopup.SetParent(ServerLocator.Instance.MainCanvas.transform, false);
        newPopup.position = spawnPoint;
        PopupMessage pm = newPopup.GetComponent<PopupMessage>();

        pm.SetupAlert(_chat, _pic, _name);
        return pm;
    }

    /// <summary>
    /// _localPosOffset becomes a local position under _sender, so the text appears relative to the
    /// sender rather than the canvas.
    /// </summary>
    public static PopupMessage CreateGeneric(Transform _sender, string _text, Vector2 _localPosOffset)
    {
        if (ServerLocator.Instance.ActivePopup != null)
            return null;

        Transform newPopup = Instantiate(ServerLocator.Instance.PopupGenericPrefab,_sender.localPosition, Quaternion.identity);
        newPopup.SetParent(_sender, false);
        newPopup.localPosition = _localPosOffset;
 
        PopupMessage pm = newPopup.GetComponent<PopupMessage>();

        pm.SetupGeneric( _text);
        return pm;
    }

    public static PopupMessage CreateTimeSkip(string _text)
    {
        if (ServerLocator.Instance.ActivePopup != null)
            return null;

        Vector2 spawnPoint = new Vector2(0, 500);
        Transform newPopup = Instantiate(ServerLocator.Instance.PopupTimeSkipPrefab, spawnPoint, Quaternion.identity);
        newPopup.SetParent(ServerLocator.Instance.MainCanvas.transform, false);
        newPopup.position = spawnPoint;
        PopupMessage pm = newPopup.GetComponent<PopupMessage>();
        pm.SetupTimeSkip(_text);
        return pm;
    }

    public static PopupMessage CreateEnding(Sprite _img, string _text)
    {
        if (ServerLocator.Instance.ActivePopup != null)
            return null;

        Vector2 spawnPoint = new Vector2(0, 500);
        Transform newPopup = Instantiate(ServerLocator.Instance.PopupEndingPrefab, spawnPoint, Quaternion.identity);
        newPopup.SetParent(ServerLocator.Instance.MainCanvas.transform, false);
        newPopup.position = spawnPoint;
        PopupMessage pm = newPopup.GetComponent<PopupMessage>();
        pm.SetupEnding(_img,_text);
        return pm;
    }

    void SetupEnding(Sprite _pic, string _text)
	{
        Pic.sprite = _pic;
        Name.text = _text;
        transform.localPosition = StartPoint;

        ServerLocator.Instance.AudioManager.Play("alert",1f);
        PopupAppear = StartCoroutine(PopupAppearC());
    }

    void SetupPopup(ChatHandler _chat, Sprite _pic, string _name, string _text)
    {
        Pic.sprite = _pic;
        Name.text = _name;
        Text.text = _text;
        Chat = _chat;
        transform.localPosition = StartPoint;

        ServerLocator.Instance.AudioManager.Play("popup", 1f);
        PopupAppear = StartCoroutine(PopupAppearC());
    }

    void SetupAlert(ChatHandler _chat, Sprite _pic, string _name)
    {
        Pic.sprite = _pic;
        Name.text = "Contact " + _name;
        Chat = _chat;
        transform.localPosition = StartPoint;

        ServerLocator.Instance.AudioManager.Play("alert", 1f);
        PopupAppear = StartCoroutine(PopupAppearC());
    }
    void SetupGeneric( string _text)
    {
        Text.text = _text;
        StartCoroutine(GenericPopupAppearC());
    }

    void SetupTimeSkip(string _text)
    {
        Text.text = _text;
        PopupAppear = StartCoroutine(PopupAppearC());
    }

    /// <summary>
    /// Does nothing when the linked chat is inactive; otherwise it switches to menu 0, hides the
    /// open chat, leaves full-screen photo view if it is showing, opens this chat and removes the
    /// popup.
    /// </summary>
    public void OnClick()
    {
        if (Chat.gameObject.activeInHierarchy)
        {
            ServerLocator.Instance.HPManager.SetMenuToggleOn(0);
            ServerLocator.Instance.ChatManager.HideActiveChat();
            if (ServerLocator.Instance.FullScreenOverlay.activeInHierarchy)
            {
                ServerLocator.Instance.FullScreenOverlay.GetComponent<FullScreenPhoto>().ExitFullScreen();
            }
           Chat.CallFromContactList();
            RemovePopup();
        }
    }

    public void RemovePopup()
    {
        // Called by PopupAppearC on the previous ActivePopup and by OnClick.
        StopCoroutine(PopupAppear);
        Destroy(gameObject);
    }

    IEnumerator PopupAppearC()
    {

        // Registration happens when the animation starts, so the previous popup is destroyed
        // mid-animation.
        if (ServerLocator.Instance.ActivePopup != null)
        {
            ServerLocator.Instance.ActivePopup.RemovePopup();
            ServerLocator.Instance.ActivePopup = this;
        }
        else
            ServerLocator.Instance.ActivePopup = this;

        Vector2 currentPosition = StartPoint;
        // Each tick moves 5 units: from 500 the loop runs 23 times to reach 385, then snaps to
        // EndPoint; each wait lasts at least one frame, so the slide time depends on frame rate.
        while (currentPosition.y > EndPoint.y)
        {
            yield return new WaitForSeconds(0.01f);
            currentPosition.y -= 5;
            transform.localPosition = currentPosition;
        }
        transform.localPosition = EndPoint;

        // The popup holds for 2.3 seconds before sliding back up the same 23 steps and destroying
        // itself.
        yield return new WaitForSeconds(2.3f);
        currentPosition = EndPoint;
        while (currentPosition.y < StartPoint.y)
        {
            yield return new WaitForSeconds(0.01f);
            currentPosition.y += 5;
            transform.localPosition = currentPosition;
        }

        Destroy(gameObject);
    }

    IEnumerator GenericPopupAppearC()
    {
        float step = 0.02f;

        // Uses world position, unlike PopupAppearC, so each step drops the popup one world unit
        // regardless of its parent's scale.
        Vector2 currentPosition = transform.position; //Vector 2 for  movement
        Color currentColor = Text.color; //Color for fading

        //step * 30 = 0.6f
        for (int i = 0; i < 30; i++)
		{
            currentPosition.y -= 1;
            transform.position = currentPosition;

            // With a starting alpha of 1 the text ends at 0.4 after 30 steps and is then destroyed
            // rather than faded fully.
            currentColor.a -= step;
            Text.color = currentColor;

            yield return new WaitForSeconds(step);
        }

        Destroy(gameObject);
    }


}
