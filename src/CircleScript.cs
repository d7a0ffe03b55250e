/*
 * Runs the storm zone: the parent transform of this trigger is the circle, which moves and shrinks
 * toward random points over up to three rounds. The master client, or an offline game, picks each
 * centre and broadcasts it and the next storm time through buffered RPCs. Every client runs the
 * same ShrinkCircleToPoints coroutine, while other connected clients only wait. Entering or
 * leaving the trigger toggles a smog effect for the main camera and, for the local player only,
 * starts or stops a damage loop that grows each round. The countdown is shown by the
 * CircleTimeDisplay on the Game Manager object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

public class CircleScript : MonoBehaviour
{
    /// <summary>
    /// Durations in seconds, indexed by circleNum; ShrinkCircle reads indices 0 to 2, so the list
    /// needs at least three entries.
    /// </summary>
    public List<int> stormTimes;
    public GameObject smog;

    private Transform circle;
    /// <summary>
    /// Count of finished shrinks; AdjustSize raises it, and ShrinkCircle stops once it reaches
    /// three.
    /// </summary>
    private int circleNum;
    /// <summary>
    /// Damage per tick, starting at 1 and rising by one after each finished shrink.
    /// </summary>
    private int damageRate = 1;
    private float startSize = 900f;
    /// <summary>
    /// Target diameter for the next shrink: 900, then 450, then 225, halved by AdjustSize after
    /// each shrink.
    /// </summary>
    float circleSize;
    /// <summary>
    /// Centre of the latest shrink, around which the next centre is chosen.
    /// </summary>
    Vector2 lastPoints;
    /// <summary>
    /// Set while a shrink runs; a shrink that arrives meanwhile, as replayed buffered calls do,
    /// waits for it to finish.
    /// </summary>
    bool shrinking;
    /// <summary>
    /// The local player's damage loop; leaving the zone again stops it before starting anew.
    /// </summary>
    Coroutine stormDamage;

    PhotonView view;
    CircleTimeDisplay circleTimeDisplay;

    private void Start()
    {
        // The parent is the object that gets scaled and moved; this object supplies the trigger
        // and the network view.
        circle = transform.parent;
        circleSize = startSize;
        view = GetComponent<PhotonView>();

        GameObject gameManager = GameObject.FindGameObjectWithTag("Game Manager");
        if (gameManager)
        {
            circleTimeDisplay = gameManager.GetComponent<CircleTimeDisplay>();
        }
        else
        {
            Debug.LogError("Can't find object with tag Game Manager");
        }
        
        StartCoroutine(ShrinkCircle());
    }

    private void Update()
    {
    }

    private void OnTriggerEnter(Collider col)
    {
        // The camera entering the zone hides the smog effect, and leaving shows it.
        if (col.tag == "MainCamera")
        {
            smog.SetActive(false);
        }
        if (col.tag == "Player")
        {
            GameObject player = col.gameObject;

            // Only the locally owned player is tracked, so each client damages only its own
            // player.
            if (!CheckIfPlayerIsMe(player))
            {
                return;
            }

            // Clearing inStorm ends the PlayerInStorm loop at its next check.
            player.GetComponent<PlayerBase>().inStorm = false;
        }
    }

    private void OnTriggerExit(Collider col)
    {
        if (col.tag == "MainCamera")
        {
            smog.SetActive(true);
        }
        if (col.tag == "Player")
        {
            GameObject player = col.gameObject;

            if (!CheckIfPlayerIsMe(player))
            {
                return;
            }

            if (stormDamage != null)
            {
                StopCoroutine(stormDamage);
            }
            stormDamage = StartCoroutine(PlayerInStorm(col.gameObject));
        }
    }

    bool CheckIfPlayerIsMe(GameObject player)
    {
        PhotonView pView = player.GetComponent<PhotonView>();
        // A player with no PhotonView counts as local.
        if (pView && !pView.IsMine)
        {
            return false;
        }

        return true;
    }
    
    void AdjustSize()
    {
        circleNum++;
        damageRate++;
        circleSize /= 2;
    }

    IEnumerator ShrinkCircleToPoints(Vector2 circlePoints)
    {
        float timeRef = 0;

        while (shrinking)
        {
            yield return null;
        }
        shrinking = true;

        Vector3 startScale = circle.localScale;
        Vector3 startPos = circle.position;
        lastPoints = circlePoints;
        // The centre keeps a fixed height of -150, and the 2D point maps x to x and y to z.
        Vector3 newPos = new Vector3(circlePoints.x, -150, circlePoints.y);

        if (circleTimeDisplay)
        {
            circleTimeDisplay.SetStormWaiting(false);

            // The master client stamps the next storm time on the shared PhotonNetwork.Time and
            // forwards it; other clients compute it locally. The wait is 60 seconds for rounds 0
            // and 1 and stormTimes[circleNum] from round 2 on.
            if (PhotonNetwork.IsConnected && PhotonNetwork.IsMasterClient)
            {
                float stormWaitTime = 60;
                if (circleNum >= 2)
                {
                    stormWaitTime = stormTimes[circleNum];
                }
                float nextStormTime = stormWaitTime + (PhotonNetwork.IsConnected ? (float)PhotonNetwork.Time : Time.unscaledTime);
                circleTimeDisplay.SetNextStormTime(nextStormTime);
                view.RPC("SetStormTime", RpcTarget.OthersBuffered, nextStormTime);
            }
            else
            {
                float stormWaitTime = 60;
                if (circleNum >= 2)
                {
                    stormWaitTime = stormTimes[circleNum];
                }
                float nextStormTime = stormWaitTime + (PhotonNetwork.IsConnected ? (float)PhotonNetwork.Time : Time.unscaledTime);
                circleTimeDisplay.SetNextStormTime(nextStormTime);
            }
        }

        // timeRef runs from 0 to 1 over the shrink; at 60 fps a 60-second shrink adds about 1/3600
        // per frame.
        while (timeRef < 1)
        {
            if (circleNum >= 2)
            {
                timeRef += Time.deltaTime / stormTimes[circleNum];
            }
            else
            {
                timeRef += Time.deltaTime / 60f;
            }

            // The height scale stays at 100; only x and z follow circleSize.
            circle.localScale = Vector3.Lerp(startScale, new Vector3(circleSize, 100, circleSize), timeRef);

            circle.position = Vector3.Lerp(startPos, newPos, timeRef);

            yield return null;
        }

        if (circleTimeDisplay)
        {
            circleTimeDisplay.SetStormWaiting(true);
        }

        AdjustSize();
        shrinking = false;
    }

    IEnumerator ShrinkCircle()
    {
        while(circleNum < 3)
        {
            // For the master: announce the wait, wait in real time, pick a centre, send it to
            // others, then shrink locally and wait for the shrink to finish.
            if (PhotonNetwork.IsConnected && PhotonNetwork.IsMasterClient && view)
            {
                view.RPC("SetStormTime", RpcTarget.OthersBuffered,
                    (float)PhotonNetwork.Time + stormTimes[circleNum]);

                if (circleTimeDisplay)
                {
                    circleTimeDisplay.SetNextStormTime((float)PhotonNetwork.Time + stormTimes[circleNum]);
                }

                yield return new WaitForSecondsRealtime(stormTimes[circleNum]);
                
                Vector2 circlePoints;
                
                // While wider than 1200, the centre is anywhere within 281.8 of the origin. After
                // that it stays within the current radius minus the new radius of the last centre,
                // so the new circle fits inside the old one; for example, scale 900 and circleSize
                // 450 allow an offset of up to 225.
                if (circle.localScale.x > 1200)
                {
                    circlePoints = Random.insideUnitCircle * 281.8f;
                }
                else
                {
                    circlePoints = Random.insideUnitCircle * ((circle.localScale.x / 2) - (circleSize / 2)) +
                                       lastPoints;
                }

                view.RPC("StartCircleShrinkToPoints", RpcTarget.OthersBuffered, circlePoints);

                yield return StartCoroutine(ShrinkCircleToPoints(circlePoints));
            }
            else if (!PhotonNetwork.IsConnected)
            {
                yield return null;

                if (circleTimeDisplay)
                {
                    circleTimeDisplay.SetNextStormTime(Time.unscaledTime + stormTimes[circleNum]);
                }

                yield return new WaitForSecondsRealtime(stormTimes[circleNum]);
                
                Vector2 circlePoints;

                if (circle.localScale.x > 1200)
                {
                    circlePoints = Random.insideUnitCircle * 281.8f;
                }
                else
                {
                    circlePoints = Random.insideUnitCircle * ((circle.localScale.x / 2) - (circleSize / 2)) +
                                       lastPoints;
                }

                yield return StartCoroutine(ShrinkCircleToPoints(circlePoints));
            }
            else
            {
                // Connected non-master clients poll every 3 seconds and get their shrinks through
                // StartCircleShrinkToPoints; if a client becomes master, it takes over at its
                // current circleNum.
                yield return new WaitForSecondsRealtime(3);
            }
        }
    }

    IEnumerator PlayerInStorm(GameObject player)
    {
        PlayerBase pBase = player.GetComponent<PlayerBase>();
        // The flag is set before the half-second grace period, so re-entering within that time
        // clears it and no damage is dealt.
        pBase.inStorm = true;

        yield return new WaitForSeconds(0.5f);

        while (pBase.inStorm)
        {
            pBase.DoDamage(damageRate, null);
            yield return new WaitForSeconds(1);
        }
        yield return null;
    }

    /// <summary>
    /// Runs on other clients through the master's buffered RPC and only updates the countdown.
    /// </summary>
    [PunRPC]
    public void SetStormTime(float currentStormTime)
    {
        if (circleTimeDisplay)
        {
            circleTimeDisplay.SetNextStormTime(currentStormTime);
        }
    }

    [PunRPC]
    public void StartCircleShrinkToPoints(Vector2 circlePoints)
    {
        StartCoroutine(ShrinkCircleToPoints(circlePoints));
    }
}
