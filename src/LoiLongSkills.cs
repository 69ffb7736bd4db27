/*
 * Builds the companion's six skill entries from tables indexed by slot, and draws their icons from
 * texture sheets that load on demand. ApplyPetInfo replaces each of the companion's skill objects
 * with one whose level, cooldown, damage and text come from those tables and the level formulas.
 * Name, Icon and Summary return the same data to callers, or hand back the caller's fallback for
 * any other character. Icon ids 40000 to 40005 map to slots 0 to 5. DrawIcon calls Prepare and
 * PrepareExtra on every draw: they start and later finish asynchronous Resources loads, and until
 * a sheet is ready a boxed two-letter placeholder is drawn instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
public static class LoiLongSkills
{
    /// <summary>
    /// The arrays from here to initials are parallel, indexed by skill slot 0 to 5; public callers
    /// reach them only after a check that the slot is within 0 to 5.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static readonly string[] names = new string[] { "Long Trảo", "Lôi Long Truy Kích", "Lôi Vực", "Long Hồn Thức Tỉnh", "Lôi Long Hóa Rồng", "Long Thần Giáng Thế" };
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static readonly string[] summaries = new string[] { "3 nhịp · Hồi 2s · 1% KI", "Dấu ấn 6s · Hồi 4s · 2% KI", "3 nhịp sét · Hồi 12s · 4% KI", "Cường hóa · Hồi 30s · 5% KI", "Biến rồng · 8% KI", "5 đòn · Hồi 60s · 10% KI" };
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static readonly string[] locked = new string[] { "Chưa mở · Cần 1,5 triệu SM", "Chưa mở · Cần 150 triệu SM", "Chưa mở · Cần 1,5 tỷ SM", "Chưa mở · Cần 20 tỷ SM", "Chưa mở · Cần 50 tỷ SM", "Chưa mở · Cần 80 tỷ SM" };
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static readonly string[] flavors = new string[] { "Lướt áp sát, tung ba nhát vuốt sét xanh.", "Rồng sấm truy kích kẻ địch.", "Ba nhịp sét, tối đa 5 địch.", "Long hồn quấn quanh, thức tỉnh bộ chiêu.", "Lôi Long hóa thân thành thần long sấm sét, bay lượn và phun sét.", "Long thần nhập thể, tung 5 rồng sấm liên hoàn." };
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static readonly long[] powers = new long[] { 1500000, 150000000, 1500000000, 20000000000, 50000000000, 80000000000 };
    /// <summary>
    /// Milliseconds. ApplyPetInfo ignores slot 4's entry and derives that cooldown from the level
    /// instead.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static readonly int[] cooldowns = new int[] { 2000, 4000, 12000, 30000, 45000, 60000 };
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static readonly int[] mana = new int[] { 1, 2, 4, 5, 8, 10 };
    /// <summary>
    /// Base percentages that DamageValue scales by level for slots 0, 1, 2 and 5.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static readonly short[] damage = new short[] { 160, 110, 40, 30, 220, 560 };
    /// <summary>
    /// Drawn on the placeholder box while no icon sheet is available.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static readonly string[] initials = new string[] { "LT", "LL", "LV", "LH", "PT", "GT" };
    /// <summary>
    /// A sheet cut into a 2x2 grid, one cell per source index computed in DrawIcon.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static Image icons;
    /// <summary>
    /// A second sheet split into left and right halves, for slots 4 and 5.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static Image extraIcons;
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static ResourceRequest extraPending;
    /// <summary>
    /// Once true, the second sheet is never requested again, and slots 4 and 5 keep drawing from
    /// cells of the main sheet.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static bool extraMissing;
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static ResourceRequest pending;
    /// <summary>
    /// Time in milliseconds before which Prepare does nothing and DrawIcon draws the placeholder;
    /// set 5 seconds ahead after a failed load or a draw exception.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static long retry;

    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static int MaxLv(int slot) { return 7; }
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static int DragonHp(int lv) { return (lv + 3) * 10; }
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static int DragonDame(int lv) { return 5 + 5 * lv; }
    /// <summary>
    /// Level 1 gives 30 seconds, level 4 gives 30 + 20 = 50, level 7 gives 30 + 40 = 70.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static int DragonSeconds(int lv) { return 30 + Mathf.RoundToInt((lv - 1) * 20f / 3f); }
    /// <summary>
    /// Adds 10 percent of the base per level above 1, with integer division truncating: Scale(45,
    /// 7) = 45 * 160 / 100 = 72.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static int Scale(int value, int lv) { return value * (100 + 10 * (lv - 1)) / 100; }
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static int AwakeBonus(int lv) { return 30 + 5 * (lv - 1); }
    /// <summary>
    /// Level 1 gives 8000 ms and the text "8"; level 2 gives 8500 ms and the text "8,5", because
    /// the value only ever has a whole or half second.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static string AwakeSeconds(int lv) { int value = (8000 + 500 * (lv - 1)); return value % 1000 == 0 ? (value / 1000).ToString() : (value / 1000) + ",5"; }
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static string DamageLine(int slot, int lv)
    {
        // The default branch is the one used for slot 3.
        switch (slot)
        {
            case 0: return "Sát thương " + Scale(45, lv) + "% + " + Scale(45, lv) + "% + " + Scale(70, lv) + "% sức đánh.";
            case 1: return "Gây " + Scale(110, lv) + "% sức đánh, đánh dấu mục tiêu 6 giây.";
            case 2: return "Mỗi nhịp " + Scale(40, lv) + "% sức đánh (" + Scale(65, lv) + "% nếu có dấu ấn).";
            case 4: return "Hóa rồng " + DragonSeconds(lv) + " giây: HP +" + DragonHp(lv) + "%, sức đánh +" + DragonDame(lv) + "%, hồi " + (DragonSeconds(lv) + 60) + " giây.";
            case 5: return "4 đòn " + Scale(90, lv) + "% + đòn kết " + Scale(200, lv) + "% sức đánh vào mục tiêu.";
            default: return "Tăng " + AwakeBonus(lv) + "% sát thương trong " + AwakeSeconds(lv) + " giây.";
        }
    }
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static string[] Descriptions(int slot, int lv)
    {
        if (MaxLv(slot) == 1) return new string[] { flavors[slot], DamageLine(slot, 1), "Chiêu tối thượng, không nâng cấp." };
        // Index 1 always holds the line for the current level; ApplyPetInfo reads desc[1] for
        // damInfo and moreInfo.
        List<string> result = new List<string> { flavors[slot], "Cấp " + lv + "/" + MaxLv(slot) + ": " + DamageLine(slot, lv) };
        if (lv < MaxLv(slot)) result.Add("Cấp " + (lv + 1) + ": " + DamageLine(slot, lv + 1));
        result.Add(lv < MaxLv(slot) ? "Dùng thẻ Nâng kỹ năng " + (slot + 1) + " đệ tử để lên cấp." : "Đã đạt cấp tối đa.");
        return result.ToArray();
    }
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static short DamageValue(int slot, int lv)
    {
        switch (slot)
        {
            case 3: return (short)AwakeBonus(lv);
            case 4: return (short)DragonDame(lv);
            default: return (short)Scale(damage[slot], lv);
        }
    }
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static void PrepareExtra()
    {
        // && binds tighter than ||, so the method returns early when the sheet is known to be
        // missing or is already loaded.
        if (extraMissing || extraIcons != null && extraIcons.texture != null) return;
        try
        {
            if (extraPending != null)
            {
                // Called on every draw, so the method polls: the first call starts the load and
                // later calls return until the request finishes.
                if (!extraPending.isDone) return;
                Texture2D loaded = extraPending.asset as Texture2D;
                extraPending = null;
                // Unlike Prepare, a missing asset is not retried.
                if (loaded == null) { extraMissing = true; return; }
                loaded.filterMode = FilterMode.Point;
                loaded.wrapMode = TextureWrapMode.Clamp;
                // Keeps the texture from being freed when Unity unloads assets that seem unused.
                loaded.hideFlags |= HideFlags.DontUnloadUnusedAsset;
                extraIcons = Image.FromResource(loaded);
            }
            else extraPending = Resources.LoadAsync<Texture2D>("LoiLong/skills2");
        }
        catch (Exception) { extraPending = null; extraMissing = true; }
    }

    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static bool IsPet(Char pet) { return pet != null && pet.head == 2050; }

    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static bool IsIcon(int id) { return id >= 40000 && id < 40006; }

    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static string Name(Char pet, int slot, string fallback) { return IsPet(pet) && slot >= 0 && slot < 6 ? names[slot] : fallback; }

    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static int Icon(Char pet, int slot, int fallback) { return IsPet(pet) && slot >= 0 && slot < 6 ? 40000 + slot : fallback; }

    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static string Summary(Char pet, int slot, string fallback)
    {
        // A slot counts as opened only when its skill exists and has a point above 0; otherwise
        // the locked text is shown.
        if (!IsPet(pet) || slot < 0 || slot >= 6) return fallback;
        return pet.arrPetSkill != null && slot < pet.arrPetSkill.Length && pet.arrPetSkill[slot] != null && pet.arrPetSkill[slot].point > 0
        ? (MaxLv(slot) > 1 ? "Cấp " + pet.arrPetSkill[slot].point + "/" + MaxLv(slot) + " · " : "") + summaries[slot]
            : locked[slot];
    }

    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static void ApplyPetInfo(Char pet)
    {
        if (!IsPet(pet)) return;
        // The appearance parts are set before the skill array check, so a companion with no skills
        // still gets them.
        pet.body = 2051;
        pet.leg = 2052;
        if (pet.arrPetSkill == null) return;
        for (int i = 0; i < pet.arrPetSkill.Length && i < 6; i++)
        {
            Skill old = pet.arrPetSkill[i];
            // A skill id of -1 marks a slot that is not yet opened; such slots are built at level
            // 1 so their description still shows the first-level numbers.
            bool opened = old != null && old.skillId >= 0;
            // Clamps a point of 0 up to level 1 and any value above the maximum down to 7.
            int lv = opened ? Mathf.Clamp(old.point, 1, MaxLv(i)) : 1;
            string[] desc = Descriptions(i, lv);
            SkillTemplate template = new SkillTemplate();
            template.id = (sbyte)(100 + i);
            template.classId = pet.cgender;
            template.name = names[i];
            template.maxPoint = (sbyte)MaxLv(i);
            template.manaUseType = 1;
            template.type = (sbyte)(i == 3 || i == 4 ? 3 : 1);
            template.iconId = (short)(40000 + i);
            template.description = desc;
            template.damInfo = desc[1];
            Skill skill = new Skill();
            skill.template = template;
            // A locked slot keeps id -1 and point 0, so a later call here or to Summary still
            // treats it as locked.
            skill.skillId = opened ? old.skillId : (short)-1;
            skill.point = opened ? (sbyte)lv : (sbyte)0;
            skill.powRequire = powers[i];
            // Slot 4's cooldown is the form's duration plus 60 seconds: level 1 gives (30 + 60) *
            // 1000 = 90000 ms.
            skill.coolDown = i == 4 ? (DragonSeconds(lv) + 60) * 1000 : cooldowns[i];
            skill.manaUse = (short)mana[i];
            skill.maxFight = i == 2 ? (sbyte)5 : (sbyte)1;
            skill.damage = DamageValue(i, lv);
            skill.moreInfo = opened ? desc[1] : locked[i];
            template.skills = new Skill[] { skill };
            // The old skill object is replaced, not changed in place; the template's skills array
            // holds only the new skill.
            pet.arrPetSkill[i] = skill;
        }
        // Unity's Resources loading has to run on the main thread, so off that thread the sheet is
        // left for DrawIcon to load later.
        if (System.Threading.Thread.CurrentThread.Name == Main.mainThreadName) Prepare();
    }

    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static void Prepare()
    {
        // Skips everything until the retry time after a failure, which keeps a missing asset from
        // being requested on every frame.
        if (mSystem.currentTimeMillis() < retry) return;
        try
        {
            if (icons != null && icons.texture != null) return;
            if (pending != null)
            {
                if (!pending.isDone) return;
                Texture2D loaded = pending.asset as Texture2D;
                pending = null;
                // A failed load is tried again 5 seconds later.
                if (loaded == null) { retry = mSystem.currentTimeMillis() + 5000; return; }
                loaded.filterMode = FilterMode.Point;
                loaded.wrapMode = TextureWrapMode.Clamp;
                loaded.hideFlags |= HideFlags.DontUnloadUnusedAsset;
                icons = Image.FromResource(loaded);
            }
            else pending = Resources.LoadAsync<Texture2D>("LoiLong/skills");
        }
        catch (Exception) { pending = null; retry = mSystem.currentTimeMillis() + 5000; }
    }

    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static bool DrawIcon(mGraphics g, int id, int x, int y, int transform, int anchor)
    {
        if (!IsIcon(id)) return false;
        int slot = id - 40000;
        Prepare();
        // Slots 0 to 3 use their own cell of the main sheet; if the second sheet cannot be used,
        // slot 4 takes cell 2 and slot 5 takes cell 1.
        int source = slot == 4 ? 2 : slot == 5 ? 1 : slot;
        // The icon is 24 by 24, so a centre anchor moves the position back 12 pixels and a right
        // or bottom anchor moves it back 24.
        if ((anchor & mGraphics.HCENTER) != 0) x -= 12;
        else if ((anchor & mGraphics.RIGHT) != 0) x -= 24;
        if ((anchor & mGraphics.VCENTER) != 0) y -= 12;
        else if ((anchor & mGraphics.BOTTOM) != 0) y -= 24;
        try
        {
            if (slot >= 4)
            {
                PrepareExtra();
                if (extraIcons != null && extraIcons.texture != null)
                {
                    // Slot 4 takes the left half of the sheet (x 0) and slot 5 the right half (x
                    // 0.5), each at full height.
                    Rect crop = new Rect((slot - 4) * 0.5f, 0, 0.5f, 1);
                    // Transform 2 mirrors the icon by starting the crop at its right edge with a
                    // negative width.
                    if (transform == 2) { crop.x += 0.5f; crop.width = -0.5f; }
                    g.drawImageAlpha(extraIcons, new Rect(x, y, 24, 24), crop, 1f);
                    return true;
                }
            }
            // The retry check also makes the placeholder appear for 5 seconds after a draw throws,
            // even if the sheet is loaded.
            if (icons != null && icons.texture != null && mSystem.currentTimeMillis() >= retry)
            {
                // Source 0 crops from (0, 0.5), 1 from (0.5, 0.5), 2 from (0, 0) and 3 from (0.5,
                // 0), each a quarter of the sheet.
                Rect crop = new Rect((source % 2) * 0.5f, (1 - source / 2) * 0.5f, 0.5f, 0.5f);
                if (transform == 2) { crop.x += 0.5f; crop.width = -0.5f; }
                g.drawImageAlpha(icons, new Rect(x, y, 24, 24), crop, 1f);
            }
            else
            {
                // Placeholder: a filled box with the slot's two letters centred near its top.
                g.setColor(0x123747);
                g.fillRect(x, y, 24, 24);
                if (mFont.tahoma_7b_white != null) mFont.tahoma_7b_white.drawString(g, initials[slot], x + 12, y + 6, mFont.CENTER);
            }
        }
        catch (Exception) { retry = mSystem.currentTimeMillis() + 5000; }
        // Any id in the range counts as handled, even when the placeholder was drawn or a draw
        // threw; only other ids return false.
        return true;
    }
}
