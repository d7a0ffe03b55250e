/// <summary>
/// A Projectile subtype that adds nothing and behaves exactly like its base.
/// </summary>
public class ScatterProjectile : Projectile {

}
