/*
 * Turns mouse input into wand casts and a drain beam each frame. Update aims a ray through the
 * screen centre and passes Fire1 to CheckCastInput with the wand on activeWand. It handles Fire2
 * itself: pressing collects the hit mesh's _Grayscale materials, holding raises that value toward
 * 1, and releasing resets everything. CastSpell picks a prefab from the wand type and fires it at
 * once, fires it through BurstCast, or triggers the LeftClick animation. The ray, dir, spellPrefab
 * and playerBase.wandMana are shared across these steps, and every spawned projectile is destroyed
 * after two seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MagicPowers : MonoBehaviour {

	PlayerBase playerBase;
	GameObject spellPrefab;

	public GameObject orb;
	public GameObject beam;
	public GameObject scatter;
	public GameObject burst;

	public float spellTravelSpeed = 20;
	public float drainSpeed = .5f;
	public LineRenderer drainer;
	/// <summary>
	/// True from a Fire2 press that hits a collider until Fire2 is released; while it is false,
	/// Update collapses the drainer line onto the left hand.
	/// </summary>
	bool draining;

	public Transform spawnPoint;
	public GameObject wall;

	public GameObject activeWand;
	public Transform magicSpawn;
	public Transform rightHand;
	public Transform leftHand;

	/// <summary>
	/// Set while Fire1 is held with an Auto or Charged wand so a repeated press does not retrigger
	/// the animation; cleared on release.
	/// </summary>
	[HideInInspector]
	public bool autoFire, charging;

	Ray ray;
	RaycastHit hit;
	Vector3 dir;
	Animator pAnim;

	/// <summary>
	/// Filled only if every material on the hit mesh has _Grayscale, otherwise emptied, so a mesh
	/// is drained whole or not at all.
	/// </summary>
	public List<Material> drainMats;
	/// <summary>
	/// _Grayscale of the first drain material at press time; the lerp starts from this value.
	/// </summary>
	float gScale;
	bool canDrain;

	void Awake ()
	{
		drainMats.Clear ();
		canDrain = false;
		pAnim = GetComponent<Animator> ();

		if (!playerBase) {
			playerBase = GetComponent<PlayerBase> ();
		}

		if (!spellPrefab) {
			// Defaults to the orb so AnimCast has a prefab before CastSpell has chosen one.
			spellPrefab = orb;
		}

		drainer.SetPosition (0, leftHand.transform.position);
	}
	
	
	void Update ()
	{

		drainer.SetPosition (0, leftHand.transform.position);
		if (!draining) {
			drainer.SetPosition (1, leftHand.transform.position);
		}

		// Viewport point (0.5, 0.5) is the screen middle; casting and draining both reuse this
		// ray.
		ray = Camera.main.ViewportPointToRay (new Vector3 (0.5f, 0.5f, 0));

		if (activeWand) {
			CheckCastInput (activeWand.GetComponent<WandScript> ().wand);
		}

		if (Input.GetButtonDown ("Fire2")) {
			pAnim.SetLayerWeight (2, 1);
			pAnim.SetTrigger ("RightClick");
			pAnim.SetBool ("Drain", true);
			if (Physics.Raycast (ray, out hit)) {
				dir = (hit.point - spawnPoint.position).normalized;
				if (hit.collider != null) {
					draining = true;
					if (hit.collider.gameObject.GetComponent<MeshRenderer> ()) {
						foreach (Material tmat in hit.collider.gameObject.GetComponent<MeshRenderer> ().materials) {
							if (tmat.HasProperty ("_Grayscale")) {
								drainMats.Add (tmat);
							} else {
								drainMats.Clear ();
								break;
							}
						}
					}
					if (drainMats.Count != 0) {
						gScale = drainMats [0].GetFloat ("_Grayscale");
						canDrain = true;
					}
				}
			}
		}
		if (Input.GetButton ("Fire2")) {
			if (Physics.Raycast (ray, out hit)) {
				dir = (hit.point - spawnPoint.position).normalized;
				if (hit.collider != null) {
					drainer.SetPosition (1, hit.point);
				}
			}

			if (canDrain) {
				// drainSpeed is the lerp t and grows by 0.5 per second; after a release resets it
				// to 0, _Grayscale reaches 1 after about 2 s of holding, and Mathf.Lerp clamps
				// larger t.
				drainSpeed += 0.5f * Time.deltaTime;
				for (int i = 0; i < drainMats.Count; i++) {
					drainMats [i].SetFloat ("_Grayscale", Mathf.Lerp (gScale, 1, drainSpeed));
				}
			}
		}
		if (Input.GetButtonUp ("Fire2")) {
			canDrain = false;
			draining = false;
			pAnim.SetBool ("Drain", false);
			drainMats.Clear ();
			drainSpeed = 0;
		}
	}

	void CheckCastInput (Wand wand)
	{
		if (Input.GetButtonDown ("Fire1")) {

			// Starting any cast needs positive mana; the release handling below runs regardless.
			if (playerBase.wandMana > 0) {
				if (wand.subType == WandSubType.Auto) {
					if (!autoFire) {
						autoFire = true;
						pAnim.SetTrigger ("LeftClick");
						pAnim.SetBool ("Auto", true);
					}
				} else if (wand.subType == WandSubType.Charged) {
					if (!charging) {
						charging = true;
						pAnim.SetTrigger ("LeftClick");
						pAnim.SetBool ("Charged", true);
					}
				} else {
					CastSpell (wand);
				}
			}
		}
		if (Input.GetButtonUp ("Fire1")) {
			if (wand.subType == WandSubType.Auto) {
				pAnim.SetBool ("Auto", false);
				autoFire = false;
			} else if (wand.subType == WandSubType.Charged) {
				pAnim.SetBool ("Charged", false);
				charging = false;
			}
		}
	}

	public void AnimCast(){
		dir = ray.direction;
		// Turns the prefab's forward onto the aim direction and moves the spell along it; each
		// shot costs 2 mana.
		Quaternion rot = Quaternion.FromToRotation (spellPrefab.transform.forward, dir);
		GameObject spell = Instantiate (spellPrefab, spawnPoint.position, rot);
		spell.GetComponent<Rigidbody> ().velocity = dir * spellTravelSpeed;
		playerBase.wandMana = playerBase.wandMana - 2;
		StartCoroutine (DestroyProjectile (spell));
	}

	public void StopDrain(){
		StartCoroutine (DrainBeGone());
	}

	/// <summary>
	/// Fades animator layer 2 from 1 to 0 over about a third of a second, because t grows by 3 per
	/// second.
	/// </summary>
	IEnumerator DrainBeGone(){
		float t = 0;
		float layerWeight = 1;
		while (t < 1) {
			t += Time.deltaTime * 3;
			layerWeight = Mathf.Lerp (1, 0, t);
			pAnim.SetLayerWeight (2, layerWeight);
			yield return null;
		}
		yield return null;
	}

	/// <summary>
	/// A wand type not listed here keeps the previous prefab.
	/// </summary>
	void CastSpell (Wand wand) {
		if (wand.type == WandType.Beam) {
			spellPrefab = beam;
		} else if (wand.type == WandType.Scatter) {
			spellPrefab = scatter;
		} else if (wand.type == WandType.Orb) {
			spellPrefab = orb;
		} else if (wand.type == WandType.Burst) {
			spellPrefab = burst;
		}

		if (wand.type == WandType.Scatter) {
			// Fires 15 pellets with the rotation's x and y jittered by up to ±0.05; each pellet
			// flies along its own forward, and the volley costs 2 mana in total.
			for (int i = 0; i < 15; i++) {
				dir = ray.direction;
				Quaternion rot = Quaternion.FromToRotation (spellPrefab.transform.forward, dir);
				rot.x += Random.Range (-0.05f, 0.05f);
				rot.y += Random.Range (-0.05f, 0.05f);
				GameObject spell = Instantiate (spellPrefab, spawnPoint.position, rot);
				spell.GetComponent<Rigidbody> ().velocity = spell.transform.forward * spellTravelSpeed;
				StartCoroutine (DestroyProjectile (spell));
			}
			playerBase.wandMana = playerBase.wandMana - 2;
		} else if (wand.type == WandType.Burst) {
			// Burst spends its mana per shot inside BurstCast, while other types only trigger the
			// LeftClick animation.
			StartCoroutine (BurstCast ());
			return;
		} else {
			StartCoroutine (NormalCast ());
			return;
		}
	}

	IEnumerator BurstCast () {
		// Fires three shots 0.025 s apart at 1 mana each; dir is reread from the ray for each
		// shot.
		for (int i = 0; i < 3; i++) {
			dir = ray.direction;
			Quaternion rot = Quaternion.FromToRotation (spellPrefab.transform.forward, dir);
			GameObject spell = Instantiate (spellPrefab, spawnPoint.position, rot);
			spell.GetComponent<Rigidbody> ().velocity = dir * spellTravelSpeed;
			playerBase.wandMana = playerBase.wandMana - 1;
			StartCoroutine (DestroyProjectile (spell));
			yield return new WaitForSeconds (0.025f);
		}
	}

	IEnumerator NormalCast () {
		pAnim.SetTrigger ("LeftClick");
		yield return null;
	}


	IEnumerator AutoCast (Wand wand) {
		// Calls CastSpell every 0.25 s while autoFire holds and mana remains.
		while (autoFire && playerBase.wandMana > 0) {
			CastSpell (wand);
			yield return new WaitForSeconds (.25f);
		}
		yield return null;
	}

	IEnumerator ChargeCast (Wand wand) {
		float chargeTime = 0;
		// Each 0.01 s tick costs 0.1 mana; every 10th tick, about every 0.1 s, adds 1 to
		// wand.damage until it reaches maxDamage.
		while (charging) {
			yield return new WaitForSeconds (.01f);
			playerBase.wandMana = playerBase.wandMana - .1f;
			chargeTime++;
			if (chargeTime == 10 && wand.damage < wand.maxDamage) {
				wand.damage = wand.damage + 1;
				chargeTime = 0;
			} 
		}

		yield return null;

	}

	void CreateBlock () {

		dir = ray.direction;



	}

	IEnumerator DestroyProjectile (GameObject magic) {
		yield return new WaitForSeconds (2);
		Destroy (magic);
	}
}
