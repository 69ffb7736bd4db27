/*
 * Moves the player to another game server when the current server sends message(21), and draws the
 * transition screen while it happens. begin stores the target and return endpoints and locks
 * input. update, called every frame, then walks the phases: it waits out the cast time, tears down
 * the old session, connects, sends the ticket and the login, waits for loading, and fades out.
 * Network callbacks move the phase forward or report failure. onFail allows one retry toward the
 * return server before finalFail resets to the server list. All state is static, so only one
 * transfer runs at a time, and the art textures loaded for the overlay are unloaded when it ends.
 */
using UnityEngine;

// Server portal: achievement teleports and server-pushed "send to realm".
// The current server sends message(21) with the target host, port and an
// optional continuity ticket. The client closes the session, reconnects to
// the target, sends the ticket and logs in again.

[OPS.Obfuscator.Attribute.NotObfuscatedCause("Namespace: Because of some type skipping settings.")]
[OPS.Obfuscator.Attribute.NotObfuscatedCause("Namespace: Obfuscator Free is used.")]
[OPS.Obfuscator.Attribute.NotObfuscatedCause("Class: Because of some type skipping settings.")]
public static class ServerPortal
{
    /// <summary>
    /// Display name of the target realm, used in the status text, the arrival message and the label
    /// of a newly remembered server entry.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static string name = string.Empty;
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static string host = string.Empty;
    /// <summary>
    /// Return endpoint taken from message(21); onFail switches to it at most once per transfer.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static string retName = string.Empty;
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static string retHost = string.Empty;
    /// <summary>
    /// Last seen value of Session_ME.recvByteCount; update refreshes progressAt whenever it
    /// changes.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static int lastRecv;
    /// <summary>
    /// Time of the last observed inbound bytes or phase change; stalled measures silence from here.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static long progressAt;

    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static int capsFlags() { return 29; }

    // ---- state ----------------------------------------------------------
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static bool active;
    /// <summary>
    /// Changed only through setPhase, so phaseAt and the progress baseline reset together with it;
    /// each callback ignores calls outside the phases it expects.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static int phase;        // 0 cast, 1 link, 2 connect, 3 login, 4 load, 5 done
    /// <summary>
    /// Set by markArrived and cleared by finalFail.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static bool away;        // player is on a server other than the selected one
    /// <summary>
    /// Time of the last setPhase call; the cast wait in phase 0 and the fade in phase 5 are
    /// measured from it.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static long phaseAt;
    /// <summary>
    /// Absolute time limit for the current phase, rewritten by each phase starter and checked by
    /// update in phases 2 to 4.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static long deadline;
    /// <summary>
    /// Earliest time update may call sendLogin while in phase 3.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static long loginAt;
    /// <summary>
    /// Start of the current attempt, reset by a redirect or a return; it drives the total timeout,
    /// the 10-minute stall limit and the animation clock.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static long startedAt;
    /// <summary>
    /// Only the value 2 is tested, so any other value shows the ascend title and wording.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static sbyte dir;        // 1 ascend, 2 descend
    /// <summary>
    /// Sent once after connecting, and only on the first attempt; cleared by a redirect or a
    /// return.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static string ticket = string.Empty;
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static int port, retPort;
    /// <summary>
    /// lang is applied in startConnect; retLang comes from the language in use when begin ran, not
    /// from the message.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static sbyte lang, idx, route, retIdx, retRoute, retLang;
    /// <summary>
    /// Length of phase 0 in milliseconds, clamped to 0..8000 by begin.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static int castMs;
    /// <summary>
    /// Once true, the next failure goes straight to finalFail and no ticket is sent. It is also set
    /// by a redirect, so a redirected transfer gets no return retry.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static bool triedReturn;
    /// <summary>
    /// Makes sendLogin run once per login window; startConnect and onWaitLogin clear it to open a
    /// new window.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static bool loginSent;
    /// <summary>
    /// Only one redirect is accepted per transfer.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static bool redirected;
    /// <summary>
    /// Server dialog text received while loading; shown after arrival. Only the most recent one is
    /// kept.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static string pendingDialog;
    /// <summary>
    /// Reason given to the last onFail call; finalFail shows its text when it starts with the
    /// dialog prefix.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static string lastReason;

    // Transit art. Each asset is optional: missing files fall back to a loading theme.
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static bool imagesTried;
    /// <summary>
    /// Title images stay null when their asset is missing; paint then draws text titles instead.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static Image imgBgLand, imgBgPort, imgTitleUp, imgTitleDown;
    /// <summary>
    /// Each background is loaded lazily the first time its orientation is asked for, and attempted
    /// only once until releaseImages.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static bool bgLandTried, bgPortTried;
    /// <summary>
    /// Either a complete set of frames or null.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static Image[] circleFrames;
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static Image[] sparkFrames;
    /// <summary>
    /// Every texture loaded here, so releaseImages can unload them even after the Image references
    /// are dropped.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static readonly System.Collections.Generic.List<Texture2D> loadedTextures
        = new System.Collections.Generic.List<Texture2D>();

