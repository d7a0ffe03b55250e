using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Photon.Pun;

/// <summary>
/// Class for the base player with all necessary player-based functions
/// including camera controls, player/wand controls, and inventory controls
/// </summary>
public class PlayerBase : MonoBehaviourPunCallbacks
{
    private CharacterController characterController;
    private BasicCameraBehaviour basicCameraBehaviour;

    private Wand activeWand;
    private Animator anim;
    private GameObject drainObj;

    private RoundOverDisplay roundOverDisplay;
    private DefeatedCounterDisplay defeatedCounterDisplay;
    private CanvasHandler canvasHandler;

    public RectTransform selectBorder;
    public RectTransform healthBar;
    public RectTransform manaBar;

    private float yRot;
    private float startSpeed;
    private Vector3 spellScale = Vector3.one;

    public float speed = 8f;
    public float sprintSpeed = 15f;
    public float jumpSpeed = 10f;
    public float camSpeed = 8f;
    public float gravity = 20f;
    private float heightOffset = 1f;

    public float playerHealth;
    public float wandMana;
    public float manaRegenVal;
    public float buildEnergy;
    public float refreshRate;
    public Color energyColor;

    public Transform camPivot;
    public GameObject neckPivot;

    [HideInInspector] public bool autoFire;//config if wand is set to automatic fire
    [HideInInspector] public bool charging;//configif wand is set to a build up then fire
    public bool inStorm;//verifies if the player is in the storm
    public bool sprint;//verifies if the player is currently sprinting
    public bool inAir;//verifies if the player is currently in the air
    public bool defeated;//verifies if the player is dead
    public bool jumped;
    public bool refreshed = true;
    public bool spawnDelay = true;
    private bool casting;//config if the player is currently casting a spell
    public List<GameObject> inventory;
    public GameObject activeItem;
    public int activeItemNum;
    public GameObject spellPrefab;//the currently set spell to the selected wand
    public GameObject orb;//reference for the orb spell prefab
    public GameObject beam;//reference for the beam spell prefab
    public GameObject scatter;//reference for the scatter shot spell prefab
    public GameObject burst;//reference for the burst shot spell prefab
    public GameObject activeWandObj;

    public Transform spawnPoint;
    public Transform magicSpawn;
    public Transform rightHand;
    public Transform leftHand;
    public LineRenderer energyBeam;

    public List<Material> drainMats;
    public List<Energy> buildEnergies;

    private Vector3 forwardVelocity = Vector3.zero;
    private Vector3 horizontalVelocity = Vector3.zero;
    private Vector3 upwardVelocity = Vector3.zero;
    private Vector3 moveDirection = Vector3.zero;
    private Vector3 playerRotation;
    private Vector3 pivotRotation;

    private Ray magicRay;
    private RaycastHit hit;
    private Vector3 magicDir;

    public float spellTravelSpeed = 20f;
    public float drainSpeed = 0.5f;
    private float gScale;

    private bool canDrain;
    private int jumpOffset;

    private PlayerBase lastPlayerToDamagePlayer;
    public float gainedEnergy = 0f;

    private bool spectating;

