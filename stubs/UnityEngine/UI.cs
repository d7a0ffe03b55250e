// Stand-in for the Unity engine's UI (UnityEngine.UI), event system (UnityEngine.EventSystems)
// and TextMesh Pro text. The host calls the pointer handlers as the engine's event system does.
namespace UnityEngine.UI {
  public class Graphic : Behaviour {
    public Color color = Color.white;
  }

  public class Text : Graphic {
    public string text;
  }

  public class Image : Graphic { }

  public class Selectable : Behaviour {
    public bool interactable = true;
    public bool IsInteractable() => interactable && isActiveAndEnabled;
  }
}

namespace UnityEngine.EventSystems {
  public class EventSystem : Behaviour { }
  public class StandaloneInputModule : Behaviour { }

  public class PointerEventData {
    public enum InputButton { Left, Right }
    public InputButton button;
    public GameObject pointerEnter;
  }

  public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
  public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
  public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace TMPro {
  public class TMP_Text : UnityEngine.Behaviour {
    public string text;
    public void SetText(string sourceText) => text = sourceText;
  }
}
