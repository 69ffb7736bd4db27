/*
 * Holds a small projectile's position as integer x and y values set by the constructor. It also
 * has an index field that the constructor leaves at zero for callers to assign.
 */
using OPS.Obfuscator.Attribute;

[NotObfuscatedCause("Namespace: Obfuscator Free is used.")]
[NotObfuscatedCause("Class: Because of some type skipping settings.")]
[NotObfuscatedCause("Namespace: Because of some type skipping settings.")]
public class SmallDart
{
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public int index;
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public int x;
    [NotObfuscatedCause("Because of some type skipping settings.")]
    public int y;

    public SmallDart(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}
