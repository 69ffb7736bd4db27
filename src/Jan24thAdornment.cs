/*
 * Draws a cosmetic set for qualifying player characters: a dragon image and seven ball images
 * orbiting once every eight seconds, a shadowed title with flickering lightning, and a swaying
 * strip-by-strip drawing of the outfit image in the idle pose. The orbit is split between two
 * calls by depth: PaintBehind draws the items whose sine is negative, and Paint draws the rest
 * plus the title. Both entry points check IsWearer and then call EnsureResources. All image and
 * style state is static and shared by every character.
 */
using System;
using UnityEngine;

/// <summary>
/// Chỉ hiển thị bộ trang trí January 24th cho nhân vật mặc đủ bộ trang phục
/// hoặc có hào quang tương ứng.
/// </summary>
public static class Jan24thAdornment
{
    /// <summary>
    /// Each slot is filled lazily in PaintOrbit and reloaded whenever its texture has been
    /// released.
    /// </summary>
    static readonly Image[] balls = new Image[7];
    static Image dragon;
    static GUIStyle titleStyle;
    static GUIStyle titleShadow;
    static mFont titleFont;
    /// <summary>
    /// Holds the zoom level the title styles were built for, so a zoom change rebuilds them.
    /// </summary>
    static int titleZoom = -1;

    public static bool HasOutfit(Char c)
    {
        return c != null && c.head == 2017
            && c.body == 2018 && c.leg == 2019;
    }

    /// <summary>
    /// Chỉ cho phép người chơi thật có hào quang hoặc đủ bộ trang phục.
    /// Không nhận pet, minipet hoặc NPC chỉ vì họ có cùng ID outfit.
    /// </summary>
    public static bool IsWearer(Char c)
    {
        // A character qualifies by aura id 99 or the full outfit. Pets, mini pets and Npc
        // instances are excluded, as are names starting with "$" or "#"; a null or empty name
        // passes.
        return c != null && (c.idAuraEff == 99 || HasOutfit(c))
            && !c.isPet && !c.isMiniPet && !(c is Npc) && (string.IsNullOrEmpty(c.cName)
            || (!c.cName.StartsWith("$") && !c.cName.StartsWith("#")));
    }

    static void EnsureResources()
    {
        // The image is recreated if Unity has released its texture, and DontUnloadUnusedAsset
        // keeps the new one alive through unused-asset sweeps.
        if (dragon == null || dragon.texture == null)
        {
            dragon = Image.createImage("UI/Jan24thAzureDragon");
            dragon.texture.filterMode = FilterMode.Bilinear;
            dragon.texture.hideFlags |= HideFlags.DontUnloadUnusedAsset;
        }
        // Font size scales with zoom, so zoom 2 gives 46. The shadow style copies the main style
        // and only darkens the colour.
        if (titleFont == null || titleZoom != mGraphics.zoomLevel)
        {
            titleZoom = mGraphics.zoomLevel;
            var font = Resources.Load<Font>("fontsys/x4/barmeneb");
            titleStyle = new GUIStyle { font = font, fontSize = 23 * titleZoom, alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold };
            titleStyle.normal.textColor = new Color(0.32f, 0.85f, 1f);
            titleShadow = new GUIStyle(titleStyle);
            titleShadow.normal.textColor = new Color(0.025f, 0.16f, 0.30f);
            if (titleZoom == 1) titleFont = mFont.tahoma_7b_blue;
            else
            {
                titleFont = new mFont(2);
                titleFont.color1 = new Color(0.24f, 0.79f, 1f, 1f);
                titleFont.color2 = titleFont.color1;
            }
        }
    }

    /// <summary>Hai lớp cùng dùng chiều này để cái khuất đúng bán cầu trước/sau.</summary>
    public static float DepthAlpha(double angle)
    {
        // Maps sin(angle) from -1..1 onto 0..1, smooths it, then scales it to 0.14..1. Angle π/2
        // gives 1.0, -π/2 gives 0.14, and 0 gives 0.57.
        return 0.14f + 0.86f * Mathf.SmoothStep(0f, 1f, (float)(System.Math.Sin(angle) + 1d) * 0.5f);
    }