    // ---- message(21) arrives --------------------------------------------
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static void begin(Message msg)
    {
        // Fields are read in the exact order the server writes them, so reordering any read shifts
        // every later field.
        sbyte d = msg.reader().readByte();
        string n = msg.reader().readUTF();
        string h = msg.reader().readUTF();
        int p = msg.reader().readInt();
        sbyte l = msg.reader().readByte();
        sbyte ti = msg.reader().readByte();
        string rn = msg.reader().readUTF();
        string rh = msg.reader().readUTF();
        int rp = msg.reader().readInt();
        sbyte ri = msg.reader().readByte();
        string tk = msg.reader().readUTF();
        short castMs = msg.reader().readShort();
        sbyte newRoute = 0;
        // When the message ends before this byte, newRoute stays 0, the same route a return uses.
        try { newRoute = msg.reader().readByte(); } catch (System.Exception) { } // optional trailing byte

        // A message with no host or a non-positive port is ignored completely, even during a
        // transfer.
        if (string.IsNullOrEmpty(h) || p <= 0) return;
        if (active)
        {
            // A transfer is already in progress: treat this as a redirect.
            redirect(d, n, h, p, l, ti, newRoute);
            return;
        }

        dir = d; name = n ?? string.Empty; host = h; port = p; lang = l; idx = ti;
        retName = rn ?? string.Empty; retHost = rh; retPort = rp; retIdx = ri;
        // The return language is the one in use now, so a return restores the player's current
        // language.
        retLang = (sbyte)GameMidlet.LANGUAGE;
        ticket = tk ?? string.Empty;
        // The local castMs shadows the field, hence the qualified name; for example 12000 becomes
        // 8000 and -5 becomes 0.
        ServerPortal.castMs = System.Math.Max(0, System.Math.Min((int)castMs, 8000));
        route = newRoute;
        retRoute = 0;
        // With no usable return endpoint, the return falls back to the endpoint the client is
        // connected to right now.
        if (string.IsNullOrEmpty(retHost) || retPort <= 0)
        {
            retHost = GameMidlet.IP;
            retPort = GameMidlet.PORT;
        }
        // Per-transfer flags are reset because a previous transfer may have left them set.
        triedReturn = false;
        loginSent = false;
        redirected = false;
        pendingDialog = null;
        lastReason = null;
        active = true;
        // startedAt is set before setPhase(0) so the animation clock and timeouts start together.
        startedAt = now();
        setPhase(0);
        // UI cleanup sits in a try because the transfer is already active; a failing panel call
        // must not leave it half started.
        Char.isLockKey = true;
        try
        {
            GameCanvas.endDlg();
            GameCanvas.menu.showMenu = false;
            if (GameCanvas.panel != null && GameCanvas.panel.isShow) GameCanvas.panel.hide();
            if (GameCanvas.panel2 != null && GameCanvas.panel2.isShow) GameCanvas.panel2.hide();
            ChatPopup.currChatPopup = null;
            if (ChatTextField.gI().isShow) ChatTextField.gI().isShow = false;
        }
        catch (System.Exception) { }
        Res.outz("[PORTAL] begin dir=" + dir + " -> " + host + ":" + port + " cast=" + ServerPortal.castMs);
    }

    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because the method might be a method called through reflection.")]
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static void redirect(sbyte d, string n, string h, int p, sbyte l, sbyte ti, sbyte newRoute)
    {
        // A redirect is accepted only once, and only in phases 2 to 4. In phases 0 and 1 the
        // original connect has not started yet, so the message is dropped.
        if (redirected || (phase != 2 && phase != 3 && phase != 4))
        {
            Res.outz("[PORTAL] bo qua sub 21 khi dang qua cong phase=" + phase);
            return;
        }
        // A redirect to the endpoint and route already targeted is ignored.
        if (h == host && p == port && newRoute == route)
        {
            Res.outz("[PORTAL] bo qua sub 21 trung dich hien tai");
            return;
        }
        // Setting triedReturn means any later failure goes straight to finalFail and onConnected
        // sends no ticket; the status text then shows the return wording.
        redirected = true;
        triedReturn = true;
        lastReason = "redirect";
        dir = d; name = n ?? string.Empty; host = h; port = p; lang = l; idx = ti; route = newRoute;
        ticket = string.Empty; pendingDialog = null; loginSent = false;
        startedAt = now();
        // Phase 1 makes the next update tear down the current session and connect to the new host.
        setPhase(1);
        Res.outz("[PORTAL] chuyen huong -> " + host + ":" + port);
    }