    private void Awake()
    {
        lastPlayerToDamagePlayer = null;
        spectating = false;

        //if this isnt our player just return
        if (photonView && !photonView.IsMine)
        {
            if (transform.childCount > 0)
                transform.GetChild(transform.childCount - 1).gameObject.SetActive(false);

            inventory.Clear();
            return;
        }

        //initialize values
        playerHealth = 100;
        wandMana = 0;
        buildEnergy = 0;
        startSpeed = speed;

        canDrain = false;

        energyBeam.SetPosition(0, leftHand.transform.position);
        energyBeam.SetPosition(1, leftHand.transform.position);

        anim = GetComponent<Animator>();
        characterController = GetComponent<CharacterController>();

        inventory.Clear();
        drainMats.Clear();
        buildEnergies.Clear();
        buildEnergies = new List<Energy>();

        if (!spellPrefab)
            spellPrefab = orb;

        while (inventory.Count < 5)
            inventory.Add(null);

        if (!camPivot)
        {
            camPivot = GameObject.FindGameObjectWithTag("Camera Pivot").transform;
            spawnPoint = camPivot;
            ItemDisplays.itemDisplay.playerBase = this;
        }

        if (!selectBorder)
            selectBorder = GameObject.FindGameObjectWithTag("Selection Border").GetComponent<RectTransform>();

        if (!healthBar)
            healthBar = GameObject.FindGameObjectWithTag("Health Bar").GetComponent<RectTransform>();

        if (!manaBar)
            manaBar = GameObject.FindGameObjectWithTag("Mana Bar").GetComponent<RectTransform>();

        if(!basicCameraBehaviour)
        {
            basicCameraBehaviour = camPivot.GetChild(0).GetComponent<BasicCameraBehaviour>();
        }

        if(!canvasHandler)
        {
            GameObject gameManagerObj = GameObject.FindGameObjectWithTag("Game Manager");
            if(gameManagerObj)
            {
                canvasHandler = gameManagerObj.GetComponent<CanvasHandler>();

                if(!roundOverDisplay)
                {
                    roundOverDisplay = gameManagerObj.GetComponent<RoundOverDisplay>();
                }
                if(!defeatedCounterDisplay)
                {
                    defeatedCounterDisplay = gameManagerObj.GetComponent<DefeatedCounterDisplay>();
                }
            }
        }

        if (PhotonNetwork.IsConnected)
        {
            ExitGames.Client.Photon.Hashtable playerCustomProperties = new ExitGames.Client.Photon.Hashtable() { { "remaining", true } };
            PhotonNetwork.LocalPlayer.SetCustomProperties(playerCustomProperties); // indicate we are still in the round
        }
    }

    private void Update()
    {
        //if this isnt our player just return or camera back if spectating
        if (photonView && !photonView.IsMine)
        {
            if (spectating)
            {
                HandleCamPivot();
            }

            return;
        }

        CheckHealth();

        CheckInput();

        HandleCamPivot();

        HandleMana();

        AdjustBars();

        if (activeItem != null)
            anim.SetLayerWeight(1, 1);
        else
            anim.SetLayerWeight(1, 0);
    }

    /// <summary>
    /// Function for checking current player health and killing the player when necessary
    /// </summary>
    private void CheckHealth()
    {
        if (playerHealth > 100)
            playerHealth = 100;

        if(playerHealth <= 0)
        {
            Defeated();
        }
    }

    /// <summary>
    /// Function for checking player input
    /// </summary>
    private void CheckInput()
    {
        if (Input.GetMouseButtonDown(0))
        {
            if (!roundOverDisplay || !roundOverDisplay.IsRoundOver())
            {
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape) || MapScript.toggleMap)
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        MovementInput();

        MagicInput();

        InventoryInput();

        playerRotation.y = camPivot.eulerAngles.y;

        transform.eulerAngles = Vector3.Lerp(transform.eulerAngles, playerRotation, 1f);
        neckPivot.transform.eulerAngles = transform.eulerAngles;

        energyBeam.SetPosition(0, leftHand.transform.position);
        if (!canDrain)
            energyBeam.SetPosition(1, leftHand.transform.position);
        
        magicRay = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
    }

    /// <summary>
    /// Function for handling the players move inputs
    /// </summary>
    private void MovementInput()
    {
        sprint = Input.GetKey(KeyCode.LeftShift);
        speed = sprint ? sprintSpeed : startSpeed;
        float magMovement = sprint ? 2f : 1f;

        anim.SetFloat("xDir", Input.GetAxis("Horizontal") * magMovement);
        anim.SetFloat("yDir", Input.GetAxis("Vertical") * magMovement);

        if (characterController.isGrounded)
        {
            if (inAir)
            {
                inAir = false;
                anim.SetTrigger("Land");
                moveDirection.y = 0;
                jumped = false;
                jumpOffset = 0;
            }

            if (Input.GetButton("Jump"))
            {
                inAir = true;
                anim.SetTrigger("Jump");
                jumped = true;
                moveDirection.y = jumpSpeed;
            }
        }
        else
        {
            if (!jumped && jumpOffset > 1)
            {
                anim.SetTrigger("Fall");
                inAir = true;
                jumped = true;
            }
            jumpOffset++;
            moveDirection.y -= gravity * Time.deltaTime;
        }

        forwardVelocity = Input.GetAxis("Vertical") * transform.forward * speed;
        horizontalVelocity = Input.GetAxis("Horizontal") * transform.right * speed;
        upwardVelocity = transform.up * moveDirection.y;
        moveDirection = new Vector3(Input.GetAxis("Horizontal") * speed, moveDirection.y, Input.GetAxis("Vertical") * speed);

        characterController.Move((forwardVelocity + horizontalVelocity + upwardVelocity) * Time.deltaTime);
    }

