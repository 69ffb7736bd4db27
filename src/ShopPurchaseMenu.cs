/*
 * Builds the buy commands for a shop item's menu and sends repeated purchases at a steady pace.
 * AddSpecialCommands sends buying to the listener as action 3005 and auto-buy as action 3006.
 * RunBatch runs as a coroutine and calls send once per purchase, with BatchCount setting how many.
 */
using System.Collections;
using System;
using UnityEngine;

public static class ShopPurchaseMenu
{
    public static bool SingleOnly(int id) { return id == 2096 || id == 2097 || id == 2098 || id == 2101 || id == 2102; }

    public static void AddSpecialCommands(MyVector menu, Item item, IActionListener listener)
    {
        if (item == null || item.template == null) return;
        // Type 36 items with no buySpec get only the toggle command, which reuses the buy action
        // 3005.
        if (item.buySpec == 0 && item.template.type == 36) { menu.addElement(new Command("Bật / Tắt", listener, 3005, item)); return; }
        if (item.buySpec <= 0) return;
        bool single = SingleOnly(item.template.id) || item.template.type == 36;
        menu.addElement(new Command((single ? "Mua x1" : mResources.buy_with) + "\n" + Res.formatNumber2(item.buySpec), listener, 3005, item));
        if (!single) menu.addElement(new Command(ModFunc.strAutoBuy, listener, 3006, item));
    }

    public static int BatchCount(Item item, int requested)
    {
        if (item == null || item.template == null || requested <= 0) return 0;
        // The listed ids always buy one item, and all others are capped at 20, so a request of 50
        // sends 20 and a request of 7 sends 7.
        return SingleOnly(item.template.id) ? 1 : Math.Min(20, requested);
    }

    public static IEnumerator RunBatch(Item item, int requested, Action<Item> send, Action<int> completed = null)
    {
        int count = BatchCount(item, requested);
        for (int i = 0; i < count; i++)
        {
            send(item);
            // Waits 0.2 real seconds between sends but not after the last one, so 20 purchases
            // take 3.8 seconds. The completed callback fires only if something was sent.
            if (i + 1 < count) yield return new WaitForSecondsRealtime(0.2f);
        }
        if (count > 0) completed?.Invoke(count);
    }
}