    // ---- network progress -----------------------------------------------
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static void onConnected()
    {
        // update calls this once testConnect reaches 2 with an open session; outside phase 2 it
        // does nothing.
        if (!active || phase != 2) return;
        // The ticket belongs to the first target only, so a return or a redirect skips it.
        if (!triedReturn && !string.IsNullOrEmpty(ticket))
            Service.gI().sendPortalTicket(ticket);
        // Login is sent shortly after the ticket.
        loginAt = now() + 500L;
        setPhase(3);
        // 500 ms ticket delay plus a 15 s login window; sendLogin moves the deadline again once it
        // actually sends.
        deadline = now() + 500L + 15000L;
    }

    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static void onLoginOk()
    {
        // Phase 2 is accepted too, for when the login result arrives before update has noticed the
        // connection.
        if (!active || (phase != 3 && phase != 2)) return;
        setPhase(4);
        // update fails loading only if this 60 s has passed and the link has also stalled, so
        // steady traffic keeps loading alive.
        deadline = now() + 60000L;
    }

    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static void onGameScrReady()
    {
        // Needs at least phase 3; a repeated call in phase 5 is ignored.
        if (!active || phase < 3 || phase == 5) return;
        setPhase(5);
        // Keys unlock now, while update keeps the overlay fading for another 850 ms before finish.
        Char.isLockKey = false;
        LoginScr.timeLogin = 0;
        // Runs before the arrival message so LoginScr.serverName already reflects the new server.
        markArrived();
        try
        {
            GameCanvas.endDlg();
            string to = string.IsNullOrEmpty(name) ? string.Empty : name;
            // The first message is used whenever triedReturn is set, including after a redirect;
            // otherwise dir picks the wording, and an empty name shows nothing.
            if (triedReturn) GameScr.info1.addInfo("Cổng thăng thiên bất ổn, đã quay về " + to + ".", 0);
            else if (to.Length > 0) GameScr.info1.addInfo((dir == 2 ? "Đã hạ phàm về " : "Đã thăng thiên đến ") + to + ".", 0);
            if (!string.IsNullOrEmpty(pendingDialog)) GameCanvas.startOKDlg(pendingDialog);
        }
        catch (System.Exception) { }
        // Cleared outside the try so a failed dialog is not shown again on a later arrival.
        pendingDialog = null;
    }

    // The server may ask the client to wait before logging in.
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static bool onWaitLogin(int seconds)
    {
        // Returns whether the portal took over the wait: true in phases 2 to 4, false otherwise.
        if (!active || phase < 2 || phase == 5) return false;
        // For example, 3 seconds gives 3500 ms; 0 or a negative value gives 1500 ms.
        int wait = System.Math.Max(1, seconds) * 1000 + 500;
        LoginScr.timeLogin = 0;
        loginSent = false;
        loginAt = now() + wait;
        // Even from phase 4 this returns to phase 3 with a new login window, with its deadline 15
        // s after loginAt.
        setPhase(3);
        deadline = loginAt + 15000L;
        return true;
    }

    // A server dialog during loading is kept until the player arrives;
    // earlier it counts as a failure.
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static bool onServerDialog(string text)
    {
        // Returns false in phases 0, 1 and 5, where the portal does not handle the dialog.
        if (!active || phase <= 1 || phase == 5) return false;
        if (phase == 4) { pendingDialog = text; return true; }
        // In phases 2 and 3 the dialog ends this attempt; its text stays in lastReason so
        // finalFail can show it.
        onFail("dialog: " + text);
        return true;
    }

    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static bool onCreateChar()
    {
        // A request to create a character during the transfer counts as a failure in phases 2 to
        // 4.
        if (!active || phase <= 1 || phase == 5) return false;
        onFail("create-char");
        return true;
    }

    // ---- failure ---------------------------------------------------------
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static bool onFail(string reason)
    {
        // Returns false when no transfer is active, or after arrival, so the caller can handle the
        // failure itself.
        if (!active) return false;
        lastReason = reason;
        Res.outz("[PORTAL] fail phase=" + phase + " reason=" + reason);
        // A failure during the cast skips the rest of the wait and starts connecting on the next
        // update.
        if (phase == 0) { setPhase(1); return true; }
        // In phase 1 the next update already resets and reconnects, so nothing more is done.
        if (phase == 1) return true;
        // After arrival a failure just removes the overlay.
        if (phase == 5)
        {
            finish();
            return false;
        }
        // One retry toward the return endpoint, carrying its saved language and route 0.
        if (!triedReturn && !string.IsNullOrEmpty(retHost) && retPort > 0)
        {
            triedReturn = true;
            name = retName; host = retHost; port = retPort; lang = retLang; idx = retIdx; route = retRoute;
            ticket = string.Empty; pendingDialog = null; startedAt = now();
            setPhase(1);
            return true;
        }
        // The return attempt also failed, or no return endpoint exists.
        finalFail();
        return true;
    }

