/*
 * The inventory HUD: five slot images in slot order. AssignItem shows a picked-up wand in the
 * player's active slot (the wand's icon colour, a copy of its model as the icon), RemoveItem clears
 * a slot, and a right click on a slot drops that slot's item.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemDisplays : MonoBehaviour, IPointerClickHandler {
  public static ItemDisplays itemDisplay;

  public PlayerBase playerBase;
  public Image[] slots;

  private GameObject[] icons = new GameObject[5];

  void Awake() {
    itemDisplay = this;
  }

  public void AssignItem(GameObject prefab, Material material, WandScript wandScript) {
    int slot = playerBase.activeItemNum;
    RemoveItem(slot);
    slots[slot].color = wandScript.wand.iconColor;
    icons[slot] = Instantiate(prefab, slots[slot].transform);
    icons[slot].GetComponent<MeshRenderer>().material = material;
  }

  public void RemoveItem(int slot) {
    if (icons[slot]) Destroy(icons[slot]);
    icons[slot] = null;
    slots[slot].color = Color.white;
  }

  public void OnPointerClick(PointerEventData eventData) {
    if (eventData.button != PointerEventData.InputButton.Right || !playerBase || !eventData.pointerEnter) return;
    for (int slot = 0; slot < slots.Length; slot++) {
      // IsChildOf is also true for the slot's own object.
      if (eventData.pointerEnter.transform.IsChildOf(slots[slot].transform)) {
        GameObject item = playerBase.inventory[slot];
        if (item) playerBase.DropItem(item);
        return;
      }
    }
  }
}
