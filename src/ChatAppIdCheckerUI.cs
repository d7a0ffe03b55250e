/*
 * Runs every frame, in edit mode too. It writes a red warning into the Description text while the
 * Photon server settings have no chat app id, and clears the text once one is set.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

// disable warning about fields that are never assigned, their default value is used intentionally
#pragma warning disable 0649

[ExecuteInEditMode]
public class ChatAppIdCheckerUI : MonoBehaviour {
  public Text Description;

  public void Update() {
    if (string.IsNullOrEmpty(PhotonNetwork.PhotonServerSettings.AppSettings.AppIdChat)) {
      Description.text = "<Color=Red>WARNING:</Color>\nPlease setup a Chat AppId in the PhotonServerSettings file.";
    } else {
      Description.text = string.Empty;
    }
  }
}
