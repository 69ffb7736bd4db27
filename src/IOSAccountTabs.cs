/*
 * Runs a persistent overlay that tracks up to three account slots, each with a registered client,
 * an open flag, a close counter and an optional audio object. Clients register against a slot, and
 * the menu buttons drive OpenTab and CloseTab to change which slot is active. After each change,
 * ApplyFocus gives focus and unmuted audio only to the active open slot, and only while the app is
 * focused and not paused. OnGUI draws the collapsible tab strip from the same layout maths that
 * PointerInChrome uses for hit-testing. Both consult the shared menu state's animation progress
 * each frame.
 */
#nullable disable
using System;
using System.Threading;
using System.IO;
using UnityEngine;
using Assets.src.g;

/// <summary>
/// The high execution order makes this component's callbacks run after default-order scripts each
/// frame.
/// </summary>
[DefaultExecutionOrder(32000)]
public sealed class IOSAccountTabs : MonoBehaviour
{
    public const int Count = 3;
    private static readonly IAccountTabClient[] clients = new IAccountTabClient[Count];
    private static readonly bool[] opened = new bool[Count];
    /// <summary>
    /// Counts how many times each slot has been closed; it is only ever incremented.
    /// </summary>
    private static readonly int[] epochs = new int[Count];
    private static readonly MonoBehaviour[] hosts = new MonoBehaviour[Count];
    private static readonly string[] labels = { "1", "2", "3" };
    private static readonly string[] activeLabels = { "Tab 1", "Tab 2", "Tab 3" };
    private static readonly GameObject[] audioHosts = new GameObject[Count];
    private static readonly AccountTabInputCapture pointerCapture = new AccountTabInputCapture();
    private static readonly AccountTabMenuState menuState = new AccountTabMenuState();
    private static IOSAccountTabs instance;
    private static bool appFocused = true;
    private static bool appPaused;
    private GUIStyle tabStyle;
    private GUIStyle buildStyle;
    /// <summary>
    /// Slots are 1-based throughout, while the arrays are 0-based, so every array access subtracts
    /// one.
    /// </summary>
    private static int activeSlot = 1;
    private static readonly string buildLabel = "v3.0.213";

    public static int ActiveSlot
    {
        get { return activeSlot; }
        private set { activeSlot = value; }
    }

    public static bool Enabled
    {
        get { return false; }
    }

    /// <summary>
    /// Slot 1 keeps the root itself, so its data sits where a single-account install would. Slot 2
    /// becomes root/accounts/tab2.
    /// </summary>
    public static string DataPathFor(string root, int slot)
    {
        Validate(slot);
        return slot == 1 ? root : Path.Combine(root, "accounts", "tab" + slot);
    }

    public static string StorageRoot
    {
        get { return Application.persistentDataPath; }
    }

    private static void Validate(int slot)
    {
        if (slot < 1 || slot > Count) throw new ArgumentOutOfRangeException("slot");
    }

    /// <summary>
    /// Lazily creates the single host object on first use. An AudioListener is added only if no
    /// active, enabled one exists, so the scene never gets a second listener. DontDestroyOnLoad
    /// keeps the host, and the audio objects parented under it, alive across scene loads.
    /// </summary>
    private static void Ensure()
    {
        if (instance != null) return;
        GameObject host = new GameObject("Saiyan Account Tabs");
        instance = host.AddComponent<IOSAccountTabs>();
        bool hasListener = false;
        foreach (AudioListener listener in FindObjectsByType<AudioListener>(FindObjectsSortMode.None))
            if (listener.isActiveAndEnabled) { hasListener = true; break; }
        if (!hasListener) host.AddComponent<AudioListener>();
        if (Application.isPlaying) DontDestroyOnLoad(host);
    }

    /// <summary>
    /// Register, OpenTab, CloseTab, OnGUI and ChromeHeight all return early while Enabled is false.
    /// Registering the same client again is allowed. A different client for an occupied slot
    /// throws, and the slot is left unchanged.
    /// </summary>
    public static void Register(IAccountTabClient client)
    {
        if (!Enabled) return;
        Ensure();
        Validate(client.AccountSlot);
        int i = client.AccountSlot - 1;
        if (clients[i] != null && !ReferenceEquals(clients[i], client))
            throw new InvalidOperationException("Account slot already has a client");
        clients[i] = client;
        opened[i] = true;
        hosts[i] = client.AccountBehaviour;
        ApplyFocus();
    }