    /// <summary>
    /// Function for checking if player is casting, to determine which
    /// function is called depending on the spell type
    /// </summary>
    private void MagicInput()
    {
        EnergyDrain();

        if (activeWandObj)
        {
            activeWand = activeWandObj.GetComponent<WandScript>().wand;

            SetActiveWandSpell(activeWand.type);

            if (Input.GetButtonDown("Fire1") && wandMana > 0 && !canDrain)
            {
                if (activeWand.subType == WandSubType.Auto)
                {
                    if (!autoFire)
                        WandAnimsAndBools(true, false, true);
                }
                else if (activeWand.subType == WandSubType.Charged)
                {
                    if (!charging)
                        WandAnimsAndBools(false, true, true);
                }
                else
                {
                    WandAnimsAndBools(false, false, true);
                }
            }

            if (Input.GetButtonUp("Fire1"))
            {
                WandAnimsAndBools(false, false, false);
            }
        }
        else
        {
            activeWand = null;
        }
    }

    /// <summary>
    /// Function for Setting the spell prefab from the current equipped wand
    /// </summary>
    /// <param name="type"></param>
    private void SetActiveWandSpell(WandType type)
    {
        this.spellPrefab = GetSpellPrefab(type);
    }

    // Used to get spell prefab not only for this player, but also for the whole game
    private GameObject GetSpellPrefab(WandType type)
    {
        switch (type)
        {
            case WandType.Beam:
                return this.beam;
            case WandType.Scatter:
                return this.scatter;
            case WandType.Orb:
                return this.orb;
            case WandType.Burst:
                return this.burst;
            default:
                // Something went wrong if the code reaches this spot
                return null;
        }
    }

    private void WandAnimsAndBools(bool auto, bool charge, bool trigger)
    {
        autoFire = auto;
        charging = charge;

        anim.SetBool("Auto", auto);
        anim.SetBool("Charged", charge);

        if (trigger)
            anim.SetTrigger("LeftClick");
    }

    /// <summary>
    /// Function called at point in LeftClick animations to cast the spell or cancel it if drain cancelled first
    /// </summary>
    public void AnimCast()
    {
        if (photonView && !photonView.IsMine) { return; }

        if (!canDrain)
        {
            if (activeWand.subType == WandSubType.Manual)
            {
                StartCoroutine(CastSpell(activeWand)); //cast the spell
            }
            else if (activeWand.subType == WandSubType.Auto)
            {
                StartCoroutine(AutoCast(activeWand));
            }
            else
            {
                StartCoroutine(ChargeCast(activeWand));
            }
        }
        else
        {
            WandAnimsAndBools(false, false, false);
        }
    }

    /// <summary>
    /// Coroutine for casting the spell given specific wand properties
    /// </summary>
    /// <param name="wand">The specific wand that is casting</param>
    /// <returns></returns>
    private IEnumerator AutoCast(Wand wand)
    {
        while (autoFire && wandMana > 0)
        {
            StartCoroutine(CastSpell(wand));
            yield return new WaitForSeconds(0.25f);
        }
        yield return null;
    }

    private IEnumerator ChargeCast(Wand wand)
    {
        float chargeTime = 0;

        if(!charging)
        {
            StartCoroutine(CastSpell(wand));
        }
        
        while (charging)
        {
            yield return new WaitForSeconds(0.01f); //10 milisecond intervals for charging

            wandMana -= .1f; //takes .1 of mana per hundredth of a second

            chargeTime++;
            if (chargeTime == 10 && wand.damage < wand.maxDamage)
            {
                wand.damage += 1f; //will increase the damage/projectile scale of the spell by 1 every second up to a max of 10
                if (wand.type == WandType.Orb)
                    spellScale += new Vector3(0.1f, 0.1f, 0.1f);
                chargeTime = 0;
            }
        }
        yield return null;
    }

