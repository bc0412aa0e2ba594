/*
 * Shows a 24-hour "HH:MM" clock in a TextMeshPro label and moves it forward by a given number of
 * minutes. Jumps of up to 11 minutes update it at once, while longer ones animate minute by minute
 * over about one second with a short font-size pulse.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class Clock : MonoBehaviour
{
    int BaseClockSize = 36;
    TextMeshProUGUI timeDisplay; public bool compact;

    int hour; int minute; string hourText; string minuteText;
    Coroutine ProgressTimeRef;

    void Awake()
    {
        timeDisplay = GetComponent<TextMeshProUGUI>();
        // Every clock starts at 01:01 until SetTime is called.
        SetTime(1, 1);
    }

    public void SetTime(int _hour, int _minute)
    {
        hour = _hour; minute = _minute;
        DisplayTime();
    }

    public void ProgressTime(int _minutes)
    {
        // For an animated jump, a running animation is stopped and its font size restored; its
        // stored end time is shown, because the coroutine saves the end time before animating.
        if (_minutes > 11)
        {
            if (ProgressTimeRef!=null)
            {
                StopCoroutine(ProgressTimeRef);
                timeDisplay.fontSize = BaseClockSize;
                DisplayTime();
            }
            ProgressTimeRef = StartCoroutine(ProgressTimeC(_minutes));
        }
        else
        {
            minute += _minutes;
            // A single wrap is enough for small steps: 23:55 plus 10 gives minute 65, then hour 24
            // and minute 5, which becomes 00:05.
            if (minute > 59) { hour++; minute -= 60; }
            if (hour > 23) hour = 0;
            DisplayTime();
        }
    }

    void DisplayTime()
    {
        hourText = hour.ToString().PadLeft(2, '0');
        minuteText = minute.ToString().PadLeft(2,'0');
        timeDisplay.text = hourText + ":" + minuteText;
    }

    public int[] GetTime() => new int[] { hour, minute };

    /// <summary>
    /// Computes and stores the end time first, so 20 minutes from 23:50 stores 00:10, then counts
    /// the label up one minute per step with 1/_min seconds between steps.
    /// </summary>
    IEnumerator ProgressTimeC(int _min)
    {
        int _h = hour;
        int _m = minute+_min;
        int currentHour = hour; int currentMinute = minute;
        //progress the "end time" which is set here
        while (_m>59) { _m -= 60; _h++; if (_h > 23) _h = 0; }
        //set late so it doesnt mess with ui
        hour = _h; minute = _m;
        //start the animation - get ready to override the ui.
        float wait = 1f / _min;
        for (int i = 1; i < (_min + 1); i++)
        {
            currentMinute++;
            if (currentMinute > 59) { currentHour++; currentMinute = 0; }
            if (currentHour > 23) currentHour = 0;
            timeDisplay.text = currentHour.ToString().PadLeft(2, '0') + ":" + currentMinute.ToString().PadLeft(2, '0');
            //trick to display the time fast and balanced
            if (i<5) timeDisplay.fontSize += 1;
            else if (i>_min - 4) timeDisplay.fontSize-= 1;
            yield return new WaitForSeconds(wait);
        }
            DisplayTime();

    }
}