    /// <summary>
    /// True in phases 0 to 4; update clears key state every frame while it holds.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static bool blocksInput { get { return active && phase != 5; } }
    /// <summary>
    /// True in phases 1 to 4 only, so the scene is not reported as covered while the cast phase
    /// fades the overlay in.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static bool covering { get { return active && phase >= 1 && phase != 5; } }

    /// <summary>
    /// Call once per frame; it does nothing when no transfer is active.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static void update()
    {
        if (!active) return;
        long t = now();
        // Any change in the inbound byte counter counts as progress for stalled.
        int recv = Session_ME.recvByteCount;
        if (recv != lastRecv) { lastRecv = recv; progressAt = t; }
        if (blocksInput)
        {
            GameCanvas.clearKeyPressed();
            GameCanvas.clearKeyHold();
        }
        // The total limit needs both 120 s since the attempt started and a stall. For example, at
        // 130 s with bytes 5 s ago it continues; after 31 s of silence it fails. A return attempt
        // resets startedAt.
        if (phase != 5 && phase != 0 && (t - startedAt) > 120000L && stalled(t)) { onFail("total-timeout"); return; }

        switch (phase)
        {
            case 0:
                if ((t - phaseAt) >= castMs) setPhase(1);
                break;
            // Phase 1 lasts a single frame, because startConnect moves straight to phase 2.
            case 1:
                doQuietReset();
                startConnect();
                break;
            case 2:
                // testConnect is set to -1 by startConnect; update treats the value 2 together
                // with an open session as connected.
                if (ServerListScreen.testConnect == 2 && Session_ME.gI().isConnected()) { onConnected(); break; }
                if (t > deadline) onFail("connect-timeout");
                break;
            case 3:
                // The break skips the deadline check in the same frame as the send.
                if (!loginSent && t >= loginAt) { sendLogin(); break; }
                if (t > deadline) onFail("login-timeout");
                break;
            case 4:
                if (t > deadline && stalled(t)) onFail("load-timeout");
                break;
            case 5:
                // 850 ms matches overlayAlpha: 250 ms at full opacity and then a 600 ms fade.
                if ((t - phaseAt) >= 850L) finish();
                break;
        }
    }

    // ---- phase starters --------------------------------------------------
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static void startConnect()
    {
        // Controller flags from the old session are cleared so they are not read as results of
        // this connect.
        Controller.isConnectOK = false;
        Controller.isDisconnected = false;
        Controller.isConnectionFail = false;
        Controller.isLoadingData = false;
        // The global endpoint is overwritten so GameCanvas.connect dials the target; finalFail
        // restores it from the server list.
        GameMidlet.IP = host;
        GameMidlet.PORT = port;
        GameMidlet.LANGUAGE = lang;
        try
        {
            // A failed language load is ignored and the connect goes ahead.
            if (lang != mResources.language) mResources.loadLanguague(lang);
        }
        catch (System.Exception) { }
        // Clears the server list's own waiting and auto-connect state, and sets testConnect to -1
        // so update can see it reach 2.
        ServerListScreen.waitToLogin = false;
        ServerListScreen.tWaitToLogin = 0;
        ServerListScreen.isAutoConect = false;
        ServerListScreen.testConnect = -1;
        loginSent = false;
        // The phase is set before connect so a callback fired during connect sees phase 2; the
        // connection has 10 s.
        setPhase(2);
        deadline = now() + 10000L;
        GameCanvas.connect();
    }

    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static void sendLogin()
    {
        // In-memory credentials come first, then the stored ones.
        string acc = !string.IsNullOrEmpty(GameCanvas.acc) ? GameCanvas.acc : Rms.loadRMSString("acc");
        string pass = !string.IsNullOrEmpty(GameCanvas.pass) ? GameCanvas.pass : Rms.loadRMSString("pass");
        // Without both an account and a password the attempt fails at once, and onFail may still
        // try the return server.
        if (string.IsNullOrEmpty(acc) || string.IsNullOrEmpty(pass)) { onFail("no-account"); return; }
        // Marked before doLogin so update does not send again; the 15 s deadline counts from the
        // actual send.
        loginSent = true;
        deadline = now() + 15000L;
        if (GameCanvas.loginScr == null) GameCanvas.loginScr = new LoginScr();
        GameCanvas.loginScr.doLogin();
        Service.gI().finishUpdate();
    }

