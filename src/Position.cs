/// <summary>
/// Groups a screen point with further integer, short and Layer fields that callers fill in; the
/// constructors set only x and y, and every other field keeps its default of zero or null.
/// </summary>
public class Position
{
    [OPS.Obfuscator.Attribute.NotObfuscatedCause(reason="Because of some type skipping settings.")]
    public int x;

    [OPS.Obfuscator.Attribute.NotObfuscatedCause(reason="Because of some type skipping settings.")]
    public int y;

    [OPS.Obfuscator.Attribute.NotObfuscatedCause(reason="Because of some type skipping settings.")]
    public int anchor;

    [OPS.Obfuscator.Attribute.NotObfuscatedCause(reason="Because of some type skipping settings.")]
    public int g;

    [OPS.Obfuscator.Attribute.NotObfuscatedCause(reason="Because of some type skipping settings.")]
    public int v;

    [OPS.Obfuscator.Attribute.NotObfuscatedCause(reason="Because of some type skipping settings.")]
    public int w;

    [OPS.Obfuscator.Attribute.NotObfuscatedCause(reason="Because of some type skipping settings.")]
    public int h;

    [OPS.Obfuscator.Attribute.NotObfuscatedCause(reason="Because of some type skipping settings.")]
    public int color;

    [OPS.Obfuscator.Attribute.NotObfuscatedCause(reason="Because of some type skipping settings.")]
    public int limitY;

    [OPS.Obfuscator.Attribute.NotObfuscatedCause(reason="Because of some type skipping settings.")]
    public Layer layer;

    [OPS.Obfuscator.Attribute.NotObfuscatedCause(reason="Because of some type skipping settings.")]
    public short yTo;

    [OPS.Obfuscator.Attribute.NotObfuscatedCause(reason="Because of some type skipping settings.")]
    public short xTo;

    [OPS.Obfuscator.Attribute.NotObfuscatedCause(reason="Because of some type skipping settings.")]
    public short distant;

    /// <summary>
    /// Sets x and y to zero, which is already their default value.
    /// </summary>
    public Position()
    {
        x = 0;
        y = 0;
    }

    /// <summary>
    /// Copies only the two coordinates, so anchor, color, limitY, layer, xTo, yTo, distant and the
    /// single-letter fields all stay at zero or null.
    /// </summary>
    public Position(int x, int y)
    {
        this.x = x;
        this.y = y;
    }
}
