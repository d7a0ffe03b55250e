/*
 * A wand pickup. When the local player stands in its trigger and presses R, InitializeWand
 * attaches the wand to that player's right hand and makes it the player's active wand and spell
 * origin. It also drops whatever item was held and puts the wand in the inventory. A buffered
 * PickUpWand RPC repeats the same steps on other clients. In the editor, OnValidate derives icon
 * color, damage range and spell count from rarity and type, clamps damage into that range, and
 * colors and hides the aura children, which stay switched off until pickup.
 */
using Photon.Pun;
using UnityEngine;

public class WandScript : ItemScript {
  public GameObject wandPrefab;
  public Wand wand;

  [HideInInspector]
  public Transform magicOrigin;

  private PlayerBase playerBase;

  public bool hideChildren = true;

  // An R press read in Update waits for the next physics step, whose trigger callbacks see it.
  private bool pickUpPressed, pickUpInStep;

  void Start() {
    base.Start();
    HideParticleEffects();
  }

  // Update is called once per frame
  void Update() {
    base.Update();
    if (Input.GetKeyDown(KeyCode.R)) pickUpPressed = true;

    // While the wand is active, it reasserts itself every frame as the player's wand and spell
    // origin.
    if (isActive) UpdateActiveWand();
  }

  void FixedUpdate() {
    pickUpInStep = pickUpPressed;
    pickUpPressed = false;
  }

  void OnTriggerStay(Collider col) {
    if (col.gameObject.tag == "Player") {
      // Remote players' objects are ignored, so only the client whose own player stands here
      // reacts to the key.
      if (col.gameObject.GetPhotonView() && !col.gameObject.GetPhotonView().IsMine) return;

      // A press counts in the first physics step after it, so one press triggers one pickup
      // however many steps a frame runs.
      if (pickUpInStep) {
        //initialize values of wand and update inventories/spells
        InitializeWand(col.gameObject);

        //add item display
        ItemDisplays.itemDisplay.AssignItem(this.wandPrefab, gameObject.GetComponent<MeshRenderer>().material, gameObject.GetComponent<WandScript>());

        //handle synch in other player clients
        if (this.photonView) {
          // Other clients receive the owner's actor number and this wand's view id, and find the
          // player by that actor number.
          this.photonView.RPC("PickUpWand", RpcTarget.OthersBuffered, col.gameObject.GetComponent<PlayerBase>().photonView.Owner.ActorNumber, this.photonView.ViewID);
        }
      }
    }
  }

  void InitializeWand(GameObject player) {
    //Detect that player has a magic wand
    myOwner = player;
    playerBase = myOwner.GetComponent<PlayerBase>();

    pickedUp = true;
    isActive = true;

    //Disable the pickup collider
    GetComponent<SphereCollider>().enabled = false;

    //Attach the wand to the player's right hand
    this.transform.parent = playerBase.rightHand;
    this.transform.localPosition = Vector3.zero;
    this.transform.localScale = Vector3.one;
    this.transform.localEulerAngles = new Vector3(-90, 0, 0);

    //Tell playerBase to update active wand.
    playerBase.activeWandObj = gameObject;
    // The spell origin is magicOrigin, which SetAuras takes from the first aura child.
    playerBase.spawnPoint = magicOrigin;
    TurnOnParticleEffects();

    //Handle item dropping
    if (playerBase.activeItem != null) {
      // The owner's client tells the other clients to drop the same item with the same arguments
      // as the local drop below; a client repeating the pickup only drops it here.
      if (this.photonView && playerBase.photonView.IsMine) {
        this.photonView.RPC("DropItem", RpcTarget.OthersBuffered, playerBase.photonView.Owner.ActorNumber, playerBase.activeItem.GetPhotonView().ViewID, 0.0f, Vector3.zero);
      }
      playerBase.DropItem(playerBase.activeItem, 0.0f, Vector3.zero);
    }

    //if it is not this players object than just add it
    if (playerBase.photonView && !playerBase.photonView.IsMine) {
      playerBase.inventory.Add(this.gameObject);
    } else {
      // The owning client replaces the slot at activeItemNum, so the wand takes the place of the
      // item that was just dropped.
      playerBase.inventory[playerBase.activeItemNum] = this.gameObject;
    }
    playerBase.activeItem = this.gameObject;
  }