    // Full teardown of the previous session without the usual screen transition.
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static void doQuietReset()
    {
        // Game state is cleared in one try, so an exception skips the rest of this block but still
        // lets the sessions close below.
        try
        {
            SoundMn.gI().stopAll();
            LoginScr.isContinueToLogin = false;
            LoginScr.timeLogin = 0;
            TileMap.lastType = TileMap.bgType = 0;
            Char.clearMyChar();
            GameScr.clearGameScr();
            GameScr.resetAllvector();
            InfoDlg.hide();
            GameScr.info1.hide();
            GameScr.info2.hide();
            GameScr.info2.cmdChat = null;
            Hint.isShow = false;
            ChatPopup.currChatPopup = null;
            Controller.isStopReadMessage = false;
            GameScr.loadCamera(true, -1, -1);
            GameScr.cmx = 100;
            GameCanvas.panel.currentTabIndex = 0;
            GameCanvas.panel.selected = GameCanvas.isTouch ? -1 : 0;
            GameCanvas.panel.init();
            GameCanvas.panel2 = null;
            GameScr.isPaint = true;
            ClanMessage.vMessage.removeAllElements();
            GameScr.textTime.removeAllElements();
            GameScr.vClan.removeAllElements();
            GameScr.vFriend.removeAllElements();
            GameScr.vEnemies.removeAllElements();
            TileMap.vCurrItem.removeAllElements();
            BackgroudEffect.vBgEffect.removeAllElements();
            EffecMn.vEff.removeAllElements();
            Effect.newEff.removeAllElements();
            GameCanvas.menu.showMenu = false;
            GameCanvas.panel.vItemCombine.removeAllElements();
            GameCanvas.panel.isShow = false;
            if (GameCanvas.panel.tabIcon != null) GameCanvas.panel.tabIcon.isShow = false;
            // The small image cache is cleared only at zoom level 1.
            if (mGraphics.zoomLevel == 1) SmallImage.clearHastable();
        }
        catch (System.Exception e) { Cout.println("Loi ServerPortal.doQuietReset " + e); }
        try
        {
            // Queued outgoing messages are dropped before closing, so nothing from the old session
            // reaches the new server.
            Session_ME.gI().clearSendingMessage();
            Session_ME2.gI().clearSendingMessage();
            Session_ME.gI().close();
            Session_ME2.gI().close();
        }
        catch (System.Exception) { }
        // These run outside any try, so the portal screen is always shown and input stays locked.
        GameCanvas.endDlg();
        Char.isLoadingMap = false;
        Char.isLockKey = true;
        PortalScr.gI().switchToMe();
    }

