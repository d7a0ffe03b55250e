/*
 * Declares a Projectile subtype that adds no members of its own.
 */
using UnityEngine;

public class BurstProjectile : Projectile
{
}
