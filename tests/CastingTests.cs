/*
 * Tests of wand casting that run an offline or two-client world frame by frame and read the
 * results back through w.In. They check which projectile each wand makes, where and how fast it
 * flies, and how long it lives. They also cover mana cost, pauses and regeneration, auto and
 * charged fire, the Fire2 drain of rocks into build energy, and that a second client sees the same
 * shots. The three helpers count objects, list projectiles, and find the rock these tests aim at.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

public class CastingTests {
  static int Count<T>(World w) where T : Object => w.In(Object.FindObjectsOfType<T>).Length;

  /// <summary>
  /// Each projectile becomes "name:velocity", sorted, so two clients' lists compare equal only when
  /// every shot matches in both name and velocity, whatever order they were found in.
  /// </summary>
  static string[] Shots(World w) => w.In(() => GameObject.FindGameObjectsWithTag("Projectile").Select(p => p.name + ":" + p.GetComponent<Rigidbody>().velocity).OrderBy(s => s).ToArray());

  /// <summary>
  /// The rock placed at (0, 3, 150); the drain tests rely on this position, and the beam's end
  /// point is checked against it.
  /// </summary>
  static MaterialDrainValue Rock(World w) => w.In(Object.FindObjectsOfType<MaterialDrainValue>).First(r => r.transform.position == new Vector3(0, 3, 150));

  [Fact]
  public void ManualOrbAndBeamCastOneShotFromTheWandTipAlongTheCameraRay() {
    var w = World.Offline();
    w.scene.input.axes["Mouse Y"] = -0.25f;
    // Wand 0 is expected to cast an orb and wand 1 a beam. The mouse tilt is applied only while
    // the first wand is picked up, then cleared.
    foreach (int i in new[] { 0, 1 }) {
      var wand = w.PickUp(i);
      w.scene.input.axes.Clear();
      float mana = w.player.wandMana;
      w.Tap("Fire1");
      w.Frames(1);
      var shot = w.In(() => Projectile.GetProjectile(1));
      Assert.IsType(i == 0 ? typeof(OrbProjectile) : typeof(BeamProjectile), shot);
      Assert.Equal(1, Count<Projectile>(w));
      Assert.Equal(wand.transform.GetChild(0).position, shot.transform.position);
      // At the viewport centre the ray points along the camera's forward, so the shot should fly
      // at speed 20 along the view direction.
      Assert.Equal(w.In(() => Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f))).direction * 20, shot.GetComponent<Rigidbody>().velocity);
      // Two frames of regeneration, one cast.
      Assert.Equal(mana + 2 * w.player.manaRegenVal * Play.Dt - 1, w.player.wandMana);
      var (rot, fwd, z) = (shot.transform.rotation, shot.transform.forward, shot.transform.eulerAngles.z);
      w.Frames(1);
      Assert.NotEqual(rot, shot.transform.rotation);
      // Both shots turn, but only the beam keeps its forward. It rolls about 9 degrees per frame
      // around its own z axis (checked to 2 decimals).
      Assert.Equal(i == 1, fwd == shot.transform.forward);
      if (i == 1) Assert.Equal(9, shot.transform.eulerAngles.z - z, 2);
      // The shot must still exist after 1.9 s and be gone by 2.1 s, so its lifetime is about two
      // seconds. Assert.True/False rely on a destroyed object converting to false.
      w.Seconds(1.9f);
      Assert.True(shot);
      w.Seconds(0.2f);
      Assert.False(shot);
    }
  }

  [Fact]
  public void BurstCastsThreeShotsAFrameApartAndScatterFifteenAtOnce() {
    var w = World.Offline();
    w.PickUp(3);
    w.Tap("Fire1");
    // A burst adds one shot per frame up to three, then stops; the fourth frame still counts 3.
    foreach (int n in new[] { 1, 2, 3, 3 }) {
      w.Frames(1);
      Assert.Equal(n, Count<BurstProjectile>(w));
    }
    w.PickUp(2);
    w.Tap("Fire1");
    w.Frames(1);
    Assert.Equal(15, Count<ScatterProjectile>(w));
  }

  [Fact]
  public void AutoCastsWhileHeldAndManaLastsAndChargedReleasesWithItsDamage() {
    var w = World.Offline();
    // The copied player stands 10 units ahead as a passive target with its script disabled.
    var dummy = w.In(() => Object.Instantiate(World.P.player, new Vector3(0, 1, 10), Quaternion.identity)).GetComponent<PlayerBase>();
    (dummy.enabled, w.player.photonView.ViewID) = (false, 2);
    var wand = w.PickUp(0);
    wand.wand.subType = WandSubType.Auto;
    var held = w.scene.input.held;
    w.Frames(1);
    held.Add("Fire1");
    w.Seconds(1.5f);
    // Each orb of the wand (damage 4) hits the player standing 10 ahead.
    Assert.Equal(100 - 3 * 4, dummy.playerHealth);
    Assert.Equal(0, w.player.wandMana);
    held.Clear();
    w.Seconds(4);
    // After releasing Fire1 and waiting 4 s, no further hits land, since mana ran dry.
    Assert.Equal(88, dummy.playerHealth);
    held.Add("Fire1");
    w.Frames(8);
    held.Clear();
    w.Seconds(1);
    // Eight held frames land two more orbs: 88 − 2 × 4 = 80.
    Assert.Equal(80, dummy.playerHealth);
    (wand.wand.subType, wand.wand.maxDamage) = (WandSubType.Charged, 6);
    held.Add("Fire1");
    w.Frames(17);
    float mana = w.player.wandMana;
    // The charged wand gains damage while held: 5 after 17 frames and 6 after 47. It stops at
    // maxDamage 6 and drops back to 4 once released.
    Assert.Equal(5, wand.wand.damage);
    w.Frames(10);
    // Ten frames of charging cost one mana net (to 3 decimals).
    Assert.Equal(mana - 1, w.player.wandMana, 3);
    w.Frames(20);
    Assert.Equal(6, wand.wand.damage);
    held.Clear();
    w.Seconds(1);
    // The release hits the target for the charged 6 (80 − 6 = 74), while the caster's own health
    // stays at 100.
    Assert.Equal(74, dummy.playerHealth);
    Assert.Equal(4, wand.wand.damage);
    Assert.Equal(100, w.player.playerHealth);
  }

  [Fact]
  public void ManaRegeneratesToAHundredPausesAfterRunningDryAndBarsFollow() {
    var w = World.Offline();
    w.PickUp(2);
    w.Tap("Fire1");
    w.Frames(2);
    Assert.Equal(0, w.player.wandMana);
    w.Tap("Fire1");
    w.Frames(1);
    // Still 15, not 30: with mana at 0 the second tap casts nothing while the first volley is
    // still flying.
    Assert.Equal(15, Count<ScatterProjectile>(w));
    w.Seconds(2.8f);
    // Regeneration stays paused through 2.8 s after running dry and has resumed by 3.0 s.
    Assert.Equal(0, w.player.wandMana);
    w.Seconds(0.2f);
    float mana = w.player.wandMana;
    w.player.playerHealth = 40;
    w.Frames(1);
    Assert.Equal(mana + w.player.manaRegenVal * Play.Dt, w.player.wandMana);
    System.Func<string, float> bar = t => ((RectTransform)w.In(() => GameObject.FindGameObjectWithTag(t)).transform).sizeDelta.x;
    // The mana bar is 2.5 units wide per mana point, so full mana gives 250.
    Assert.Equal(2.5f * w.player.wandMana, bar("Mana Bar"));
    Assert.Equal(100, bar("Health Bar"));
    w.Seconds(11);
    // Eleven more seconds of regeneration bring mana back to its cap of 100.
    Assert.Equal(100, w.player.wandMana);
  }

  [Fact]
  public void TheOtherClientMakesTheSameProjectiles() {
    var w = World.Room(2);
    var s = new[] { w[0].scene, w[1].scene };
    w[0].PickUp(0);
    Play.Tap(s[0], "Fire1", s);
    Play.Frames(1, s);
    Assert.Single(Shots(w[1]));
    Assert.Equal(Shots(w[0]), Shots(w[1]));
    Play.Seconds(1, s);
    // The orb cast on client 0 hits client 1's player for 4 (100 − 4 = 96), and by then no shots
    // are left on client 0.
    Assert.Equal(96, w[1].player.playerHealth);
    Assert.Empty(Shots(w[0]));
    w[0].PickUp(2);
    Play.Tap(s[0], "Fire1", s);
    Play.Frames(1, s);
    // All 15 scatter shots reach the other client under distinct names.
    Assert.Equal(15, Shots(w[1]).Select(p => p.Split(':')[0]).Distinct().Count());
    Assert.Equal(Shots(w[0]), Shots(w[1]));
  }

  [Fact]
  public void MagicPowersCastsByWandTypeAndGreysARendererWhileFire2IsHeld() {
    var w = World.Offline();
    // The world's own player is switched off, and the prototype is built with no active scene, so
    // only the instantiated copy below joins the world.
    w.player.gameObject.SetActive(false);
    SceneManager.SetActiveScene(null);
    var proto = Object.Instantiate(World.P.player);
    var (pb, mp) = (proto.GetComponent<PlayerBase>(), proto.AddComponent<MagicPowers>());
    (mp.orb, mp.beam, mp.scatter, mp.burst, mp.activeWand) = (World.P.orb, World.P.beam, World.P.scatter, World.P.burst, World.P.wands[0]);
    (mp.spawnPoint, mp.leftHand, mp.drainer) = (pb.rightHand, pb.leftHand, pb.energyBeam);
    mp = w.In(() => Object.Instantiate(mp, new Vector3(0, 1, 0), Quaternion.identity));
    pb = mp.GetComponent<PlayerBase>();
    w.Frames(5);
    float mana = pb.wandMana;
    w.Tap("Fire1");
    w.Frames(1);
    Assert.Equal(1, Count<OrbProjectile>(w));
    Assert.Equal(mana + 1 - 2, pb.wandMana);
    mp.activeWand = World.P.wands[2];
    w.Tap("Fire1");
    // Switching activeWand alone changes what Fire1 casts: the scatter wand gives 15 shots.
    Assert.Equal(15, Count<ScatterProjectile>(w));
    var wall = w.In(() => Prefabs.Make("Wall", null, typeof(MeshRenderer), typeof(BoxCollider)));
    wall.transform.position = new Vector3(0, 3, 20);
    var mats = wall.GetComponent<MeshRenderer>().materials = new[] { Prefabs.Plain("a"), Prefabs.Plain("b") };
    foreach (var m in mats) m.SetFloat("_Grayscale", 0);
    var anim = mp.GetComponent<Animator>();
    w.scene.input.held.Add("Fire2");
    w.Frames(2);
    float g = mats[0].GetFloat("_Grayscale");
    // Two frames of Fire2 grey the wall's first material partway, to between 0.5 and 0.99, and
    // raise animator layer 2 to full weight. The next frame leaves the second material greyer
    // still.
    Assert.InRange(g, 0.5f, 0.99f);
    Assert.Equal(1, anim.GetLayerWeight(2));
    w.Frames(1);
    Assert.True(mats[1].GetFloat("_Grayscale") > g);
    w.scene.input.held.Clear();
    w.Frames(2);
    // After release, layer 2 fades out over several frames rather than at once: it is partway
    // after 2 frames and at 0 after 12.
    Assert.InRange(anim.GetLayerWeight(2), 0.01f, 0.99f);
    w.Frames(10);
    Assert.Equal(0, anim.GetLayerWeight(2));
  }

  [Fact]
  public void Fire2DrainsTheRockAheadAndHandsItsEnergyOverOnRelease() {
    var w = World.Offline(0, 130);
    w.PickUp(0);
    var rock = Rock(w);
    var mat = rock.GetComponent<MeshRenderer>().material;
    var held = w.scene.input.held;
    w.Tap("Fire1");
    held.Add("Fire2");
    w.Frames(10);
    float g = rock.gScale;
    w.Frames(1);
    Assert.InRange(g, 0.01f, rock.gScale - 0.01f);
    Assert.Equal(rock.gScale, mat.GetFloat("_Grayscale"));
    // The beam's far end stops at z 148, two units short of the rock's centre at z 150.
    Assert.Equal(new Vector3(0, 3, 148), w.player.energyBeam.GetPosition(1));
    // Fire1 tapped while Fire2 is held casts nothing.
    Assert.Equal(0, Count<Projectile>(w));
    held.Remove("Fire2");
    w.Tap("Fire1");
    w.Frames(1);
    Assert.Equal(0, Count<Projectile>(w));
    // The first Fire1 after release still casts nothing. The rock's drained amount (its gScale)
    // appears as build energy in one entry tied to the rock's material; only the next tap casts.
    Assert.Equal(rock.gScale, w.player.buildEnergy, 4);
    Assert.Equal(rock.gScale, w.player.buildEnergies.Single(e => e.material == mat).amount, 4);
    w.Tap("Fire1");
    w.Frames(1);
    Assert.Equal(1, Count<Projectile>(w));
  }

  [Fact]
  public void DrainSkipsFarOrDrainedRocksAndStopsWhenTurningAway() {
    var w = World.Offline(0, 90);
    var rock = Rock(w);
    var anim = w.player.GetComponent<Animator>();
    var (held, axes) = (w.scene.input.held, w.scene.input.axes);
    w.Tap("Fire2");
    // From the starting spot the rock is too far, so a Fire2 tap does not raise layer 2.
    Assert.Equal(0, anim.GetLayerWeight(2));
    axes["Vertical"] = 1;
    w.Seconds(5);
    axes["Vertical"] = 0;
    held.Add("Fire2");
    w.Frames(5);
    (axes["Mouse X"], axes["Mouse Y"]) = (5, -5);
    w.Frames(1);
    axes.Clear();
    w.Frames(2);
    float g = rock.gScale;
    Assert.True(g > 0);
    Assert.Equal(g, w.player.buildEnergy, 4);
    w.Frames(3);
    Assert.Equal(g, rock.gScale);
    held.Clear();
    (axes["Mouse X"], axes["Mouse Y"]) = (-5, 5);
    w.Frames(1);
    axes.Clear();
    w.Frames(1);
    held.Add("Fire2");
    w.Seconds(3);
    // Turning back and holding for 3 s drains the rock fully, giving 1 energy in a single entry. A
    // later Fire2 tap skips the drained rock and leaves layer 2 at 0.
    Assert.Equal(1, rock.gScale);
    Assert.Equal(1, w.player.buildEnergy, 4);
    Assert.Equal(1, w.player.buildEnergies.Single().amount, 4);
    held.Clear();
    w.Seconds(1);
    w.Tap("Fire2");
    Assert.Equal(0, anim.GetLayerWeight(2));
  }
}