    // ---- client-owned remembered-server record ---------------------------
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static void markArrived()
    {
        try
        {
            // The player counts as on the selected server when the selected list entry already has
            // this host and port.
            int selected = ServerListScreen.ipSelect;
            bool sameList = ServerListScreen.address != null && ServerListScreen.port != null &&
                selected >= 0 && selected < ServerListScreen.address.Length &&
                selected < ServerListScreen.port.Length;
            bool tracksCurrent = sameList && host == ServerListScreen.address[selected] &&
                port == ServerListScreen.port[selected];

            // Otherwise the endpoint is written into the saved list; on success the index is read
            // again, because rememberServer changed it.
            if (!tracksCurrent && rememberServer())
            {
                tracksCurrent = true;
                selected = ServerListScreen.ipSelect;
                sameList = true;
            }

            // Show the realm name the player is actually on.
            away = !tracksCurrent;
            // When away, the portal's realm name replaces the login screen's server name; an empty
            // name leaves it as it was.
            if (away)
            {
                if (!string.IsNullOrEmpty(name)) LoginScr.serverName = name;
            }
            else if (sameList && ServerListScreen.nameServer != null &&
                selected < ServerListScreen.nameServer.Length)
            {
                LoginScr.serverName = ServerListScreen.nameServer[selected];
            }
        }
        catch (System.Exception) { }
    }

    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static bool rememberServer()
    {
        // linkDefault holds comma-separated "label:host:port:lang" entries followed by two
        // trailing fields. The second-to-last is kept and the last is replaced with the selected
        // index.
        string link = ServerListScreen.linkDefault;
        if (string.IsNullOrEmpty(link) || string.IsNullOrEmpty(host) || port <= 0) return false;

        string[] parts = Res.split(link.Trim(), ",", 0);
        // Fewer than three parts means there is no entry to match or extend.
        if (parts == null || parts.Length < 3) return false;
        int count = parts.Length - 2; // two trailing fields
        System.Collections.Generic.List<string> entries =
            new System.Collections.Generic.List<string>();
        int foundIndex = -1;
        for (int i = 0; i < count; i++)
        {
            string entry = parts[i].Trim();
            // Empty entries are dropped, so foundIndex counts only the entries that are kept.
            if (entry.Length == 0) continue;
            string[] endpoint = Res.split(entry, ":", 0);
            // Only the first entry matching host and port is used.
            if (endpoint != null && endpoint.Length >= 3 && foundIndex < 0 &&
                endpoint[1].Trim() == host && endpoint[2].Trim() == port.ToString())
                foundIndex = entries.Count;
            entries.Add(entry);
        }
        if (foundIndex < 0)
        {
            // Colons and commas in the name would break the format, so they become spaces. For
            // example, "A:h1:10:0,f,0" with target X,Y at h2:20 and lang 0 becomes "A:h1:10:0,X
            // Y:h2:20:0,f,1".
            string label = string.IsNullOrEmpty(name) ? host : name.Replace(":", " ").Replace(",", " ");
            entries.Add(label + ":" + host + ":" + port + ":" + System.Math.Max(0, (int)lang));
            foundIndex = entries.Count - 1;
        }
        string flags = parts[parts.Length - 2].Trim();
        string combined = string.Join(",", entries.ToArray()) + "," + flags + "," + foundIndex;
        // The index is saved and set before the list is parsed, and set again after parsing so the
        // new index holds whatever the parse left.
        Rms.saveRMSInt("svselect", foundIndex);
        ServerListScreen.ipSelect = foundIndex;
        ServerListScreen.linkDefault = combined;
        ServerListScreen.GetServerList(combined);
        ServerListScreen.ipSelect = foundIndex;
        // Succeeds only if the parsed list has the target at that index; on false, markArrived
        // treats the player as away.
        bool ok = ServerListScreen.address != null && foundIndex < ServerListScreen.address.Length &&
            ServerListScreen.address[foundIndex] == host && ServerListScreen.port[foundIndex] == port;
        Res.outz("[PORTAL] luu may chu mac dinh idx=" + foundIndex + " " + host + ":" + port + " ok=" + ok);
        return ok;
    }

    /// <summary>
    /// Normal end after arrival; the remembered server and the endpoint stay on the new realm.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static void finish()
    {
        active = false;
        releaseImages();
        Char.isLockKey = false;
        Res.outz("[PORTAL] done");
    }

    // ---- final fallback: original stock server list ----------------------
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static void finalFail()
    {
        // lastReason is read first so the message choice does not depend on the teardown below.
        string reason = lastReason;
        active = false;
        releaseImages();
        away = false;
        Char.isLockKey = false;
        Controller.isLoadingData = false;
        try
        {
            // Restores the endpoint from the selected list entry, undoing the overwrite made by
            // startConnect.
            if (ServerListScreen.address != null && ServerListScreen.ipSelect >= 0 &&
                ServerListScreen.ipSelect < ServerListScreen.address.Length)
            {
                GameMidlet.IP = ServerListScreen.address[ServerListScreen.ipSelect];
                GameMidlet.PORT = ServerListScreen.port[ServerListScreen.ipSelect];
            }
            GameCanvas.instance.doResetToLoginScr(GameCanvas.serverScreen);
        }
        catch (System.Exception) { }
        string msg = mResources.maychutathoacmatsong;
        // "dialog: " is 8 characters, so "dialog: Full" shows "Full"; any other reason shows the
        // stock resource message.
        if (reason != null && reason.StartsWith("dialog: ")) msg = reason.Substring(8);
        GameCanvas.startOKDlg(msg);
    }

    /// <summary>
    /// The byte baseline also resets, so each new phase gets a fresh 30 s of allowed silence.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static void setPhase(int value) { phase = value; phaseAt = now(); progressAt = phaseAt; lastRecv = Session_ME.recvByteCount; }

    /// <summary>
    /// For example, bytes last seen 31 s ago counts as stalled, and so does any attempt older than
    /// 600 s.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static bool stalled(long t)
    {
        // 30 s of zero inbound bytes, or 10 min in total.
        return (t - progressAt) > 30000L || (t - startedAt) > 600000L;
    }

    /// <summary>
    /// Wall-clock milliseconds; every timestamp and deadline in this class uses it.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static long now() { return mSystem.currentTimeMillis(); }

