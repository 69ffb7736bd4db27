/*
 * Keeps a static map from character ID to aura tier 1..4. TryReceive fills it from opcode 183
 * messages, BacCua reads it, and PaintBehind draws the matching "kimthan_" frame animation behind
 * the character.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Phía client nhận danh sách bậc Kim Thần từ server (opcode 183) và vẽ
/// khung hình tương ứng phía sau nhân vật.
/// </summary>
public static class KimThanPhapTuong
{
    static readonly Dictionary<int, int> bac = new Dictionary<int, int>();

    /// <summary>Đọc gói bậc Kim Thần; nếu không phải gói 183 thì trả lại vị trí đọc.</summary>
    public static bool TryReceive(Message msg)
    {
        myReader r = msg.reader();
        // The reader is marked first so a non-183 message can be rewound for other handlers. The
        // layout is opcode, reserved byte, short count, then 5-byte entries of int ID plus byte
        // level. Levels of 0 or less remove the ID, and levels above 4 are clamped, so 7 becomes
        // 4.
        r.mark(8);
        try
        {
            if (r.available() < 4 || r.readUnsignedByte() != 183)
            {
                r.reset();
                return false;
            }
            r.readUnsignedByte(); // reserved
            int count = r.readShort();
            for (int i = 0; i < count && r.available() >= 5; i++)
            {
                int cid = r.readInt();
                int level = r.readByte();
                if (level <= 0) bac.Remove(cid);
                else bac[cid] = Math.Min(4, level);
            }
            return true;
        }
        catch { return true; }
    }

    public static int BacCua(Char c)
    {
        if (c == null) return 0;
        int r;
        return bac.TryGetValue(c.charID, out r) ? r : 0;
    }

    public static void PaintBehind(mGraphics g, Char c)
    {
        int level = BacCua(c);
        // Other characters' auras are skipped under low graphics or when CrowdMode hides them,
        // while the player's own aura is always drawn.
        if (level <= 0 || ModFunc.GiamDungLuong) return;
        if (!c.me)
        {
            if (GameCanvas.lowGraphic || CrowdMode.HideAura(c)) return;
        }
        if (c.statusMe == 5 || c.statusMe == 14) return;
        try
        {
            FrameImage f = mSystem.getFraImage("kimthan_" + level);
            if (f == null || f.nFrame <= 0) return;
            // The frame advances every third game tick and is anchored bottom-centre 2 px below
            // cy, mirrored by facing. Exceptions are swallowed so a missing asset does not stop
            // character painting.
            f.drawFrame(GameCanvas.gameTick / 3 % f.nFrame, c.cx, c.cy + 2, c.cdir == 1 ? 0 : 2, mGraphics.BOTTOM | mGraphics.HCENTER, g);
        }
        catch (Exception) { }
    }
}
