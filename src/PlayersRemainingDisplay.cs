/*
 * Each frame, counts the room players whose "remaining" custom property is true and writes that
 * count to whichever of the gameplay and spectator labels are set. GetRemainingPlayers returns the
 * last count, which stays -1 until a frame has run inside a room.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;

public class PlayersRemainingDisplay : MonoBehaviour {
  public TMP_Text playersRemainingGameplayText;
  public TMP_Text playersRemainingSpectatorText;

  private int remainingPlayers = -1;

  void Update() {
    if (PhotonNetwork.IsConnected && PhotonNetwork.CurrentRoom != null) {
      Dictionary<int, Player> players = PhotonNetwork.CurrentRoom.Players;
      remainingPlayers = 0;
      foreach (KeyValuePair<int, Player> player in players) {
        // Players who lack the property are not counted.
        if (player.Value.CustomProperties.TryGetValue("remaining", out var remaining)) {
          if ((bool)remaining) remainingPlayers++;
        }
      }

      if (playersRemainingGameplayText) playersRemainingGameplayText.SetText(remainingPlayers.ToString());
      if (playersRemainingSpectatorText) playersRemainingSpectatorText.SetText(remainingPlayers.ToString());
    }
  }

  public int GetRemainingPlayers() {
    return remainingPlayers;
  }
}