    // ---- transit art -----------------------------------------------------
    // Assets are loaded from Resources/portal/.
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static Image loadOptional(string key)
    {
        // Returns null when the asset is missing or loading throws. DontUnloadUnusedAsset keeps
        // the texture until releaseImages unloads it explicitly, and clamped wrapping stops
        // bilinear sampling from pulling in the opposite edge.
        try
        {
            Texture2D resource = Resources.Load<Texture2D>(key);
            if (resource == null) return null;
            resource.hideFlags |= HideFlags.DontUnloadUnusedAsset;
            resource.wrapMode = TextureWrapMode.Clamp;
            resource.filterMode = FilterMode.Bilinear;
            loadedTextures.Add(resource);
            return Image.FromResource(resource);
        }
        catch (System.Exception) { return null; }
    }

    /// <summary>
    /// Frames loaded before a missing one stay in loadedTextures and are unloaded later by
    /// releaseImages.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static Image[] loadFrames(string prefix, int count)
    {
        Image[] frames = new Image[count];
        for (int i = 0; i < count; i++)
        {
            frames[i] = loadOptional(prefix + i);
            // An incomplete set is dropped entirely.
            if (frames[i] == null) return null;
        }
        return frames;
    }

    /// <summary>
    /// Runs once per transfer, because releaseImages clears imagesTried; backgrounds load
    /// separately in background.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static void loadImages()
    {
        if (imagesTried) return;
        imagesTried = true;
        circleFrames = loadFrames("portal/circle_", 12);
        sparkFrames = loadFrames("portal/spark_", 6);
        imgTitleUp = loadOptional("portal/title_thang");
        imgTitleDown = loadOptional("portal/title_ha");
    }

    /// <summary>
    /// The image for the current orientation is tried first, then the other. For example, a
    /// portrait screen tries bg_port, then bg_land, and returns null if neither exists.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because the method might be a method called through reflection.")]
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static Image background(int w, int h)
    {
        bool portrait = h > w;
        for (int pass = 0; pass < 2; pass++)
        {
            if (pass == 0 ? portrait : !portrait)
            {
                if (!bgPortTried) { bgPortTried = true; imgBgPort = loadOptional("portal/bg_port"); }
                if (imgBgPort != null) return imgBgPort;
            }
            else
            {
                if (!bgLandTried) { bgLandTried = true; imgBgLand = loadOptional("portal/bg_land"); }
                if (imgBgLand != null) return imgBgLand;
            }
        }
        return null;
    }

    /// <summary>
    /// Unloads every texture recorded by loadOptional, then resets the tried flags so the next
    /// transfer loads them again.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static void releaseImages()
    {
        try
        {
            for (int i = 0; i < loadedTextures.Count; i++)
                if (loadedTextures[i] != null) Resources.UnloadAsset(loadedTextures[i]);
        }
        catch (System.Exception) { }
        loadedTextures.Clear();
        imgTitleDown = null;
        imgTitleUp = null;
        imgBgPort = null;
        imgBgLand = null;
        sparkFrames = null;
        circleFrames = null;
        // Reload on the next visit.
        bgPortTried = false;
        bgLandTried = false;
        imagesTried = false;
    }

    /// <summary>
    /// Each frame is shown for frameMs and crossfades into the next. For example, with 12 frames of
    /// 110 ms at t=1375, a=0 and f=0.5, so frame 1 is drawn over frame 0 at half alpha.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static void drawFrames(mGraphics g, Image[] frames, int frameMs, Rect target, float alpha)
    {
        // Frames follow the time since the transfer started.
        long t = now() - startedAt;
        if (t < 0) t = 0;
        int n = frames.Length;
        int a = (int)((t / frameMs) % n);
        float f = (t % frameMs) / (float)frameMs; // linear crossfade to the next frame
        g.drawImageAlpha(frames[a], target, new Rect(0f, 0f, 1f, 1f), alpha);
        g.drawImageAlpha(frames[(a + 1) % n], target, new Rect(0f, 0f, 1f, 1f), alpha * f);
    }

    /// <summary>
    /// Phase 0 stays transparent for two thirds of castMs and fades in over the rest. For example,
    /// with castMs 900 at 750 ms the alpha is 0.5; with castMs 0 the span becomes 1 ms.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static float overlayAlpha()
    {
        long t = now();
        if (phase == 0)
        {
            // Fade in over the last third of the cast time.
            int quiet = castMs * 2 / 3;
            int span = System.Math.Max(1, castMs - quiet);
            return Mathf.Clamp01((t - phaseAt - quiet) / (float)span);
        }
        if (phase == 5)
        {
            long fade = t - phaseAt - 250L;
            if (fade <= 0) return 1f;
            return 1f - Mathf.Clamp01(fade / 600f);
        }
        return 1f;
    }