    public static bool ShouldRender(int slot)
    {
        // `&&` binds tighter than `||`. When disabled, every slot renders; otherwise only the
        // active, open slot renders, and only while focused and unpaused.
        return !Enabled || slot == ActiveSlot && appFocused && !appPaused && opened[slot - 1];
    }

    public static bool IsOpened(int slot)
    {
        Validate(slot);
        // Volatile reads let code on other threads see the latest open flag and close count.
        return Volatile.Read(ref opened[slot - 1]);
    }

    public static int Epoch(int slot)
    {
        Validate(slot);
        return Volatile.Read(ref epochs[slot - 1]);
    }

    public static void OpenTab(int slot)
    {
        if (!Enabled) return;
        Validate(slot);
        Ensure();
        menuState.Collapse(Time.realtimeSinceStartup);
        // Picking the slot that is already active and open only collapses the menu. The pointer
        // block is skipped.
        if (slot == ActiveSlot && opened[slot - 1]) return;
        // Blocks pointer input until release, so the tap that switched tabs does not reach the
        // newly shown session.
        pointerCapture.BlockUntilRelease();
        ActiveSlot = slot;
        opened[slot - 1] = true;
        if (hosts[slot - 1] == null)
        {
            GameObject host = new GameObject("Saiyan Client " + slot);
            if (Application.isPlaying) DontDestroyOnLoad(host);
        }
        else hosts[slot - 1].enabled = true;
        ApplyFocus();
    }

    public static void CloseTab(int slot)
    {
        if (!Enabled) return;
        Validate(slot);
        menuState.Collapse(Time.realtimeSinceStartup);
        IAccountTabClient client = clients[slot - 1];
        if (client == null) return;
        opened[slot - 1] = false;
        // Bumping the epoch before closing the session lets a caller compare it against an earlier
        // Epoch value to detect this close.
        Interlocked.Increment(ref epochs[slot - 1]);
        client.SetAccountFocus(false);
        client.CloseAccountSession();
        client.AccountBehaviour.enabled = false;
        // The next active slot is the lowest-numbered one still open. For example, with slots 1
        // and 3 open, closing 1 makes 3 active.
        int next = 0;
        for (int i = 0; i < Count; i++)
            if (opened[i]) { next = i + 1; break; }
        // If this was the last open slot, it is reopened immediately, so one slot always stays
        // open.
        if (next == 0) { OpenTab(slot); return; }
        ActiveSlot = next;
        ApplyFocus();
    }

    public static void SetApplicationFocus(bool focused)
    {
        // Repeated notifications with the same value are ignored. A real change clears pointer
        // capture, and losing focus also collapses the menu.
        if (appFocused == focused) return;
        appFocused = focused;
        pointerCapture.Reset();
        if (!focused) menuState.Reset();
        ApplyFocus();
    }

    public static void SetApplicationPause(bool paused)
    {
        if (appPaused == paused) return;
        appPaused = paused;
        pointerCapture.Reset();
        if (paused) menuState.Reset();
        ApplyFocus();
    }

    /// <summary>
    /// Only the AudioSources directly on each audio object are muted or unmuted; components on
    /// child objects are not touched.
    /// </summary>
    private static void ApplyFocus()
    {
        for (int i = 0; i < Count; i++)
        {
            bool visible = opened[i] && ActiveSlot == i + 1 && appFocused && !appPaused;
            if (clients[i] != null) clients[i].SetAccountFocus(visible);
            if (audioHosts[i] != null)
                foreach (AudioSource source in audioHosts[i].GetComponents<AudioSource>())
                    source.mute = !visible;
        }
    }

    /// <summary>
    /// Creates the slot's audio object on demand and parents it under the persistent host.
    /// </summary>
    public static GameObject AudioHost(int slot)
    {
        Validate(slot);
        Ensure();
        if (audioHosts[slot - 1] == null)
        {
            audioHosts[slot - 1] = new GameObject("Saiyan Audio " + slot);
            audioHosts[slot - 1].transform.SetParent(instance.transform, false);
        }
        return audioHosts[slot - 1];
    }

