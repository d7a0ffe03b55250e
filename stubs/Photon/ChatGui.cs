// Stand-in for the chat demo's window (ChatGui) that ChannelSelector calls: it shows one channel.
using UnityEngine;
using UnityEngine.UI;

public class ChatGui : MonoBehaviour {
  public string selectedChannelName;
  public Text CurrentChannelText;

  public void ShowChannel(string channelName) {
    selectedChannelName = channelName;
    CurrentChannelText.text = channelName;
  }
}
