/*
 * On the owning client, this picks a random build-wand texture from the scene's GameGenerator list
 * and applies it through a new Standard-shader material. It then sends the chosen index to the
 * other clients as a buffered RPC, so players who join later get the same texture. Receiving
 * copies apply it in SetBuildWandTexture.
 */
using Photon.Pun;
using UnityEngine;

public class BuildWandRandomizer : MonoBehaviour
{
    GameGenerator gameGenerator;
    PhotonView view;

    private void Awake()
    {
        gameGenerator = FindObjectOfType<GameGenerator>();
        if (!gameGenerator)
        {
            return;
        }
        view = GetComponent<PhotonView>();
        // Objects without a PhotonView still randomize; only copies owned by another client skip
        // this.
        if (view && !view.IsMine)
        {
            return;
        }
        
        RandomizeBuilder();
    }

    void RandomizeBuilder()
    {
        int index = Random.Range(0, gameGenerator.generator.builderWandTextures.Count);

        UpdateMaterial(index);
        
        if (view)
        {
            view.RPC("SetBuildWandTexture", RpcTarget.OthersBuffered, view.ViewID, index);
        }
    }

    void UpdateMaterial(int texIndex)
    {
        Material mat = new Material(Shader.Find("Standard"));
        mat.mainTexture = gameGenerator.generator.builderWandTextures[texIndex];
        GetComponent<MeshRenderer>().material = mat;
    }

    [PunRPC]
    void SetBuildWandTexture(int viewID, int texIndex)
    {
        if (!view)
        {
            view = GetComponent<PhotonView>();
        }

        if (view.ViewID != viewID)
        {
            return;
        }

        UpdateMaterial(texIndex);
    }
}
