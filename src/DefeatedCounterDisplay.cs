/*
 * Mirrors a stored defeated-player count into up to two text labels each frame; callers change
 * only the number, and the labels catch up on the next Update.
 */
using UnityEngine;

public class DefeatedCounterDisplay : MonoBehaviour
{
    public TMPro.TMP_Text defeatedPlayersCountGameplayText;
    public TMPro.TMP_Text defeatedPlayersCountSpectatorText;

    private int defeatedPlayersCount = 0;

    // Update is called once per frame
    void Update()
    {
        // Unity's null check skips a label that is unassigned or destroyed.
        if (defeatedPlayersCountGameplayText)
        {
            defeatedPlayersCountGameplayText.SetText(defeatedPlayersCount.ToString());
        }
        if (defeatedPlayersCountSpectatorText)
        {
            defeatedPlayersCountSpectatorText.SetText(defeatedPlayersCount.ToString());
        }
    }

    public int GetDefeatedPlayersCount() { return defeatedPlayersCount; }
    public void SetDefeatedPlayersCount(int _defeatedPlayersCount) { defeatedPlayersCount = _defeatedPlayersCount; }
}