    /// <summary>
    /// The return wording wins whenever triedReturn is set before arrival; phase 5 shows no text.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    static string statusText()
    {
        string to = string.IsNullOrEmpty(name) ? string.Empty : " " + name;
        if (triedReturn && phase != 5) return "Thiên môn bất ổn, đang quay về" + to + "...";
        switch (phase)
        {
            case 0: return "Trận pháp đang khởi động...";
            case 1: case 2: return "Đang mở thiên môn" + to + "...";
            case 3: return "Đang bước qua thiên môn...";
            case 4: return "Đang hội tụ thiên địa...";
            default: return string.Empty;
        }
    }

    /// <summary>
    /// Drawn over the game each frame while a transfer is active; any drawing exception is
    /// swallowed so painting never breaks the transfer.
    /// </summary>
    [OPS.Obfuscator.Attribute.NotObfuscatedCause("Because of some type skipping settings.")]
    public static void paint(mGraphics g)
    {
        if (!active) return;
        float alpha = overlayAlpha();
        // Nothing is drawn early in the cast, while the overlay is still fully transparent.
        if (alpha <= 0f) return;
        try
        {
            loadImages();
            GameCanvas.resetTrans(g);
            int w = GameCanvas.w, h = GameCanvas.h;
            bool steady = alpha >= 0.999f;
            // Low-graphics mode skips every loaded image and uses the fallback art.
            bool full = !GameCanvas.lowGraphic;
            Image bg = full ? background(w, h) : null;

            if (bg != null)
            {
                // Cover the screen without stretching the image.
                g.setColor(0, alpha);
                g.fillRect(0, 0, w, h);
                g.drawImageAlpha(bg, new Rect(0f, 0f, w, h),
                    GameBranding.CoverUV(bg.w, bg.h, w, h), alpha);
            }
            else if (steady)
            {
                // Existing art when no background image is available.
                GameCanvas.instance.paintChangeMap(g);
            }
            else
            {
                // A dark fill while the overlay is fading in or out without a background image.
                g.setColor(0x08162B, alpha);
                g.fillRect(0, 0, w, h);
            }

            if (full && sparkFrames != null)
            {
                // Spark tiles are scaled to the screen height and centred; tiles narrower than 8
                // px are skipped. For example, h=480 with 64x256 frames gives 120 px tiles, so
                // w=800 needs 8 tiles starting at x=-80.
                float side = h; // spark strip spans the full screen height
                float tileWidth = side * sparkFrames[0].w / Mathf.Max(1f, sparkFrames[0].h);
                if (tileWidth >= 8f)
                {
                    int count = (int)Mathf.Ceil(w / tileWidth) + 1;
                    float x = w / 2f - tileWidth * count / 2f;
                    for (int i = 0; i < count; i++)
                        drawFrames(g, sparkFrames, 120, new Rect(x + i * tileWidth, 0, tileWidth, side), alpha * 0.85f);
                }
            }

            int cy = h / 2;
            // The circle is 55% of the shorter screen side, centred on the screen.
            float circleSize = Mathf.Min(w, h) * 0.55f;
            bool hasCircle = full && circleFrames != null;
            if (hasCircle) drawFrames(g, circleFrames, 110,
                new Rect(w / 2f - circleSize / 2f, cy - circleSize / 2f, circleSize, circleSize), alpha * 0.95f);

            Image title = dir == 2 ? imgTitleDown : imgTitleUp;

            if (title != null)
            {
                float targetWidth = Mathf.Min(w * 0.7f, 280f);
                float targetHeight = targetWidth * title.h / Mathf.Max(1f, title.w);
                // With the circle, the title sits above it and overlaps it by a quarter of its
                // height; otherwise it sits just above the centre, never closer than 4 px to the
                // top.
                float titleY = hasCircle ? cy - circleSize / 2f - targetHeight * 0.75f : cy - targetHeight - 6f;
                titleY = Mathf.Max(4f, titleY);
                g.drawImageAlpha(title, new Rect(w / 2f - targetWidth / 2f, titleY, targetWidth, targetHeight),
                    new Rect(0f, 0f, 1f, 1f), alpha);
            }

            // Text is drawn only at full opacity, so it does not show during the fades.
            if (!steady) return;
            int textY = hasCircle ? (int)(cy + circleSize / 2f) + 6 : cy + 34;
            if (title == null)
            {
                // Text title used when the title image is missing.
                int titleY = hasCircle ? System.Math.Max(4, (int)(cy - circleSize / 2f) - 18) : cy + 20;
                mFont.tahoma_7b_yellow.drawString(g, dir == 2 ? "HẠ PHÀM" : "THĂNG THIÊN", w / 2, titleY, mFont.CENTER);
            }
            // Keeps the status line at least 16 px above the bottom edge.
            textY = System.Math.Min(textY, h - 16);
            mFont.tahoma_7_white.drawString(g, statusText(), w / 2, textY, mFont.CENTER);
        }
        catch (System.Exception) { }
    }
}
