/*
 * Starts a match. The master client, or an offline game, scatters wand pickups across the map, and
 * the map opens so the player can place a drop pin. After ten seconds the local player spawns
 * above the pin, or at a random point if no pin was placed, and the map closes. Random points come
 * from a downward raycast at a spot in a 1000 by 1000 area, so they land on whatever ground the
 * ray hits.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class StartMatch : MonoBehaviour {
  public GameObject playerPrefab;

  public GameObject[] wandPrefabs;
  public int minWands = 300;
  public int maxWands = 450;

  private MapScript mapScript;

  void Start() {
    SpawnWandItemsInRandomPositions();

    // Needs an object tagged "Map Cam" with a MapScript on it.
    mapScript = GameObject.FindGameObjectWithTag("Map Cam").GetComponent<MapScript>();
    mapScript.OpenMapForPlayerToChooseLocationForDrop();

    StartCoroutine(SpawnPlayers());
  }


  private IEnumerator SpawnPlayers() {
    // This is the window for placing a pin, counted in real time.
    yield return new WaitForSecondsRealtime(10);

    //No one dropped a pin, give them a random spawn location.
    if (!mapScript.HasPinBeenPlaced()) SpawnLocalPlayerRandomly();

    //They dropped, the pin, go to the selected drop location.
    else SpawnLocalPlayer(mapScript.GetWorldPositionOfPin());

    mapScript.CloseMapForPlayerToChooseLocationForDrop();
  }

  private void SpawnLocalPlayer(Vector3 spawnPoint) {
    // The player appears 150 units above the chosen ground point and falls from there.
    spawnPoint.y = spawnPoint.y + 150;

    // A networked spawn loads the resource named "player"; an offline spawn uses the prefab field.
    if (PhotonNetwork.IsConnected) PhotonNetwork.Instantiate("player", spawnPoint, Quaternion.identity);
    else Instantiate(playerPrefab, spawnPoint, Quaternion.identity);
  }

  private void SpawnLocalPlayerRandomly() {
    SpawnLocalPlayer(GetRandomSpawnPoint());
  }

  private void SpawnLocalPlayerAtPosition(Vector2 mapPoint) {
    SpawnLocalPlayer(GetSpawnPointFromMapPoint(mapPoint));
  }

  private void SpawnWandItemsInRandomPositions() {
    // Online, only the master client spawns wands, so they are created once for the room.
    if (PhotonNetwork.IsConnected && !PhotonNetwork.IsMasterClient) return;
    // Integer Random.Range excludes the max, so the defaults give 300 to 449; the inclusive loop
    // then places wandCount + 1 wands.
    int wandCount = Random.Range(this.minWands, this.maxWands);
    for (int i = 0; i <= wandCount; i++) {
      int wandPrefabIndex = Random.Range(0, this.wandPrefabs.Length);
      GameObject wandPrefab = this.wandPrefabs[wandPrefabIndex];

      //get a scene randome scene position
      Vector3 spawnPoint = GetRandomSpawnPoint();
      spawnPoint.y = spawnPoint.y + 2.1f;


      // The networked path is "Wands/" plus the prefab's name, so a resource of that name must
      // exist.
      if (PhotonNetwork.IsConnected) PhotonNetwork.InstantiateSceneObject("Wands/" + wandPrefab.name, spawnPoint, Quaternion.identity);
      else Instantiate(wandPrefab, spawnPoint, Quaternion.identity);
    }

  }

  private Vector3 GetRandomSpawnPoint() {

    // The ray starts at height 300 and is cast straight down.
    Vector3 spawnPoint = new(Random.Range(-500, 500), 300, Random.Range(-500, 500));
    Ray ray = new(spawnPoint, Vector3.down);
    RaycastHit hitInfo = new();
    // Check for a hit using the raycast
    if (Physics.Raycast(ray, out hitInfo))
    {
      // If nothing is hit, the height stays at 300.
      spawnPoint.y = hitInfo.point.y;

    }
    return spawnPoint;
  }

  private Vector3 GetSpawnPointFromMapPoint(Vector2 mapPoint) {

    return mapPoint;
  }


}
