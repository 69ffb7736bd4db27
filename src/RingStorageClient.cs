/*
 * Decides whether a bag item may be deposited, sends the deposit request by the item's bag index,
 * and parses the reply to a storage-open message into a panel's ring-storage fields. CanDeposit
 * and Deposit both find the item with Array.IndexOf on the player's bag.
 */
using OPS.Obfuscator.Attribute;
using System;

[NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
public static class RingStorageClient {
    
    [NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
    public static bool CanDeposit(Panel panel, Item item) {
        return panel != null && panel.type != 12 && panel.type != 13 && item != null && Char.myCharz().arrItemBag != null && Array.IndexOf(Char.myCharz().arrItemBag, item) >= 0;
    }
    
    [NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
    public static void Deposit(Item item) {
        if (item == null || Char.myCharz().arrItemBag == null) {
            return;
        }
        int index = Array.IndexOf(Char.myCharz().arrItemBag, item);
        // Only indexes below 255 are sent, and the sbyte cast wraps indexes above 127, so index
        // 200 goes out as -56.
        if (index >= 0 && index < 255) {
            Service.gI().getItem(10, (sbyte) index);
        }
    }
    
    [NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
    public static bool ReadBoxOpen(Message message, Panel panel) {
        // The panel must be non-null, because these resets run outside the try. They clear ring
        // data left over from an earlier reply.
        panel.isRingStorage = false;
        panel.ringStorageIcon = -1;
        panel.ringStorageName = null;
        try {
            byte key = message.reader().readUnsignedByte();
            if (key == 2) {
                int icon = message.reader().readUnsignedShort();
                string name = message.reader().readUTF();
                // The fields are set only after both reads succeed, so a truncated message leaves
                // the panel in its reset state.
                panel.isRingStorage = true;
                panel.ringStorageIcon = icon;
                panel.ringStorageName = name;
            }
            // Key 2 fills the ring fields but still returns false, so only key 1 returns true.
            return key == 1;
        } catch (Exception) {
            return false;
        }
    }
}