    public static float ChromeHeight
    {
        get
        {
            if (!Enabled) return 0;
            // Top safe-area inset, plus one button height, plus 8 pixels of margin.
            return Mathf.Max(0, Screen.height - Screen.safeArea.yMax) + ButtonHeight(new Vector2(Screen.width, Screen.height)) + 8;
        }
    }

    private static float ButtonHeight(Vector2 screen)
    {
        // The button is 7.5% of screen height, clamped to 44–112. A 1000-pixel-tall screen gives
        // 75.
        return Mathf.Clamp(screen.y * .075f, 44, 112);
    }

    /// <summary>
    /// Index 0 is the wide home button; indices 1 to Count are the slot tabs.
    /// </summary>
    public static Rect TabRect(int index, Vector2 screen, Rect safeArea)
    {
        if (index < 0 || index > Count) throw new ArgumentOutOfRangeException("index");
        // Screen.safeArea has a bottom-left origin, so the screen height minus yMax is the top
        // inset in GUI coordinates.
        float top = Mathf.Max(0, screen.y - safeArea.yMax);
        float height = ButtonHeight(screen);
        // Buttons are square, capped so the 6.7-width strip fits the safe area. On an 800×1000
        // screen with a full safe area: min(75, 784/6.7) gives 75, the gap is 7.5, and the strip
        // is 502.5 wide.
        float width = Mathf.Max(1, Mathf.Min(height, (safeArea.width - 16) / 6.7f));
        float gap = width * .1f;
        float total = 6.7f * width;
        // The strip starts at 27% of screen width, clamped inside the safe area. With the numbers
        // above, left is 216.
        float left = Mathf.Clamp(screen.x * .27f, safeArea.xMin + 8, Mathf.Max(safeArea.xMin + 8, safeArea.xMax - total - 8));
        // The home button is 1.35 widths wide. Continuing the example, tab 1 is at 324.75, tab 2
        // at 407.25 and tab 3 at 489.75.
        float x = index == 0 ? left : left + width * 1.35f + gap + (index - 1) * (width + gap);
        return new Rect(x, top + 4, index == 0 ? width * 1.35f : width, width);
    }

    private static Rect AnimatedRect(int index, Vector2 screen, Rect safe, float progress)
    {
        Rect rect = TabRect(index, screen, safe);
        // At progress 0 every tab sits under the home button; at 1 it reaches its final position.
        rect.x = Mathf.Lerp(TabRect(0, screen, safe).x, rect.x, progress);
        return rect;
    }

    private static Rect PanelRect(Vector2 screen, Rect safe, float progress)
    {
        Rect collapsed = TabRect(0, screen, safe);
        Rect last = AnimatedRect(Count, screen, safe, progress);
        float right = Mathf.Lerp(collapsed.xMax, last.xMax, progress);
        // The extra 1.8 button heights on the right leave room for the build label.
        return new Rect(collapsed.x - 4, collapsed.y - 4, right - collapsed.x + collapsed.height * 1.8f + 12, collapsed.height + 8);
    }

    public static bool PointerInChrome()
    {
        if (!Enabled) return false;
        float now = Time.realtimeSinceStartup;
        menuState.Tick(now);
        // Input.mousePosition has a bottom-left origin, so y is flipped to match GUI rectangles.
        Vector2 point = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
        Rect panel = PanelRect(new Vector2(Screen.width, Screen.height), Screen.safeArea, menuState.Progress(now));
        bool pointerHit = panel.Contains(point);
        bool pressed = Input.GetMouseButtonDown(0);
        bool held = Input.GetMouseButton(0);
        bool released = Input.GetMouseButtonUp(0);
        // Holding inside the panel refreshes the menu state, and pressing outside collapses it.
        // The captured-input answer then comes from pointerCapture.Step.
        if (pointerHit && held) menuState.Touch(now);
        if (pressed && !pointerHit) menuState.Collapse(now);
        return pointerCapture.Step(Time.frameCount, pointerHit, pressed, held, released);
    }

