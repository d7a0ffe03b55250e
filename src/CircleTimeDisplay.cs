/*
 * Each frame this shows the storm countdown as minutes and seconds on the gameplay and spectator
 * texts, and colours a background by whether the storm is waiting or shrinking. CircleScript sets
 * the target time and the waiting flag. The target is an absolute time, read on the Photon network
 * clock when connected and on unscaled game time otherwise.
 */
using UnityEngine;
using TMPro;
using Photon.Pun;
using UnityEngine.UI;

public class CircleTimeDisplay : MonoBehaviour
{
    public TMP_Text circleTimerGameplayText;
    public TMP_Text circleTimerSpectatorText;
    public Image backgroundColor;
    float nextCircleTime;
    bool waiting;
    public Color waitingColor, activeColor;

    private void Start()
    {
        // A value of -1 means no target yet, so no text is drawn until SetNextStormTime is called.
        nextCircleTime = -1;
        waiting = true;
    }

    private void Update()
    {
        if (waiting)
        {
            backgroundColor.color = waitingColor;
        }
        else
        {
            backgroundColor.color = activeColor;
        }

        if (nextCircleTime != -1)
        {
            float curTime = 0;
            if (PhotonNetwork.IsConnected)
            {
                curTime = (float)PhotonNetwork.Time;
            }
            else
            {
                curTime = Time.unscaledTime;
            }
            
            float diff = nextCircleTime - curTime;
            // A target already passed shows 0:00 instead of a negative time.
            if (diff < 0)
            {
                diff = 0;
            }
            
            // For example, 125.7 seconds left shows as 2:05.
            string minText = Mathf.Floor(diff / 60).ToString("0");
            string secText = Mathf.Floor(diff % 60).ToString("00");
            string timerText = minText + ":" + secText;
            
            
            if (circleTimerGameplayText)
            {
                circleTimerGameplayText.SetText(timerText);
            }

            if (circleTimerSpectatorText)
            {
                circleTimerSpectatorText.SetText(timerText);
            }
        }
    }

    public void SetNextStormTime(float nextStormTime)
    {
        nextCircleTime = nextStormTime;
    }

    public void SetStormWaiting(bool _waiting)
    {
        waiting = _waiting;
    }
}