    /// <summary>
    /// Coroutine for casting the spell given specific wand properties
    /// </summary>
    /// <param name="wand">The specific wand that is casting</param>
    /// <returns></returns>
    private IEnumerator CastSpell(Wand wand)
    {
        magicDir = magicRay.direction;
        Quaternion rot = Quaternion.FromToRotation(spellPrefab.transform.forward, magicDir);
        Vector3 castPoint = spawnPoint.position;

        // Store the shared things about spell that is about to be cast
        float[] xRotations = new float[wand.spellNum];
        float[] yRotations = new float[wand.spellNum];
        int[] projectileIDs = new int[wand.spellNum];

        for (int x = 0; x < wand.spellNum; x++)
        {
            if (wand.type == WandType.Scatter)
            {
                xRotations[x] = Random.Range(-0.05f, 0.05f);
                yRotations[x] = Random.Range(-0.05f, 0.05f);
                rot.x += xRotations[x];
                rot.y += yRotations[x];
            }

            GameObject spell = Instantiate(spellPrefab, castPoint, rot);

            if (wand.type == WandType.Orb)
                spell.transform.localScale = spellScale;

            spell.GetComponent<Rigidbody>().velocity = spell.transform.forward * spellTravelSpeed;
            Projectile projectileScript = spell.GetComponent<Projectile>();
            projectileScript.SetDamage(wand.damage);

            int projectileID = Projectile.GetNextAvailableProjectileID();
            projectileScript.SetProjectileID(projectileID);

            if (photonView)
            {
                projectileScript.SetOwnerViewID(photonView.ViewID);
            }

            wandMana -= 1f; //takes 1 mana to cast a spell, affected by spell strength multipliers

            StartCoroutine(DestroyProjectile(spell));

            if (wand.type == WandType.Burst)
                yield return new WaitForSeconds(0.05f);

            // Networked players rely on these variables to determine how to create projectiles
            if (photonView && wand.type != WandType.Scatter)
            {
                photonView.RPC("FireProjectile", RpcTarget.Others, new object[]
                    {photonView.ViewID, wand.type, spellPrefab.transform.forward, castPoint, magicDir, 
                    spellScale, spell.transform.forward * spellTravelSpeed, wand.damage, projectileID});
            }
            projectileIDs[x] = projectileID;
        }

        if(photonView && wand.type == WandType.Scatter)
        {
            photonView.RPC("FireScatter", RpcTarget.Others, new object[]
                    {photonView.ViewID, wand.type, spellPrefab.transform.forward, castPoint, magicDir,
                    spellScale, spellTravelSpeed, wand.damage, wand.spellNum, xRotations, yRotations, projectileIDs});
        }
        
        wand.damage = wand.baseDamage; /*setting back to base damage after charge cast and damaging scaling*/ spellScale = Vector3.one;
    }

    [PunRPC]
    public void FireProjectile(int ownerViewID, int spellType, Vector3 fwd, Vector3 pos, Vector3 dir, Vector3 scl, Vector3 vel, float dmg, int projectileID)
    {
        //For syncing in other players' clients
        WandType wandType = (WandType)spellType;
        GameObject spellPrefab = GetSpellPrefab(wandType);
        GameObject spell = Instantiate(spellPrefab, pos, Quaternion.FromToRotation(fwd, dir));
        if (wandType == WandType.Orb)
            spell.transform.localScale = scl;

        spell.GetComponent<Rigidbody>().velocity = vel;
        Projectile projectileScript = spell.GetComponent<Projectile>();
        projectileScript.SetDamage(dmg);
        projectileScript.SetProjectileID(projectileID);
        projectileScript.SetOwnerViewID(ownerViewID);

        StartCoroutine(DestroyProjectile(spell));
    }