    private static void Circle(Rect rect, Color color)
    {
        // A corner radius of half the height turns the square into a circle, or into a pill when
        // the rectangle is wider.
        GUI.DrawTexture(rect, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, color, 0, rect.height / 2);
    }

    private static void TabFace(Rect rect, bool selected)
    {
        Circle(rect, selected ? new Color(1, .92f, .48f) : new Color(1, .77f, .32f));
        float rim = Mathf.Max(2, rect.height * .035f);
        Rect outer = new Rect(rect.x + rim, rect.y + rim, rect.width - rim * 2, rect.height - rim * 2);
        Circle(outer, new Color(.78f, .16f, .015f));
        // Clipping to the top 60% draws a lighter cap over the dark inner circle. Inside the clip,
        // coordinates restart at the clip's corner.
        GUI.BeginClip(new Rect(outer.x, outer.y, outer.width, outer.height * .6f));
        Circle(new Rect(0, 0, outer.width, outer.height), new Color(1, .48f, .1f));
        GUI.EndClip();
    }

    private void OnGUI()
    {
        if (!Enabled) return;
        Matrix4x4 oldMatrix = GUI.matrix;
        Color oldColor = GUI.color;
        Color oldBackground = GUI.backgroundColor;
        int oldDepth = GUI.depth;
        // The finally block restores the saved GUI state even if drawing throws, so other OnGUI
        // code is unaffected.
        try
        {
            GUI.matrix = Matrix4x4.identity;
            // The most negative depth draws this overlay above other OnGUI layers.
            GUI.depth = -10000;
            float now = Time.realtimeSinceStartup;
            menuState.Tick(now);
            float progress = menuState.Progress(now);
            Vector2 screen = new Vector2(Screen.width, Screen.height);
            Rect panel = PanelRect(screen, Screen.safeArea, progress);
            GUI.color = new Color(1, 1, 1, .7f);
            Circle(panel, new Color(.025f, .035f, .055f, .85f));
            GUI.color = Color.white;
            // Styles are built lazily here because GUI.skin is only usable inside OnGUI. Font
            // sizes are recomputed every frame to follow screen changes.
            if (tabStyle == null)
            {
                tabStyle = new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
                tabStyle.normal.textColor = new Color(.32f, .16f, .015f);
            }
            Rect home = TabRect(0, screen, Screen.safeArea);
            tabStyle.fontSize = Mathf.RoundToInt(home.height * .45f);
            if (progress > .01f)
            {
                for (int i = 1; i <= Count; i++)
                {
                    Rect rect = AnimatedRect(i, screen, Screen.safeArea, progress);
                    GUI.color = new Color(1, 1, 1, progress);
                    TabFace(rect, i == ActiveSlot);
                    // Tabs become clickable only when the menu is expanded and nearly settled, so
                    // a fading tab cannot be tapped.
                    if (menuState.Expanded && progress > .95f)
                    { if (GUI.Button(rect, labels[i - 1], tabStyle)) OpenTab(i); }
                    else GUI.Label(rect, labels[i - 1], tabStyle);
                }
            }
            GUI.color = Color.white;
            TabFace(home, menuState.Expanded);
            tabStyle.fontSize = Mathf.RoundToInt(home.height * .3f);
            // The home button shows the active slot's label and toggles the menu.
            if (GUI.Button(home, activeLabels[ActiveSlot - 1], tabStyle)) menuState.Toggle(now);
            if (buildStyle == null)
            {
                buildStyle = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleRight, fontStyle = FontStyle.Bold };
                buildStyle.normal.textColor = new Color(1, .91f, .66f);
            }
            float buildWidth = home.height * 1.8f;
            // The label is right-aligned inside the panel's reserved strip, 4 pixels in from its
            // edge.
            float buildRight = panel.xMax - 4;
            float buildLeft = buildRight - buildWidth;
            buildStyle.fontSize = Mathf.Max(8, Mathf.RoundToInt(home.height * .2f));
            GUI.Label(new Rect(buildLeft, home.y, buildWidth, home.height), buildLabel, buildStyle);
        }
        finally { GUI.matrix = oldMatrix; GUI.color = oldColor; GUI.depth = oldDepth; GUI.backgroundColor = oldBackground; }
    }
}
