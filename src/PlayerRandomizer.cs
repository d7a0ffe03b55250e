/*
 * Gives each player a random skin texture, hair style and hair color from the lists on the scene's
 * GameGenerator, and keeps every client showing the same look. Only the owning client rolls the
 * indices in Awake. It applies them locally and sends them in a buffered RPC, so other clients,
 * including ones that join later, apply the same indices through SetPlayerPlayerTextures.
 */
using Photon.Pun;
using UnityEngine;

public class PlayerRandomizer : MonoBehaviour {
  private GameGenerator playerGenerator;
  public Transform playerHead;

  private PhotonView view;

  void Awake() {
    playerGenerator = FindObjectOfType<GameGenerator>();
    // Without a generator or a head anchor, no look is applied or sent.
    if (!playerGenerator || !playerHead) return;

    view = GetComponent<PhotonView>();
    // Remote copies skip the roll and wait for the owner's RPC instead; an object with no
    // PhotonView rolls locally and sends nothing.
    if (view && !view.IsMine) return;

    RandomizePlayer();
  }

  [PunRPC]
  private void SetPlayerPlayerTextures(int viewID, int skinTextureIndex, int hairStyleIndex, int hairColorIndex) {
    // Awake may return before caching the view, so it is fetched here when missing.
    if (!view) view = GetComponent<PhotonView>();

    // Calls carrying another object's view id are ignored.
    if (view.ViewID != viewID) return;

    AddSkinTexture(skinTextureIndex);
    AddHair(hairStyleIndex, hairColorIndex);
  }

  private void RandomizePlayer() {
    // Integer Random.Range excludes its upper bound, so each index is a valid list position; with
    // 4 textures the index is 0 to 3.
    int skinTextureIndex = Random.Range(0, playerGenerator.generator.playerTextures.Count);
    AddSkinTexture(skinTextureIndex);

    int hairStyleIndex = Random.Range(0, playerGenerator.generator.hairStyles.Count);
    int hairColorIndex = Random.Range(0, playerGenerator.generator.hairColors.Count);
    AddHair(hairStyleIndex, hairColorIndex);

    if (view) {
      view.RPC("SetPlayerPlayerTextures", RpcTarget.OthersBuffered, view.ViewID, skinTextureIndex, hairStyleIndex, hairColorIndex);
    }
  }

  private void AddSkinTexture(int skinTextureIndex) {
    // A new material is made for each player, so setting its texture affects only this renderer.
    Material newMaterial = new(Shader.Find("Standard"));
    newMaterial.mainTexture = playerGenerator.generator.playerTextures[skinTextureIndex];
    GetComponentInChildren<SkinnedMeshRenderer>().material = newMaterial;
  }

  private void AddHair(int hairStyleIndex, int hairColorIndex) {
    var spawned = Instantiate(
      playerGenerator.generator.hairStyles[hairStyleIndex],
      playerHead.position,
      playerHead.rotation * playerGenerator.generator.hairStyles[hairStyleIndex].transform.rotation,
      playerHead
    );
    // A hair prefab holds either a skinned mesh on its first child or a plain mesh on its root,
    // and the color material goes to whichever one it has.
    if (spawned.transform.childCount > 0)
      spawned.transform.GetChild(0).GetComponent<SkinnedMeshRenderer>().material = playerGenerator.generator.hairColors[hairColorIndex];
    else
      spawned.GetComponent<MeshRenderer>().material = playerGenerator.generator.hairColors[hairColorIndex];
  }
}
