/*
 * On the Game Manager. Once more than one player has been counted remaining, the round ends when
 * the count falls to one or none. ReturnToLobby leaves the room and loads the "Launcher" scene.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameLogicManager : MonoBehaviour {
  private PlayersRemainingDisplay playersRemainingDisplay;
  private RoundOverDisplay roundOverDisplay;
  private bool severalRemained;

  void Start() {
    playersRemainingDisplay = GetComponent<PlayersRemainingDisplay>();
    roundOverDisplay = GetComponent<RoundOverDisplay>();
  }

  void Update() {
    int remaining = playersRemainingDisplay.GetRemainingPlayers();
    if (remaining > 1) severalRemained = true;
    else if (severalRemained) roundOverDisplay.ShowWinner();
  }

  public void ReturnToLobby() {
    if (PhotonNetwork.IsConnected) PhotonNetwork.LeaveRoom();
    SceneManager.LoadScene("Launcher");
  }
}
