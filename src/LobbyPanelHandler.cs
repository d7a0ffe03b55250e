/*
 * Switches the UI from the join panel to the lobby, turning the gameplay and lobby holders on
 * together.
 */
using UnityEngine;

public class LobbyPanelHandler : MonoBehaviour
{
    public GameObject joinPanelHolder;
    public GameObject gameplayHolder;

    public GameObject lobbyHolder;

    public void SetInLobbyPanelActive()
    {
        joinPanelHolder.SetActive(false);
        gameplayHolder.SetActive(true);

        lobbyHolder.SetActive(true);
    }
}
