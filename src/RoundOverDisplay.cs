/*
 * Ends the round once per client. It picks the first room player still flagged "remaining" and
 * matches them to a scene player object by owner actor number. After a short delay it shows the
 * game-over canvas with a win or loss message, and after a longer delay it sends the client back
 * to the lobby through the GameLogicManager. The roundOver flag makes repeat calls to ShowWinner
 * do nothing, and IsRoundOver reports it.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;

public class RoundOverDisplay : MonoBehaviour {
  private bool roundOver = false;

  public CanvasHandler canvasHandler;

  public TMP_Text resultText;

  public bool IsRoundOver() {
    return this.roundOver;
  }

  public void ShowWinner() {
    if (this.roundOver) return;

    this.roundOver = true;

    Player winningPhotonPlayer = GetWinningPhotonPlayer();

    // A missing winner is only logged and the flow goes on; GetWinningPlayerBase then returns
    // null, and every client shows the loss text.
    if (winningPhotonPlayer == null) Debug.LogError("no photonView found");

    PlayerBase winningPlayerBase = GetWinningPlayerBase(winningPhotonPlayer);

    StartCoroutine(DisplayResults(winningPlayerBase));
  }

  IEnumerator DisplayResults(PlayerBase player) {
    //wait a few seconds to let the other players die
    yield return new WaitForSecondsRealtime(3);

    // Enable the cursor
    Cursor.visible = true;
    Cursor.lockState = CursorLockMode.None;

    // display Results
    this.canvasHandler.SetCanvasAsActive(CanvasHandler.CanvasType.GameOver);

    // The winner's own object is switched to spectating.
    if (player) player.SetSpectating(true);

    string resultsString = string.Empty;

    // The win text appears only on the client that owns the winner's view; everyone else sees the
    // loss text.
    if (player && player.photonView && player.photonView.IsMine) {
      resultsString = resultsString + "#1" + "\nCongraduations!";
    } else {
      resultsString = resultsString + "Sorry you lost" + "\nBetter luck next time!";
    }
    if (resultText) resultText.SetText(resultsString);


    //wait a few seconds to let the players see who won
    yield return new WaitForSecondsRealtime(30);

    // Needs an object tagged "Game Manager" carrying a GameLogicManager.
    GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameLogicManager>().ReturnToLobby();
  }

  Player GetWinningPhotonPlayer() {
    if (PhotonNetwork.IsConnected && PhotonNetwork.CurrentRoom != null) {
      Dictionary<int, Player> players = PhotonNetwork.CurrentRoom.Players;
      foreach (KeyValuePair<int, Player> player in players) {
        if (player.Value.CustomProperties.TryGetValue("remaining", out var remaining)) {
          // Returns the first flagged player in dictionary order, so if several are still flagged
          // only one of them is chosen.
          if ((bool)remaining) return player.Value;
        }
      }
    }
    return null;
  }

  PlayerBase GetWinningPlayerBase(Player photonPlayer) {
    if (photonPlayer == null) {
      Debug.LogError("not supplied a photonPlayer!");
      return null;
    }
    GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
    for (int i = 0; i < players.Length; i++) {
      PlayerBase playerBase = players[i].GetComponent<PlayerBase>();
      // Scene objects are matched to the room player through the view's owner actor number.
      if (playerBase.photonView && playerBase.photonView.OwnerActorNr == photonPlayer.ActorNumber) {
        return playerBase;
      }

    }
    Debug.LogError("could not find winning player!");
    return null;
  }
}
