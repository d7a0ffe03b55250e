/*
 * Stores a channel name, shows it on the first Text found among its children, and on click asks
 * the scene's ChatGui to show that channel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// This simple component is used on the Text Buttons which are shown as channelinfo and selector for subscribing / writing.
/// The channel buttons are generated in the ChatGui class and this is a helper for them.
/// </summary>
public class ChannelSelector : MonoBehaviour, IPointerClickHandler {
  public string Channel;

  public void SetChannel(string channel) {
    this.Channel = channel;

    Text t = this.GetComponentInChildren<Text>();
    t.text = this.Channel;
  }

  public void OnPointerClick(PointerEventData eventData) {
    // The ChatGui is looked up at click time, so one must be present in the scene when the button
    // is clicked.
    ChatGui gui = FindObjectOfType<ChatGui>();
    gui.ShowChannel(this.Channel);
  }
}
