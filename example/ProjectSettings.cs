using StandIn;
using UnityEngine;

/// <summary>
/// The project's settings, as the editor keeps them: user layers and the layers whose colliders ignore
/// each other.
/// </summary>
public static class ProjectSettings
{
    public const int Wall = 6, Object = 7, Projectile = 8, Player = 9, Enemy = 10, Boss = 11;

    public static void Apply()
    {
        Host.DefineLayer(Wall, "Wall");
        Host.DefineLayer(Object, "Object");
        Host.DefineLayer(Projectile, "Projectile");
        Host.DefineLayer(Player, "Player");
        Host.DefineLayer(Enemy, "Enemy");
        Host.DefineLayer(Boss, "Boss");
        // Shots pass through each other and through whoever fired them.
        Physics2D.IgnoreLayerCollision(Projectile, Projectile);
        Physics2D.IgnoreLayerCollision(Projectile, Enemy);
        Physics2D.IgnoreLayerCollision(Projectile, Boss);
    }
}