    /// <summary>
    /// Rồng và 7 ngôi sao quay quanh người; phần nằm phía sau được vẽ ở đây.
    /// </summary>
    public static void PaintBehind(mGraphics g, Char c)
    {
        if (!IsWearer(c) || !c.CanPaintCharacterDecoration()) return;
        EnsureResources();
        PaintOrbit(g, c, false);
    }

    /// <summary>Tia sáng, chữ và vòng quay trước được vẽ trên mọi thứ.</summary>
    public static void Paint(mGraphics g, Char c, int titleY)
    {
        if (!IsWearer(c) || !c.CanPaintCharacterDecoration()) return;
        EnsureResources();
        PaintOrbit(g, c, true);
        // The title sits at whichever is higher: titleY, or 110 px above cy. It moves a further 44
        // px up when SuperAdminBadge.IsPlayerOwner is true. With cy 200 and no owner badge, the
        // limit is 90.
        int ty = Math.Min(titleY, c.cy - 64 - 38 - 8 - (SuperAdminBadge.IsPlayerOwner(c) ? 44 : 0));
        Rect r = new Rect(c.cx - 56, ty, 112, 38);
        // The shadow is drawn first, offset one pixel down and right, so the coloured text lands
        // on top of it.
        Rect ro = r; ro.x += 1; ro.y += 1;
        g.drawTextBox("Jan24Th", ro, titleShadow);
        g.drawTextBox("Jan24Th", r, titleStyle);
        // The phase steps through 0..3 every 85 ms. Looping d over -1 and 1 mirrors each bolt on
        // both sides, and the inward-facing third bolt appears only on even phases, so it blinks.
        int phase = (int)((mSystem.currentTimeMillis() / 85) % 4);
        for (int d = -1; d <= 1; d += 2)
        {
            Lightning(g, c.cx + d * 53, ty + 10, d, phase);
            Lightning(g, c.cx + d * (15 + phase), c.cy - 53, d, (phase + 1) % 4);
            if (phase % 2 == 0) Lightning(g, c.cx + d * 19, c.cy - 29, -d, (phase + 2) % 4);
        }
    }

    static void PaintOrbit(mGraphics g, Char c, bool front)
    {
        if (ModFunc.GiamDungLuong) return; // chế độ giảm tải thì cả long và sao đều phải dừng
        // One full turn takes 8000 ms. z = sin(a) acts as depth: z >= 0 belongs to the front pass,
        // so z = 0 is never drawn twice.
        double t = mSystem.currentTimeMillis() % 8000L;
        double a = t * (Math.PI * 2 / 8000.0);
        double z = Math.Sin(a);
        if ((z >= 0) == front)
        {
            // Depth scales the dragon from 0.87 to 1.0 of 80×40 and shifts it 21 px vertically to
            // tilt the ellipse. A source rect of width -1 mirrors it while z > 0.
            float s = 0.87f + (float)(z + 1) * 0.065f;
            float w = 80 * s, h = 40 * s;
            float dx = c.cx + (float)Math.Cos(a) * 46;
            float dy = c.cy - 34 + (float)z * 21;
            g.drawImageAlpha(dragon, new Rect(dx - w / 2, dy - h / 2, w, h),
                z > 0 ? new Rect(1, 0, -1, 1) : new Rect(0, 0, 1, 1), DepthAlpha(a));
        }
        for (int i = 0; i < 7; i++)
        {
            // The balls turn opposite to the dragon and are spaced 2π/7 apart. Their size grows
            // from 9 to 12 px with depth.
            double at = -a + i * (Math.PI * 2 / 7);
            double zs = Math.Sin(at);
            if ((zs >= 0) != front) continue;
            if (balls[i] == null || balls[i].texture == null)
            {
                balls[i] = Image.createImage("UI/Jan24thDragonBall" + (i + 1));
                balls[i].texture.hideFlags |= HideFlags.DontUnloadUnusedAsset;
                balls[i].texture.filterMode = FilterMode.Bilinear;
            }
            float s = 9 + (float)(zs + 1) * 1.5f;
            float dx = c.cx + (float)Math.Cos(at) * 43;
            float dy = c.cy - 29 + (float)zs * 25;
            g.drawImageAlpha(balls[i], new Rect(dx - s / 2, dy - s / 2, s, s), new Rect(0, 0, 1, 1), DepthAlpha(at));
        }
    }