  void UpdateActiveWand() {
    playerBase.activeWandObj = gameObject;
    playerBase.spawnPoint = magicOrigin;
  }

  // ---------------------------------- Visuals ---------------------------------- //
  void TurnOnParticleEffects() {
    // Enabling every child turns on all aura effects.
    for (int i = 0; i < transform.childCount; i++) {
      transform.GetChild(i).gameObject.SetActive(true);
    }
  }

  public void HideParticleEffects() {
    for (int i = 0; i < transform.childCount; i++) {
      transform.GetChild(i).gameObject.SetActive(false);
    }
  }


  [ExecuteInEditMode]
  void OnValidate() {
    // The number of children decides how many auras get colored.
    SetAuras(transform.childCount);

    //Color chart for icons
    switch (wand.rarity) {
      case Rarity.Common:
        wand.iconColor = new Color(0.541f, 0.565f, 0.580f);
        wand.baseDamage = 1;
        wand.maxDamage = 5 * 4;
        break;
      case Rarity.Normal:
        wand.iconColor = new Color(0.314f, 0.620f, 0.008f);
        wand.baseDamage = 2;
        wand.maxDamage = 5 * 2 * 4;
        break;
      case Rarity.Unique:
        wand.iconColor = new Color(0.000f, 0.576f, 0.725f);
        wand.baseDamage = 3;
        wand.maxDamage = 5 * 3 * 4;
        break;
      case Rarity.Super:
        wand.iconColor = new Color(0.675f, 0.306f, 0.831f);
        wand.baseDamage = 4;
        wand.maxDamage = 5 * 4 * 4;
        break;
      default:
        wand.iconColor = new Color(0.855f, 0.518f, 0.239f);
        wand.baseDamage = 5;
        wand.maxDamage = 5 * 5 * 4;
        break;

    }

    //set spell count per wand
    switch (wand.type) {
      case WandType.Scatter:
        wand.spellNum = 15;
        break;
      case WandType.Burst:
        wand.spellNum = 3;
        break;
      default:
        wand.spellNum = 1;
        break;
    }

    //set clamp
    if (wand.damage < wand.baseDamage) wand.damage = wand.baseDamage;
    else if (wand.damage > wand.maxDamage) wand.damage = wand.maxDamage;

  }

  void SetAuras(int auras) {
    //No Auras
    if (this.transform.childCount == 0 || !this.transform.GetChild(0)) return;

    //No particle system
    if (!this.transform.GetChild(0).GetComponent<ParticleSystem>()) return;

    // The first child serves both as the first aura and as the point spells start from.
    magicOrigin = transform.GetChild(0);

    wand.aura1 = transform.GetChild(0);
    var psmain = wand.aura1.GetComponent<ParticleSystem>().main;
    psmain.startColor = wand.aura1Color;

    // The second aura is colored when the count is 2 or more, and the third when it is exactly 3.
    if (auras >= 2) {
      wand.aura2 = transform.GetChild(1);
      var psmain2 = wand.aura2.GetComponent<ParticleSystem>().main;
      psmain2.startColor = wand.aura2Color;
    }

    if (auras == 3) {
      wand.aura3 = transform.GetChild(2);
      var psmain3 = wand.aura3.GetComponent<ParticleSystem>().main;
      psmain3.startColor = wand.aura3Color;

    }

    //hide objects after setting color
    HideChildObjects();
  }

  void HideChildObjects() {
    // Hide flags only change whether the children are listed in the hierarchy, and hideChildren
    // chooses between hiding and showing them.
    if (hideChildren) {
      for (int i = 0; i < transform.childCount; i++) {
        transform.GetChild(i).hideFlags = HideFlags.HideInHierarchy;
      }
    } else {
      for (int i = 0; i < transform.childCount; i++) {
        transform.GetChild(i).hideFlags = HideFlags.None;
      }
    }
  }


  // ---------------------------------- RPCs ---------------------------------- //
  [PunRPC]
  public void PickUpWand(int ownerID, int wandID) {
    // Calls meant for another wand's view are ignored.
    if (this.photonView.ViewID != wandID) return;

    // picked up
    GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
    foreach (GameObject player in players) {
      // The player is matched by owner actor number, and each match is initialized with this wand.
      if (player.GetComponent<PlayerBase>().photonView.Owner.ActorNumber == ownerID) {
        InitializeWand(player);
      }
    }
  }
}
