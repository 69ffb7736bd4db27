/*
 * Recognises three matching head, body and leg id sets, loads that set's images, and draws the
 * body and head. Skin turns the three ids into a set index or -1. PaintBody and PaintHead both
 * call it first and return false on -1, drawing nothing. PaintBody alone calls Preload, which
 * requests every body pose and the head for that set once per image table. After drawing,
 * PaintBody writes ch and cH_new on the character.
 */
using UnityEngine;

public static class PorataSixPaths
{
    [OPS.Obfuscator.Attribute.NotObfuscatedCause(reason="Because of some type skipping settings.")]
    public static int Skin(int head, int body, int leg)
    {
        // Only heads 1987, 1990 and 1993 pass, and the body and leg must follow the head by one
        // and two. For example, head 1990 with body 1991 and leg 1992 gives skin 3 and returns 1.
        int skin = head - 1987;
        return skin < 0 || skin > 6 || skin % 3 != 0 || body != head + 1 || leg != head + 2 ? -1 : skin / 3;
    }

    [OPS.Obfuscator.Attribute.NotObfuscatedCause(reason="Because of some type skipping settings.")]
    private static readonly object[] caches = new object[3];

    [OPS.Obfuscator.Attribute.NotObfuscatedCause(reason="Because of some type skipping settings.")]
    private static void Preload(int skin)
    {
        if (SmallImage.imgNew == null || caches[skin] == SmallImage.imgNew)
        {
            return;
        }
        // Each set has 33 consecutive body ids, so set 1 covers 32494 to 32526.
        for (int pose = 0; pose < 33; pose++)
        {
            Request(32461 + skin * 33 + pose);
        }
        Request(32560 + skin);
        caches[skin] = SmallImage.imgNew;
    }

    [OPS.Obfuscator.Attribute.NotObfuscatedCause(reason="Because of some type skipping settings.")]
    private static void Request(int id)
    {
        SmallImage.EnsureImage(id);
    }

    [OPS.Obfuscator.Attribute.NotObfuscatedCause(reason="Because of some type skipping settings.")]
    private static bool Ready(int id)
    {
        SmallImage.EnsureImage(id);
        return SmallImage.IsImageReady(id);
    }

    [OPS.Obfuscator.Attribute.NotObfuscatedCause(reason="Because of some type skipping settings.")]
    public static bool PaintBody(mGraphics g, Char character, int x, int y, int direction, int pose)
    {
        int skin = Skin(character.head, character.body, character.leg);
        if (skin < 0) { return false; }
        Preload(skin);
        int bodyId = 32461 + skin * 33;
        // A pose outside 0 to 32 falls back to pose 0, and so does a pose whose image is not
        // ready.
        int ready = bodyId + ((pose >= 0 && pose < 33) ? pose : 0);
        if (!Ready(ready)) { ready = bodyId; }
        if (!Ready(ready)) { return false; }
        // An 80-pixel-wide image selects the larger offsets and heights below.
        bool large = mGraphics.getImageWidth(SmallImage.imgNew[ready].img) == 80;
        int bodyShiftX = large ? 40 : 32;
        int bodyShiftY = large ? 84 : 68;
        // With direction 1 the body is shifted left and drawn with transform 0 and anchor 0; any
        // other direction shifts it right and uses transform 2 and the top-right anchor.
        SmallImage.drawSmallImage(g, ready, direction == 1 ? x - bodyShiftX : x + bodyShiftX, y - bodyShiftY, direction == 1 ? 0 : 2, direction == 1 ? 0 : mGraphics.TOP | mGraphics.RIGHT);
        character.ch = large ? ((skin == 0) ? 64 : ((skin == 1) ? 59 : 57)) : 52;
        character.cH_new = y - character.ch;
        return true;
    }

    [OPS.Obfuscator.Attribute.NotObfuscatedCause(reason="Because of some type skipping settings.")]
    public static bool PaintHead(mGraphics g, Char character, int x, int y, int transform, int anchor)
    {
        int skin = Skin(character.head, character.body, character.leg);
        if (skin < 0) { return false; }
        int head = 32560 + skin;
        Request(head);
        if (!Ready(head)) { return false; }
        SmallImage.drawSmallImage(g, head, x, y, transform, anchor);
        return true;
    }
}