    // Vẽ ảnh trang phục theo 16 dải ngang để tạo chuyển động lắc.
    const int IMG_CUATONGCUONG = 32101;

    public static bool PaintIdleBody(mGraphics g, Char c, int x, int y, int direction, int pose)
    {
        // Returns false so the caller draws the body normally: outside the full outfit, in any
        // non-zero pose, at statusMe 14, or while mafuba, teleport or fusion is active.
        if (!HasOutfit(c) || pose != 0 || c.statusMe == 14 || c.isMafuba
            || c.isTeleport || c.isFusion) return false;
        SmallImage.EnsureImage(IMG_CUATONGCUONG);
        // The image may not be loaded yet on the first calls, so this keeps returning false until
        // it is ready.
        if (!SmallImage.IsImageReady(IMG_CUATONGCUONG) || SmallImage.imgNew == null
            || SmallImage.imgNew[IMG_CUATONGCUONG] == null) return false;
        Image img = SmallImage.imgNew[IMG_CUATONGCUONG].img;
        float sway = (float)Math.Sin(mSystem.currentTimeMillis() % 2400L * Math.PI * 2 / 2400.0);
        float totalH = mGraphics.getImageHeight(img), drawW = mGraphics.getImageWidth(img);
        const int strips = 16;
        for (int i = 0; i < strips; i++)
        {
            // Each strip covers 1/16 of the image. Upper strips rise by up to 0.85·sway and shift
            // sideways by up to 0.45·sway, fading toward the bottom, so at sway 1 the top strip
            // moves up 0.85 px and right 0.45 px. Source rects count from the bottom, and
            // direction 1 draws unmirrored.
            float p0 = i / (float)strips, p1 = (i + 1) / (float)strips;
            float topY = y - 80 + p0 * totalH - sway * 0.85f * (1f - p0);
            float bottomY = y - 80 + p1 * totalH - sway * 0.85f * (1f - p1);
            float dx = sway * 0.45f * (1f - p0) * (1f - p0);
            g.drawImageAlpha(img, new Rect(x - drawW / 2f + dx, topY, drawW, bottomY - topY),
                direction == 1 ? new Rect(0, 1 - p1, 1, p1 - p0) : new Rect(1, 1 - p1, -1, p1 - p0), 1f);
        }
        // Sets the height fields to a fixed 64, with cH_new placed 64 above y, to match this
        // drawing.
        c.ch = 64;
        c.cH_new = y - c.ch;
        return true;
    }

    /// <summary>
    /// Draws a three-segment zigzag in blue, then a pale highlight one pixel over the first
    /// segment. side mirrors the bolt, and phase widens the first kink from 4 to 7 px.
    /// </summary>
    static void Lightning(mGraphics g, int x, int y, int side, int phase)
    {
        // Tia đổi góc theo pha để tạo chớp sống.
        g.setColor(0x3ACBFF);
        g.drawLine(x, y, x + side * (4 + phase), y + 5);
        g.drawLine(x + side * (4 + phase), y + 5, x - side * 2, y + 9);
        g.drawLine(x - side * 2, y + 9, x + side * 3, y + 14);
        g.setColor(0xD8F9FF);
        g.drawLine(x + 1, y + 1, x + side * (4 + phase) + 1, y + 5);
    }
}
