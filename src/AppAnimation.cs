using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AppAnimation : MonoBehaviour
{
    // Appear - Close animations
    [SerializeField]
    private bool HideInsteadOfDisabling;

    // If appapp has toggle component, toggle it
    [SerializeField]
    private Toggle toggle;
    private Vector2 StartingScale = new Vector2(0.3f, 0.3f);
    private Vector2 ScaleStep = new Vector2(0.15f, 0.15f);
    private Vector2 IdleChatPosition = new Vector2(700, 0);

    private AppAnimation menuToCallBack;

    public void EnableAnimation()
    {
        // The object must already be active, because a coroutine cannot start on an inactive
        // GameObject.
        StopAllCoroutines();
        StartCoroutine(EnableAnimationC());
    }

    public void EnableNoAnimation()
    {
        this.transform.localScale = Vector2.one;
        this.transform.localPosition = Vector2.zero;
    }

    /// <summary>
    /// From 0.3 in steps of 0.15 the scale runs 0.45, 0.6, 0.75, 0.9, 1.05, so there are five fixed
    /// steps and the overshoot is snapped back to 1.
    /// </summary>
    IEnumerator EnableAnimationC()
    {
        transform.localPosition = Vector2.zero;
        transform.localScale = StartingScale;
        Vector2 currentScale = StartingScale;
        while (currentScale.x < 1)
        {
            // The pace follows the physics fixed timestep, not the frame rate.
            yield return new WaitForFixedUpdate();
            currentScale += ScaleStep;
            transform.localScale = currentScale;
        }
        transform.localScale = Vector2.one;
        transform.localPosition = Vector2.zero;
    }

    //If appapp has toggle component, append animation to onvaluechange toggle
    public void ToggleMenu()
    {
        if (toggle.isOn)
        {
            EnableAnimation();
        }
        else
        {
            DisableAnimation();
        }
    }

    //If ToggleMenu and DisableAnimation is called at the same time, call back from the menu, go back to it
    public void CallbackFromMenu(AppAnimation _menu)
    {
        menuToCallBack = _menu;
    }

    public void ToggleOffWithCallback()
    {
        if (!toggle.isOn)
        {
            DisableAnimation();
        }

        if (menuToCallBack == null)
        {
            toggle.isOn = false;
        }
        else
        {
            // The callback menu must have a Toggle, or this throws.
            menuToCallBack.GetComponent<Toggle>().isOn = true;
        }
        // A callback is used at most once.
        menuToCallBack = null;
    }

    public void DisableAnimation()
    {
        //If appapp has toggle component, when closing, stop check if there is a callback
        menuToCallBack = null;

        //If you have Chat Handler and click close on chat, reset CurrentlyDisplayed
        if (TryGetComponent(out ChatHandler chatRef))
        {
            // Closing the chat clears its display and skip state so that reopening starts fresh.
            chatRef.CurrentlyDisplayed = false;
            chatRef.skipActive = false;
        }

        if (HideInsteadOfDisabling)
        {
            StartCoroutine(HideAnimationC());
        }
        else
        {
            StartCoroutine(DisableAnimationC());
        }


    }

    public void DisableNoAnimation()
    {
        //If appapp has toggle component, when closing, stop check if there is a callback
        menuToCallBack = null;

        //If you have Chat Handler and click close on chat, reset CurrentlyDisplayed
        if (TryGetComponent(out ChatHandler chatRef))
        {
            chatRef.CurrentlyDisplayed = false;
        }

        if (HideInsteadOfDisabling)
        {
            this.transform.localScale = StartingScale;
            this.transform.localPosition = IdleChatPosition;
        }
        else
        {
            this.transform.localScale = StartingScale;
            this.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// From 1 the scale runs 0.85, 0.7, 0.55, 0.4, 0.25, so the loop stops at 0.25, just below
    /// StartingScale.
    /// </summary>
    IEnumerator DisableAnimationC()
    {
        Vector2 currentScale = Vector2.one;
        while (currentScale.x > StartingScale.x)
        {
            yield return new WaitForFixedUpdate();
            currentScale -= ScaleStep;
            transform.localScale = currentScale;
        }
        gameObject.SetActive(false);
    }

    IEnumerator HideAnimationC()
    {
        Vector2 currentScale = Vector2.one;
        while (currentScale.x > StartingScale.x)
        {
            yield return new WaitForFixedUpdate();
            currentScale -= ScaleStep;
            transform.localScale = currentScale;
        }
        // The object stays active and is only shrunk and moved aside, so its components keep
        // updating.
        transform.localPosition = IdleChatPosition;
    }

}
