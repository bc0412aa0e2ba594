/*
 * Runs the lock screen: it mirrors the corner clock, fades in and out, and can animate a time skip
 * before handing control back to the chat story. SkipDay starts the rolling-clock coroutine.
 * UnlockScreen may interrupt it, and then writes the stored target time straight to the clock.
 * Both the natural end of a skip and UnlockScreen fade the screen out and release the story pause.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class LockScreen : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI LSClock;
    [SerializeField] private TextMeshProUGUI Day;
    private int BaseFontSize = 100;
    private Clock clock;
    private Coroutine TimeSkipRolling;
    private CanvasGroup canvasGroup;
    private bool loadedIn = false;
    /// <summary>
    /// Stored as hour * 100 + minute, e.g. 1430 for 14:30.
    /// </summary>
    private int currentRollingTimeTarget = 0; // If the coroutine is interrupted, set the clock to this value

    private void Awake() {
        clock = ServerLocator.Instance.CornerClock;
        canvasGroup = GetComponent<CanvasGroup>();
    }

    private void OnEnable() {
        int[] timeArray = clock.GetTime();
        LSClock.text = timeArray[0].ToString().PadLeft(2, '0') + " : " + timeArray[1].ToString().PadLeft(2, '0');
        // The first enable only shows the time; the fade-in plays from the second enable onward.
        if(loadedIn == false) {
            loadedIn = true;
            return;
        }
        StartCoroutine(ApperanceAnimationC());
    }

    public void UnlockScreen() {
        if(TimeSkipRolling != null){ 
            StopCoroutine(TimeSkipRolling);
            LSClock.fontSize = BaseFontSize;
            // A stored target of 0 is the relative skip mode or no skip at all, so an interrupt
            // then leaves the real clock unchanged.
            if(currentRollingTimeTarget > 0) {
                int _hour = currentRollingTimeTarget / 100;
                int _minute = currentRollingTimeTarget % 100;
                clock.SetTime(_hour, _minute);
            }
            TimeSkipRolling = null;
            currentRollingTimeTarget = 0;
        }
        ServerLocator.Instance.AudioManager.StopPlayingSound("clockTicking", 0.07f);
        StartCoroutine(DisapperanceAnimationC());
        ServerLocator.Instance.ChatManager.ReleaseStoryPause();
    }

    public void SkipDay(int _setTime, string _day) {
        Day.enabled = false;
        TimeSkipRolling = StartCoroutine(SkipDayC(_setTime, _day));
    }

    private IEnumerator ApperanceAnimationC() {
        canvasGroup.alpha = 0f;
        yield return new WaitForSeconds(1);
        for(int i = 0; i < 20; i++) {
            canvasGroup.alpha = i * 0.05f;
            yield return new WaitForSeconds(0.01f);
        }
        canvasGroup.alpha = 1f;
    }

    private IEnumerator DisapperanceAnimationC() {
        canvasGroup.alpha = 1f;
        for(int i = 20; i > 0; i--) {
            canvasGroup.alpha = i * 0.05f;
            yield return new WaitForSeconds(0.01f);
        }
        canvasGroup.alpha = 0f;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Rolls the clock face in three phases. An accelerating run of ten ticks adds 3 h 10 min while
    /// the font grows by 10. A steady roll then reaches 3 h 10 min before the end point. A
    /// decelerating run adds the same 3 h 10 min back while the font shrinks, landing exactly on
    /// the end point.
    /// </summary>
    private IEnumerator SkipDayC(int _setTime, string _day) {
        yield return new WaitForSeconds(1);
        int _currHour;
        int _currMin;
        int _setHour;
        int _setMin;
        Day.enabled = false;
        Day.text = _day;
        ServerLocator.Instance.AudioManager.Play("clockTicking", 0.7f);
        int[] timeArray = clock.GetTime();
        int _hour = timeArray[0];
        int _minute = timeArray[1];
        currentRollingTimeTarget = _setTime; //precaution for interrupts
        // The end point is the given HHMM time, or with 0 the current clock time; the steady roll
        // aims 3 h 10 min earlier, borrowing an hour when minutes go negative. Target 0905 gives
        // 05:55; starting at 08:20 with 0 gives 05:10, so the face passes 11:30, rolls round to
        // 05:10 and ends back on 08:20.
        if(_setTime == 0) { //skip 3 hours and 10 min
            _currHour = _hour;
            _currHour -= 3;
            if(_currHour < 0) {
                _currHour += 24;
            }
            _currMin = _minute;
            _currMin -= 10;
            if(_currMin < 0) {
                _currMin += 60;
                _currHour -= 1;
                if(_currHour < 0) {
                    _currHour += 24;
                }
            }
        } else {
            _currHour = _setTime / 100;
            _currHour -= 3;
            if(_currHour < 0) {
                _currHour += 24;
            }
            _currMin = _setTime % 100;
            _currMin -= 10;
            if(_currMin < 0) {
                _currMin += 60;
                _currHour -= 1;
                if(_currHour < 0) {
                    _currHour += 24;
                }
            }
        }
        // Each tick adds a minute with carry, and ticks 3, 6 and 9 add an hour; waits shrink as
        // 0.4/i seconds, from 0.4 down to 0.04.
        for(int i = 1; i < 11; i++) {
            _minute += 1;
            if(_minute > 59) {
                _hour += 1;
                _minute = 0;
            }
            if(i % 3 == 0) {
                _hour += 1;
            }
            if(_hour > 23) {
                _hour = 0;
            }
            
            LSClock.text = _hour.ToString().PadLeft(2, '0') + " : " + _minute.ToString().PadLeft(2, '0');
            LSClock.fontSize += 1;
            float _rolllength = 0.4f;
            _rolllength /= i;
            yield return new WaitForSeconds(_rolllength);
        }
        float RollLength = 0.05f;
        int SAFECOUNTER = 0;
        // Each 0.05 s frame moves hours by one and minutes by up to two, each dial wrapping on its
        // own without carry. Every minute step checks the target first, so it cannot pass it.
        // Valid times meet within 30 frames, and the counter stops the roll after 500.
        while(_hour != _currHour || _minute != _currMin) {
            if(_hour != _currHour) {
                _hour += 1;
                if(_hour > 23) {
                    _hour = 0;
                }
            }
            if(_minute != _currMin) {
                _minute += 1;
                if(_minute > 59) {
                    _minute = 0;
                }
            }
            if(_minute != _currMin) {
                _minute += 1;
                if(_minute > 59) {
                    _minute = 0;
                }
            }

            LSClock.text = _hour.ToString().PadLeft(2, '0') + " : " + _minute.ToString().PadLeft(2, '0');

            yield return new WaitForSeconds(RollLength);
            SAFECOUNTER += 1;
            if(SAFECOUNTER > 500) {
                Debug.LogError("infinite while loop in LockScreen"); 
                break; 
            }
        }
        ServerLocator.Instance.AudioManager.StopPlayingSound("clockTicking", 0.03f);
        // Same tick pattern as the opening run, with waits growing as i/30 seconds, from about
        // 0.03 to 0.33.
        for(int i = 1; i < 11; i++) {
            _minute += 1;
            if(_minute > 59) {
                _hour += 1;
                _minute = 0;
            }
            if(i % 3 == 0) {
                _hour += 1;
            }
            if(_hour > 23) {
                _hour = 0;
            }
            
            LSClock.text = _hour.ToString().PadLeft(2, '0') + " : " + _minute.ToString().PadLeft(2, '0');

            LSClock.fontSize -= 1;
            float _rolllength = i / 30f;
            yield return new WaitForSeconds(_rolllength);
        }
        // The real clock changes only here, and clearing the target keeps a later UnlockScreen
        // from applying it again.
        clock.SetTime(_hour, _minute);
        currentRollingTimeTarget = 0;
        Day.enabled = true;
        ServerLocator.Instance.AudioManager.Play("sudden", 1f);
        yield return new WaitForSeconds(3f);
        StartCoroutine(DisapperanceAnimationC());
        ServerLocator.Instance.ChatManager.ReleaseStoryPause();
    }
}