    [PunRPC]
    public void FireScatter(int ownerViewID, int spellType, Vector3 fwd, Vector3 pos, Vector3 dir, Vector3 scl, float speed, 
                                                        float dmg, int projectileCount, float[] xRotations, float[] yRotations, int[] projectileIDs)
    {
        //For syncing in other players' clients
        WandType wandType = (WandType)spellType;
        GameObject spellPrefab = GetSpellPrefab(wandType);
        if (!spellPrefab || projectileIDs == null)
            return;

        int count = Mathf.Min(projectileCount, projectileIDs.Length);
        if (wandType == WandType.Scatter)
        {
            if (xRotations == null || yRotations == null)
                return;
            count = Mathf.Min(count, Mathf.Min(xRotations.Length, yRotations.Length));
        }

        Quaternion gRot = Quaternion.FromToRotation(fwd, dir);
        for (int x = 0; x < count; x++)
        {
            if (wandType == WandType.Scatter)
            {
                gRot.x += xRotations[x];
                gRot.y += yRotations[x];
            }
            GameObject spell = Instantiate(spellPrefab, pos, gRot);

            spell.GetComponent<Rigidbody>().velocity = spell.transform.forward * speed;
            Projectile projectileScript = spell.GetComponent<Projectile>();
            projectileScript.SetDamage(dmg);
            projectileScript.SetProjectileID(projectileIDs[x]);
            projectileScript.SetOwnerViewID(ownerViewID);

            StartCoroutine(DestroyProjectile(spell));
        }
    }

    private void EnergyDrain()
    {
        if (Input.GetButtonDown("Fire2") && Physics.Raycast(magicRay, out hit))
        {
            magicDir = (hit.point - spawnPoint.position).normalized;
            if (hit.collider != null && hit.collider.gameObject.GetComponent<MaterialDrainValue>() && hit.distance <= 40 && hit.collider.gameObject.GetComponent<MaterialDrainValue>().gScale < 1)
            {
                drainObj = hit.collider.gameObject;
                canDrain = true;
                anim.SetLayerWeight(2, 1);
                anim.SetTrigger("RightClick"); //start energy drain cast animation
                anim.SetBool("Drain", true);
            }
        }

        if (Input.GetButton("Fire2") && canDrain)
        {
            if (Physics.Raycast(magicRay, out hit))
            {
                magicDir = (hit.point - spawnPoint.position).normalized;
                if (hit.collider.gameObject == drainObj && hit.distance <= 40)
                {
                    energyBeam.SetPosition(1, hit.point);
                }
                else
                {
                    StopDrain();
                    return;
                }
                MaterialDrainValue drainObjMatDrainVal = drainObj.GetComponent<MaterialDrainValue>();
                if (!drainObjMatDrainVal.DrainColor(this))
                {
                    StopDrain();
                }
            }
            else
            {
                StopDrain();
            }
        }

        if (Input.GetButtonUp("Fire2") && canDrain)
        {
            anim.SetBool("Drain", false);
        }
    }

    /// <summary>
    /// Function to stop energy drain if not released on a drainable object
    /// </summary>
    public void StopDrain()
    {
        if (drainObj)
        {
            drainObj.GetComponent<MaterialDrainValue>().GetEnergy(this); //get energy from object when drain is completed
        }
        canDrain = false;
        drainMats.Clear();
        drainSpeed = 0;
        drainObj = null;
        StartCoroutine(DrainBeGone());
    }

    /// <summary>
    /// Coroutine for animation weight transition from draining to full
    /// </summary>
    /// <returns></returns>
    private IEnumerator DrainBeGone()
    {
        float t = 0;
        float layerWeight = 1;

        while (t < 1)
        {
            t += Time.deltaTime * 3;
            layerWeight = Mathf.Lerp(1, 0, t);

            anim.SetLayerWeight(2, layerWeight);
            yield return null;
        }

        yield return null;
    }

