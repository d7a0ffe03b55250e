/*
 * Shows exactly one of three canvases (gameplay, spectator or game over) and hides the other two,
 * starting on gameplay.
 */
using UnityEngine;

public class CanvasHandler : MonoBehaviour
{
    public enum CanvasType
    {
        Gameplay,
        Spectator,
        GameOver
    }

    public GameObject gameplayCanvas, spectatorCanvas, gameoverCanvas;

    private void Start()
    {
        SetCanvasAsActive(CanvasType.Gameplay);
    }

    public void SetCanvasAsActive(CanvasType type)
    {
        GameObject canvas = GetCanvasObjectFromType(type);

        // Each canvas is active only if it is the chosen one, so every call also hides whichever
        // canvas was shown before.
        gameplayCanvas.SetActive(canvas == gameplayCanvas);
        spectatorCanvas.SetActive(canvas == spectatorCanvas);
        gameoverCanvas.SetActive(canvas == gameoverCanvas);
    }

    GameObject GetCanvasObjectFromType(CanvasType type)
    {
        switch (type)
        {
            case CanvasType.Spectator:
                return spectatorCanvas;

            case CanvasType.GameOver:
                return gameoverCanvas;

            // Any unrecognised value falls back to the gameplay canvas.
            case CanvasType.Gameplay:
            default:
                return gameplayCanvas;
        }
    }
}
