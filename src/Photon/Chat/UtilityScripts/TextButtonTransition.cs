/*
 * Switches a UI Text between a normal and a hover color as the pointer enters and leaves, and
 * resets it to normal whenever the component is enabled or disabled. When a Selectable is linked,
 * the color changes only while it is interactable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Photon.Chat.UtilityScripts {
  [RequireComponent(typeof(Text))]
  public class TextButtonTransition : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    public Selectable Selectable;
    public Color NormalColor = Color.white;
    public Color HoverColor = Color.black;

    private Text _text;

    public void Awake() {
      _text = GetComponent<Text>();
    }

    public void OnEnable() {
      _text.color = NormalColor;
    }

    public void OnDisable() {
      _text.color = NormalColor;
    }

    public void OnPointerEnter(PointerEventData eventData) {
      // With no Selectable set, the hover color always applies.
      if (Selectable == null || Selectable.IsInteractable()) _text.color = HoverColor;
    }

    public void OnPointerExit(PointerEventData eventData) {
      if (Selectable == null || Selectable.IsInteractable()) _text.color = NormalColor;
    }
  }
}