    /// <summary>
    /// Function for checking player input for inventory actions
    /// </summary>
    private void InventoryInput()
    {
        //check for shifting active spell
        if (Input.GetKeyDown(KeyCode.Q) || Input.GetKeyDown(KeyCode.E))
        {
            if (Input.GetKeyDown(KeyCode.Q))
            {
                selectBorder.anchoredPosition = activeItemNum == 0 ? new Vector2(-40, 40) : new Vector2(selectBorder.anchoredPosition.x - 50, 40);
                activeItemNum = activeItemNum == 0 ? 4 : activeItemNum - 1;

            }
            else if (Input.GetKeyDown(KeyCode.E))
            {
                selectBorder.anchoredPosition = activeItemNum == 4 ? new Vector2(-240, 40) : new Vector2(selectBorder.anchoredPosition.x + 50, 40);
                activeItemNum = activeItemNum == 4 ? 0 : activeItemNum + 1;
            }

            NewActiveItem(inventory[activeItemNum]);

            if (photonView && inventory[activeItemNum] && inventory[activeItemNum].GetPhotonView())
            {
                photonView.RPC("SwitchItem", RpcTarget.OthersBuffered, new object[] { photonView.ViewID, inventory[activeItemNum].GetPhotonView().ViewID});
            }
            else if(photonView && inventory[activeItemNum] == null)
            {
                photonView.RPC("SwitchItem", RpcTarget.OthersBuffered, new object[] { photonView.ViewID, -1 });
            }
        }

        //check to drop current spell
        if (Input.GetKeyDown(KeyCode.F) && activeItem != null)
        {
            DropItem(activeItem);
        }
    }

    /// <summary>
    /// Function for updating the current active item in inventory
    /// </summary>
    /// <param name="item"></param>
    private void NewActiveItem(GameObject item)
    {
        if(activeItem != null)
        {
            activeItem.GetComponent<ItemScript>().isActive = false;

            activeItem.SetActive(false);
        }
        activeItem = item;
        if (activeItem != null)
        {
            activeItem.SetActive(true);
            activeItem.GetComponent<ItemScript>().isActive = true;
        }
        else
        {
            activeWandObj = null;
        }
    }

