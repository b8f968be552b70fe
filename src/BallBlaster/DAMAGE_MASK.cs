namespace BallBlaster
{
    /// <summary>
    /// Damage mask bits. A projectile damages a unit when their masks share a bit; the drill bit
    /// comes from a power-up, ORed onto the bullet's own mask.
    /// </summary>
    public static class DAMAGE_MASK
    {
        public const int DRILL = 2;
    }
}