    /// <summary>
    /// Function for handling the currently equipped wands mana
    /// sets to 0 when currently out of mana, and starts the refresh mana coroutine
    /// if not refreshed, and dropping the wand
    /// </summary>
    private void HandleMana()
    {
        if (refreshed)
        {
            if (wandMana >= 100)
            {
                wandMana = 100;
            }
            else if (wandMana < 0)
            {
                StartCoroutine(RefreshMana());
            }
            else if (!charging && !autoFire)
            { //mana only regens when not currently autofiring or charging
                wandMana += manaRegenVal * Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// Function for handling the camera position and rotation based on mouse movement
    /// </summary>
    private void HandleCamPivot()
    {
        if (!camPivot)
        {
            camPivot = GameObject.FindGameObjectWithTag("Camera Pivot").transform;
            return;
        }

        camPivot.position = new Vector3(transform.position.x, transform.position.y + heightOffset, transform.position.z);

        pivotRotation += new Vector3(-Input.GetAxis("Mouse Y") * camSpeed, Input.GetAxis("Mouse X") * camSpeed, 0f);

        if (pivotRotation.x > 45f)
        {
            pivotRotation.x = 45f;
        }
        else if (pivotRotation.x < -45f)
        {
            pivotRotation.x = -45f;
        }

        camPivot.eulerAngles = pivotRotation;
    }


    /// <summary>
    /// Function for adjusting the player health and mana bars regularly
    /// </summary>
    private void AdjustBars()
    {
        if (healthBar)
        {
            healthBar.sizeDelta = new Vector2(2.5f * playerHealth, healthBar.sizeDelta.y);
        }
        if (manaBar)
        {
            manaBar.sizeDelta = new Vector2(2.5f * wandMana, manaBar.sizeDelta.y);
        }
    }

    /// <summary>
    /// Coroutine for refreshing the player's mana
    /// </summary>
    /// <returns></returns>
    private IEnumerator RefreshMana()
    {
        wandMana = 0;
        refreshed = false;
        yield return new WaitForSecondsRealtime(refreshRate);
        refreshed = true;
        yield return null;
    }

    /// <summary>
    /// Function for dropping all currently held items
    /// </summary>
    private void DropAllItems()
    {
        for (int i = 0; i < inventory.Count; i++)
        {
            if (inventory[i])
            {
                DropItem(inventory[i], 500);
            }
        }
    }

    /// <summary>
    /// Function for handling the item being dropped from inventory
    /// will activate if player right clicks an item in their inventory display
    /// </summary>
    /// <param name="item"></param>
    public void DropItem(GameObject item, float forceMagnitude = 0, Vector3 direction = new Vector3())
    {
        if (activeWandObj == item)
        {
            activeWandObj = null;
        }

        item.GetComponent<ItemScript>().pickedUp = false;
        item.GetComponent<ItemScript>().isActive = false;
        item.GetComponent<SphereCollider>().enabled = true;
        item.transform.parent = null;
        item.transform.localScale = new Vector3(2.25f, 2.25f, 2.25f);
        item.transform.localEulerAngles = new Vector3(-130, 0, 0);
        item.GetComponent<ItemScript>().myOwner = null;
        item.SetActive(true);

        int slotIndex = inventory.IndexOf(item);

        if (slotIndex >= 0)
            inventory[slotIndex] = null;

        if (activeItem == item)
            activeItem = null;

        WandScript wand = item.GetComponent<WandScript>();
        if(wand)
            wand.HideParticleEffects(); // Hide particle effects immediately rather than waiting for OnBecameInvisible()
        
        if(photonView && ! photonView.IsMine)
        {
            if(forceMagnitude > 0)
            {
                item.GetComponent<Rigidbody>().AddForce(direction * forceMagnitude, ForceMode.Impulse);
            }


            inventory.RemoveAll(slot => slot == null);
            return;
        }

        
        PhotonView itemPhotonView;
        if (itemPhotonView = item.GetComponent<PhotonView>())
        {
            // Apply for force if desired; random direction is forward rotated by a random amount to the right or left
            // about the y-Axis
            if (forceMagnitude > 0)
            {
                if (direction == Vector3.zero)
                {
                    direction = Quaternion.Euler(0, Random.Range(0, 360), 0) * Vector3.forward;
                    direction.y = 1;
                }

                item.GetComponent<Rigidbody>().AddForce(direction * forceMagnitude, ForceMode.Impulse);
            }

            if (photonView.Owner != null)
            {
                itemPhotonView.RPC("DropItem", RpcTarget.OthersBuffered,
                    new object[]{ photonView.Owner.ActorNumber, itemPhotonView.ViewID, forceMagnitude, direction});
            }
           
        }

        ItemDisplays.itemDisplay.RemoveItem(slotIndex);
    }

    /// <summary>
    /// Sets the wand from the inventory to be the currently held wand. Calls 
    /// equivalent function in other players' games so they see correct wands.
    /// </summary>
    /// <param name="playerID"></param>
    /// <param name="itemID"></param>
    [PunRPC]
    public void SwitchItem(int playerID, int itemID)
    {
        if (photonView.ViewID != playerID)
            return;
        
        if(itemID == -1)
        {
            NewActiveItem(null);
            return;
        }
        
        foreach(GameObject item in inventory)
        {
            if (!item)
                continue;
            
            if (item.GetPhotonView() && item.GetPhotonView().ViewID == itemID)
            {
                NewActiveItem(item);
                break;
            }
        }
    }

    /// <summary>
    /// Function for doing damage to the player when hit by damaging object
    /// </summary>
    /// <param name="damage"></param>
    /// <param name="damagingPlayer"></param>
    /// <returns></returns>
    public bool DoDamage(float damage, PlayerBase damagingPlayer = null)
    {
        if (SceneManager.GetActiveScene().name == "Launcher")
            return false;
            
        // No damage if round has ended
        if (roundOverDisplay && roundOverDisplay.IsRoundOver())
            return false;

        if (damagingPlayer)
        {
            lastPlayerToDamagePlayer = damagingPlayer;
        }

        if (playerHealth - damage > 0)
        {
            playerHealth -= damage;
            return false;
        }
        else if(playerHealth > 0)
        {
            playerHealth = 0;
            return true;
        }
        else
        {
            playerHealth = 0;
            return false;
        }
    }

    #region Death/Removal

    /// <summary>
    /// Function for setting the player de-activated when defeated
    /// </summary>
    private void Defeated()
    {
        if(! defeated)
        {
            if (PhotonNetwork.IsConnected)
            {
                ExitGames.Client.Photon.Hashtable playerCustomProperties = new ExitGames.Client.Photon.Hashtable() { { "remaining", false } };
                PhotonNetwork.LocalPlayer.SetCustomProperties(playerCustomProperties); // indicate we are no longer in the round
            }


            DropAllItems();
            anim.SetLayerWeight(1, 0);
            anim.SetLayerWeight(2, 0);
            anim.SetTrigger("Defeat");

            defeated = true;

            // Destroy player sometime after defeat animation running
            StartCoroutine(SwitchToSpectatorMode());
        }
    }

    private IEnumerator SwitchToSpectatorMode()
    {
        yield return new WaitForSeconds(3.0f);

        if (roundOverDisplay && !roundOverDisplay.IsRoundOver())
        {
            Transform personToSpectate;
            if (lastPlayerToDamagePlayer)
            {
                personToSpectate = lastPlayerToDamagePlayer.transform;
            }
            else // This should never happen, but as a backup get a random transform
            {
                personToSpectate = GetNewCameraTargetTransform();
            }
            

            if (!personToSpectate) // If still null then game is close to ending, just destroy and leave
            {
                if (PhotonNetwork.IsConnected)
                {
                    PhotonNetwork.Destroy(photonView);
                }
                else
                {
                    Destroy(gameObject);
                }

                yield break; // This has to stop right here
            }
            
            
            personToSpectate.GetComponent<PlayerBase>().spectating = true;
            basicCameraBehaviour.ChangeCameraTarget(personToSpectate);
            if(canvasHandler)
            {
                canvasHandler.SetCanvasAsActive(CanvasHandler.CanvasType.Spectator);
            }
            else
            {
                Debug.LogError("No Canvas Handler Set");
            }
            
        }

        if (PhotonNetwork.IsConnected)
        {
            PhotonNetwork.Destroy(photonView);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Function to get a new transform for the camera to track
    /// For online, gets a transform of another player who's not this player
    /// Not implemented for offline
    /// </summary>
    /// <returns></returns>
    public static Transform GetNewCameraTargetTransform()
    {
        if (!PhotonNetwork.IsConnected)
            return null;

        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        for(int i = 0; i < players.Length; ++i)
        {
            PhotonView playerPhotonView = players[i].GetPhotonView(); // Use PunExtensions for inactive objects

            if(playerPhotonView && ! playerPhotonView.IsMine)
            {
                return players[i].transform;
            }
        }

        return null;
    }

    /// <summary>
    /// Coroutine to destroy projectiles after the point where they should no longer exist
    /// </summary>
    /// <param name="magic"></param>
    /// <returns></returns>
    private IEnumerator DestroyProjectile(GameObject magic)
    {
        yield return new WaitForSeconds(2.0f);

        Destroy(magic);
    }

    #endregion

    // Allow for things to signal that this player has taken damage
    [PunRPC]
    public void ProjectileHit(int projectileID, int VictimID, int OwnerViewID, bool defeated)
    {
        if(! photonView.IsMine)
        {
            GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
            for(int i = 0; i < players.Length; ++i)
            {
                if(players[i].GetPhotonView().IsMine)
                {
                    players[i].GetComponent<PlayerBase>().ProjectileHit(projectileID, VictimID, OwnerViewID, defeated);
                    return;
                }
            }

        }

        if (OwnerViewID == photonView.ViewID && defeated)
        {
            defeatedCounterDisplay.SetDefeatedPlayersCount(defeatedCounterDisplay.GetDefeatedPlayersCount() + 1);
        }

        Projectile projectile = Projectile.GetProjectile(projectileID);
        if(projectile && projectile.gameObject)
        {
            Destroy(projectile.gameObject);
        }
    }

    public void SetSpectating(bool set)
    {
        spectating = set;
    }

    public bool IsSpectating()
    {
        return spectating;
    }
}
