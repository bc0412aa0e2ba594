/*
 * Creates in code the phone hierarchy that the scripts expect. A Phone root holds the apps, the
 * chats, the home and lock screens, a full-screen overlay and the popup prefabs, and Set fills
 * each script's serialized fields by reflection. The tables Chats, Heroines and GalleryLists drive
 * the repeated parts. Their entries are reused as object, field and sprite names, so a changed
 * entry must still match every field it names. Objects that point at others are built after them,
 * and a few fields are set late for that reason.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds the scene that Unity would load from its scene file: the objects the scripts sit on,
/// made in the order they wake, with their serialized fields set before the scene loads.
/// </summary>
public static class Scene
{
    // chat name, route, contact (the story variable), contact's shown name; index 0 and 2 as the
    // tutorial expects them
    static readonly string[][] Chats =
    {
        new[] { "operator", "route0", "OperatorContact", "Operator" },
        new[] { "lisa", "route2", "LisaContact", "Lisa" },
        new[] { "rachel", "route1", "RachelContact", "Rachel" },
        new[] { "alice", "routeAlice", "AliceContact", "Alice" },
        new[] { "ashley", "routeAshley", "AshleyContact", "Ashley" },
        new[] { "mia", "route1", "MiaContact", "Mia" },
        new[] { "halloween", "routeHalloween", "HalloweenContact", "Halloween" },
        new[] { "christmas", "routeChristmas", "ChristmasContact", "Christmas" },
    };

    // heroine card, route, starting node, chart's nodes (route's contact, Patreon-locked nodes marked *)
    static readonly string[][] Heroines =
    {
        new[] { "Rachel", "route1", "RachelContact", "route1.root11", "route1.root12", "route1.end" },
        new[] { "Lisa", "route2", "LisaContact", "route2.root1", "*route2.bonus" },
        new[] { "Alice", "routeAlice", "AliceContact", "routeAlice.chat1" },
        new[] { "Halloween", "routeHalloween", "HalloweenContact", "routeHalloween.halloween1" },
        new[] { "Ashley", "routeAshley", "AshleyContact", "routeAshley.chat1" },
        new[] { "Christmas", "routeChristmas", "ChristmasContact", "routeChristmas.chat1" },
    };

    // gallery list, item count, the Patreon-only item
    static readonly (string list, int count, int patreon)[] GalleryLists =
    {
        ("route0", 4, -1), ("route1", 2, 1), ("route1A", 0, -1), ("route1B", 0, -1), ("route1C", 0, -1),
        ("route1D", 0, -1), ("route2", 1, -1), ("route2A", 0, -1), ("route2B", 0, -1), ("route2D", 0, -1),
        ("alicePrologue1", 1, -1), ("aliceChapter1", 0, -1), ("aliceChapter2", 0, -1), ("routeashley0", 1, -1),
        ("halloween0", 1, -1), ("christmas0", 1, -1), ("badend", 0, -1),
    };

    /// <summary>
    /// The order of the route stories handed to ChatManager. Each name needs a
    /// Stories/&lt;name&gt;.json beside the executable, and route1 serves both the rachel and the
    /// mia chats.
    /// </summary>
    public static readonly string[] Routes = { "route0", "route1", "route2", "routeAlice", "routeHalloween", "routeChristmas", "routeAshley" };

    /// <summary>Opens the save folder, builds the scene and loads it.</summary>
    public static void Load(string saveFolder)
    {
        // Player is reset on the save folder before anything is built, and Build finishes before
        // Player.Load runs.
        Player.Reset(saveFolder);
        Build();
        Player.Load();
    }

    static void Build()
    {
        GameObject phone = Go("Phone", null);
        ServerLocator locator = phone.AddComponent<ServerLocator>();
        locator.MainCanvas = phone.AddComponent<Canvas>();
        locator.AC = phone.AddComponent<Animator>();
        // allowSwitchOff lets every app toggle in this group be off at once. Without it, the UI
        // stub's Toggle refuses to turn off the last one that is on, so the phone could never show
        // no app.
        phone.AddComponent<ToggleGroup>().allowSwitchOff = true;

        AppAnimation cameraApp = App("Camera", phone);
        // The camera's links to its preview images and to the Messenger toggle are set further
        // down, once those objects exist.
        PhoneCamera camera = cameraApp.gameObject.AddComponent<PhoneCamera>();

        AppAnimation galleryApp = App("Gallery", phone);
        GalleryManager gallery = galleryApp.gameObject.AddComponent<GalleryManager>();
        var galleryItems = new Dictionary<string, List<GalleryItemSO>>();
        // Each entry becomes a GalleryManager field of the same name that holds count items, and a
        // patreon value of -1 marks none. For ("route1", 2, 1) that gives route1_0, which is
        // horizontal, and route1_1, which is Patreon-only.
        foreach (var (list, count, patreon) in GalleryLists)
        {
            galleryItems[list] = Enumerable.Range(0, count).Select(i => Item(list, i, i == patreon)).ToList();
            Set(gallery, list, galleryItems[list]);
        }
        // One gallery item prefab, a GalleryItem with a child Image as galleryImage, serves this
        // gallery and also the story menu's gallery, which receives it below.
        Transform galleryItemPrefab = Prefab("GalleryItem", go => Set(go.AddComponent<GalleryItem>(), "galleryImage", Img("Image", go, null)));
        Set(gallery, "giPrefab", galleryItemPrefab, "GalleryContentField", Go("Content", galleryApp.gameObject));

        GameObject audio = Go("Audio", phone);
        // Six sounds, each clip named after its sound; only clockTicking gets loop set.
        Set(audio.AddComponent<AudioManager>(), "mixerGroup", new AudioMixerGroup(), "sounds",
            new[] { "msg", "popup", "alert", "shutter", "clockTicking", "sudden" }
                .Select(s => new Sound { name = s, clip = new AudioClip(s), loop = s == "clockTicking" }).ToArray());

        locator.CornerClock = Text("CornerClock", phone, "").gameObject.AddComponent<Clock>();

        AppAnimation messenger = App("Messenger", phone);
        ChatManager chatManager = messenger.gameObject.AddComponent<ChatManager>();
        GameObject contacts = Go("Contacts", messenger.gameObject);
        var chats = new List<ChatHandler>();
        // Every contact entry is made under Contacts before any chat, so each chat below finds its
        // entry there by contact name. The Pic sprite of each entry is named after the chat.
        foreach (string[] c in Chats)
        {
            GameObject contact = Go(c[2], contacts);
            Text("Name", contact, c[3]);
            Img("Pic", contact, c[0]);
            Text("Last", contact, "");
        }
        // Every chat shares these five bubble prefabs, and their order fixes the indices used
        // below: 0 is msgPrefab, 1 mcMsgPrefab, 2 timePassedPrefab, 3 photoPrefab and 4
        // mcPhotoPrefab.
        Transform[] bubbles = { Bubble("Msg"), Bubble("McMsg"), Bubble("Time"), PhotoBubble("Photo"), PhotoBubble("McPhoto") };
        foreach (string[] c in Chats)
        {
            GameObject go = Go(c[0], phone);
            // Each chat starts at x = 700, which the start's screen listing treats as off screen,
            // so a chat shows only once something moves it in.
            go.transform.localPosition = new Vector2(700, 0);
            Set(go.AddComponent<AppAnimation>(), "HideInsteadOfDisabling", true);
            ChatHandler chat = go.AddComponent<ChatHandler>();
            chats.Add(chat);
            GameObject contact = Find(contacts, c[2]);
            Btn(contact, chat.CallFromContactList);
            GameObject viewport = Go("Viewport", go);
            ScrollRect scroll = viewport.AddComponent<ScrollRect>();
            scroll.content = (RectTransform)Go("Window", viewport).transform;
            GameObject choices = Go("Choices", go);
            // lastMessage, ContactName and ContactPic point into this chat's contact entry, so the
            // chat writes into the Messenger list. The two choice buttons pass 0 and 1 to
            // MakeChoice.
            Set(chat, "cam", camera, "chatName", c[0], "routeName", c[1], "ChatWindow", scroll.content.gameObject,
                "InputField", Btn(Text("Input", go, "Message").gameObject, chat.InputContinueCall).GetComponent<TextMeshProUGUI>(),
                "typingIndicator", Text("Typing", go, "typing...").gameObject, "ChoiceUI", choices,
                "Choice1", Btn(Text("Choice1", choices, "").gameObject, () => chat.MakeChoice(0)).GetComponent<TextMeshProUGUI>(),
                "Choice2", Btn(Text("Choice2", choices, "").gameObject, () => chat.MakeChoice(1)).GetComponent<TextMeshProUGUI>(),
                "CamButtonImage", Img("CamButton", go, "camera"), "CamShade", Img("CamShade", go, "shade"),
                "Viewport", viewport.transform, "scrlRect", scroll,
                "TopBarContactPic", Img("TopBarPic", go, null), "TopBarContactName", Text("TopBarName", go, ""),
                "MessangerAnimationComponent", messenger, "lastMessage", Find(contact, "Last").GetComponent<TextMeshProUGUI>(),
                "ContactName", Find(contact, "Name").GetComponent<TextMeshProUGUI>(), "ContactPic", Find(contact, "Pic").GetComponent<Image>(),
                "msgPrefab", bubbles[0], "mcMsgPrefab", bubbles[1], "timePassedPrefab", bubbles[2], "photoPrefab", bubbles[3], "mcPhotoPrefab", bubbles[4]);
        }
        // serializedChatList[i] and serializedContactList[i] both come from Chats[i], so the two
        // lists stay aligned. The route texts follow the order of Routes, and a missing JSON file
        // throws FileNotFoundException here.
        Set(chatManager, "serializedChatList", chats,
            "serializedContactList", Chats.Select(c => Find(contacts, c[2])).ToList(),
            "serializedRouteList", Routes.Select(r => new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Stories", r + ".json"))) { name = r }).ToList());

        Go("Backlog", phone).AddComponent<BacklogManager>();

        AppAnimation smgApp = App("SMG", phone);
        BuildStoryMenu(locator, galleryItemPrefab, smgApp);

        GameObject home = Go("Home", phone);
        locator.HPManager = home.AddComponent<HomePageManager>();
        Btn(Go("HomeButton", home), locator.HPManager.HomeButton);
        // The default wallpaper is item 3 of route0, whose sprite Item names route0_3, the same
        // name as the wallpaper image's own sprite. route0 needs at least four items, or this
        // index throws.
        Set(locator.HPManager, "AppAnimatorList", new List<AppAnimation> { messenger, galleryApp, cameraApp, smgApp },
            "WallpaperImg", Img("Wallpaper", home, "route0_3"), "DefaultWallpaper", galleryItems["route0"][3]);
        // These are set only now because the Messenger app, whose Toggle becomes chatsToggle, is
        // built after the camera.
        Set(camera, "GalleryPreview", Img("Preview", cameraApp.gameObject, null), "CameraShotImage", Img("Shot", cameraApp.gameObject, null),
            "chatsToggle", messenger.GetComponent<Toggle>());
        Btn(Go("Shoot", cameraApp.gameObject), camera.ShootCamera);

        GameObject lockScreen = Go("LockScreen", phone);
        Set(chatManager, "lockScreenGO", lockScreen);
        // The start's command runner refuses pointer commands under a CanvasGroup whose
        // blocksRaycasts is false, so this group decides whether the lock screen and its children
        // take clicks.
        lockScreen.AddComponent<CanvasGroup>();
        // The whole lock screen is a button that unlocks it. Set returns the LockScreen, so its
        // method can serve as the listener.
        Btn(lockScreen, Set(lockScreen.AddComponent<LockScreen>(), "LSClock", Text("Clock", lockScreen, ""), "Day", Text("Day", lockScreen, "")).UnlockScreen);

        // The overlay starts inactive, so its children stay out of the screen listing until it is
        // activated.
        GameObject overlay = Go("FullScreen", phone, false);
        locator.FullScreenOverlay = overlay;
        FullScreenPhoto photo = Set(overlay.AddComponent<FullScreenPhoto>(), "mainPhoto", Img("Photo", overlay, null),
            "wallpaperButton", Go("SetWallpaper", overlay).transform, "HPman", locator.HPManager);
        // Find takes back the SetWallpaper object made inside the Set call above, so that it can
        // become a button.
        Btn(Find(overlay, "SetWallpaper"), photo.SetWallpaper);
        Btn(Go("Flip", overlay), photo.FlipImage);
        Btn(Go("Close", overlay), photo.ExitFullScreen);

        locator.Settings = Go("Settings", phone).AddComponent<Settings>();
        Go("Quit", phone).AddComponent<QuitGameOnKeypress>();
        Img("HoverButton", phone, "button").gameObject.AddComponent<ButtonInteraction>();
        GameObject hint = Go("Hint", phone);
        Btn(hint, Set(hint.AddComponent<CallGenericPopup>(), "TextToPopup", "Tap a contact to chat", "LocalPositionOffset", new Vector2(0, 50)).CallPopup);

        // Five popup prefabs share one layout, a PopupMessage with Pic, Name and Text, and the
        // locator fields take them in this array's order.
        Transform[] popups = new[] { "PopupMessage", "PopupAlert", "PopupGeneric", "PopupTimeSkip", "PopupEnding" }
            .Select(name => Prefab(name, go => Set(go.AddComponent<PopupMessage>(), "Pic", Img("Pic", go, null),
                "Name", Text("Name", go, ""), "Text", Text("Text", go, "")))).ToArray();
        locator.PopupMessagePrefab = popups[0];
        locator.PopupAlertPrefab = popups[1];
        locator.PopupGenericPrefab = popups[2];
        locator.PopupTimeSkipPrefab = popups[3];
        locator.PopupEndingPrefab = popups[4];
    }

    static void BuildStoryMenu(ServerLocator locator, Transform galleryItemPrefab, AppAnimation app)
    {
        GameObject smg = app.gameObject;
        SMGManager manager = smg.AddComponent<SMGManager>();
        locator.SMGManager = manager;
        // The app stays active when closed, so opening it runs what its OnEnable runs.
        smg.GetComponent<Toggle>().onValueChanged.AddListener(on =>
        {
            // This runs only when the toggle turns on. It was added after App's own listener, so
            // ToggleMenu has already run.
            if (on) manager.OnEnableSim();
        });
        GameObject routePrompt = Go("RoutePrompt", smg, false);
        // The Yes button gets no listener here; every heroine card receives it as PromptButton.
        Button promptButton = Btn(Go("Yes", routePrompt), null);
        GameObject nodePrompt = Go("NodePrompt", smg, false);
        manager.nodeJumpPrompt = nodePrompt.AddComponent<NodeJumpPrompt>();
        Btn(Go("Confirm", nodePrompt), manager.nodeJumpPrompt.CallbackToNode);

        GameObject progress = Go("Progress", smg, false);
        GameObject progressViewport = Go("Viewport", progress);
        var nodes = new Dictionary<string, ProgNode>();
        var cards = new List<HeroineSMGCard>();
        foreach (string[] h in Heroines)
        {
            GameObject chart = Go(h[0] + "Chart", progressViewport);
            // The chart's field name is built from the card name, so Rachel needs a
            // RachelProgChart field on SMGManager.
            Set(manager, h[0] + "ProgChart", chart.transform);
            foreach (string path in h.Skip(3))
            {
                // A leading * marks a Patreon-locked node and is trimmed from the name:
                // "*route2.bonus" makes the object route2.bonus with patreonLocked true.
                GameObject go = Go(path.TrimStart('*'), chart);
                // Each node gets its own CanvasGroup, which the start's runner checks before any
                // pointer command on it.
                go.AddComponent<CanvasGroup>();
                ProgNode node = go.AddComponent<ProgNode>();
                Btn(go, node.CallPrompt);
                // nodes is keyed by the trimmed name, which is also the knotPath. chatsToSetOn
                // holds only the route's contact, RachelContact for Rachel.
                nodes[node.knotPath = go.name] = Set(node, "patreonLocked", path.StartsWith("*"), "route", h[1], "chatsToSetOn", new[] { h[2] },
                    "image", Img("Pic", go, "node"), "text", Text("Label", go, go.name), "cover", Img("Cover", go, "cover").gameObject,
                    "patreonLock", Img("Lock", go, "patreon").gameObject);
            }

            GameObject card = Go(h[0] + "Card", smg);
            HeroineSMGCard heroine = card.AddComponent<HeroineSMGCard>();
            cards.Add(heroine);
            GameObject route = Img("Route", card, "button").gameObject;
            Btn(route, heroine.RouteActivationButton);
            // h[3] is looked up unchanged, so a starting node written with * would throw
            // KeyNotFoundException. Each card gets three sprites, Rachel_smg0 to Rachel_smg2 for
            // Rachel. All the cards share the one route prompt and its Yes button.
            Set(heroine, "route", h[1], "SmgImage", Img("Pic", card, null),
                "SmgSprites", Enumerable.Range(0, 3).Select(i => new Sprite(h[0] + "_smg" + i)).ToArray(),
                "IterateSpriteButton", Btn(Text("Next", card, ">").gameObject, heroine.IterateSprite).gameObject,
                "GalleryUnlockCounter1", Text("Count1", card, ""), "GalleryUnlockCounter2", Text("Count2", card, ""),
                "routeActivationButton", route.GetComponent<Button>(), "routeActivationButtonText", Text("Label", route, ""),
                "SMGRouteStartButtonPrompt", routePrompt, "PromptButton", promptButton, "StartingNode", nodes[h[3]]);
        }

        GameObject endings = Go("Endings", smg, false);
        EndingItem Ending(string name, string node, bool patreon)
        {
            GameObject go = Go(name, endings);
            // edNode must name a node made above. Two of the endings share route2.bonus, and only
            // one of them is marked as a Patreon ending.
            return Set(go.AddComponent<EndingItem>(), "isPatreonEnding", patreon, "edNode", nodes[node],
                "EndingNameField", Text("Name", go, name), "Cover", Img("Cover", go, "cover").gameObject,
                "EndingPic", Img("Pic", go, name), "EndingBGImage", Img("Background", go, "background"),
                "PatreonMark", Text("PatreonMark", go, "Patreon").gameObject, "LockedSprite", new Sprite("locked"));
        }

        GameObject smGallery = Go("Gallery", smg, false);
        // The ending items go in as an array in this order. The progress screen's ScrollRect is
        // added to the Progress object itself, not to its Viewport.
        Set(manager, "GIlockedSprite", new Sprite("locked"), "PatreonLockSprite", new Sprite("patreon"),
            "SMGalleryViewport", Go("Viewport", smGallery).transform, "SMGalleryGO", smGallery, "EndingScreenGO", endings,
            "serializedEndingItems", new[] { Ending("Rachel's ending", "route1.end", false), Ending("Lisa's ending", "route2.bonus", false), Ending("Patreon ending", "route2.bonus", true) },
            "smgGIPrefab", galleryItemPrefab, "ProgScreenGO", progress, "ProgScreenScrollRect", progress.AddComponent<ScrollRect>(),
            "ProgScreenViewport", progressViewport.transform, "HeroineRoutePrompt", routePrompt, "HeroineCards", cards);
    }

    static GalleryItemSO Item(string list, int index, bool patreon)
    {
        GalleryItemSO item = ScriptableObject.CreateInstance<GalleryItemSO>();
        // The asset name and routeName are both the list name, and only item 0 of each list is
        // horizontal: route0 gives route0_0 horizontal and route0_1 to route0_3 not.
        item.name = item.routeName = list;
        item.itemID = index;
        item.sprite = new Sprite(list + "_" + index);
        item.isHorisontal = index == 0;
        item.patreonExclusive = patreon;
        return item;
    }

    static Transform Bubble(string name) => Prefab(name, go =>
    {
        go.AddComponent<TextMeshProUGUI>();
        go.AddComponent<ContentSizeFitterEx>().sizeMax = new Vector2(400, 1080);
    });

    static Transform PhotoBubble(string name) => Prefab(name, go => go.AddComponent<ChatPhoto>().contentImage = Img("Image", go, null));

    static Transform Prefab(string name, Action<GameObject> build)
    {
        // Prefabs are made with no parent and handed to Player once built.
        GameObject go = Go(name, null);
        build(go);
        Player.Prefab(go);
        return go.transform;
    }

    static AppAnimation App(string name, GameObject parent)
    {
        GameObject go = Go(name, parent);
        AppAnimation app = go.AddComponent<AppAnimation>();
        Toggle toggle = go.AddComponent<Toggle>();
        // The app toggles sit in the phone's group: one app open at a time, or none.
        toggle.group = parent.GetComponent<ToggleGroup>();
        // The listener fires for both on and off, and it activates the object before calling
        // ToggleMenu either way.
        toggle.onValueChanged.AddListener(on =>
        {
            go.SetActive(true);
            app.ToggleMenu();
        });
        return Set(app, "toggle", toggle, "HideInsteadOfDisabling", true);
    }

    static GameObject Go(string name, GameObject parent, bool active = true)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // worldPositionStays false keeps the new transform's local values, and a null parent
        // leaves the object at the root.
        go.transform.SetParent(parent?.transform, false);
        // An object made inactive leaves every child built under it inactive in the hierarchy too,
        // and the start's screen listing skips those children.
        go.SetActive(active);
        return go;
    }

    static GameObject Find(GameObject parent, string name)
    {
        // Only direct children are searched, and the first match wins. A miss gives null, and
        // callers use the result at once, so a wrong name throws NullReferenceException there.
        foreach (Transform child in parent.transform)
        {
            if (child.name == name) return child.gameObject;
        }
        return null;
    }

    static TextMeshProUGUI Text(string name, GameObject parent, string text)
    {
        TextMeshProUGUI t = Go(name, parent).AddComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    static Image Img(string name, GameObject parent, string sprite)
    {
        Image image = Go(name, parent).AddComponent<Image>();
        // A null sprite keeps the image out of the start's screen listing until a sprite is set.
        image.sprite = sprite == null ? null : new Sprite(sprite);
        return image;
    }

    static Button Btn(GameObject go, UnityAction onClick)
    {
        Button button = go.AddComponent<Button>();
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>Sets serialized fields by name, as the scene file would: name, value, name, value...</summary>
    static T Set<T>(T target, params object[] fields)
    {
        // Arguments come in name, value pairs; an odd count makes the last fields[i + 1] throw
        // IndexOutOfRangeException.
        for (int i = 0; i < fields.Length; i += 2)
        {
            FieldInfo field = null;
            // The search climbs the base classes and includes non-public fields. A name that no
            // class in the chain declares runs t past object to null, and then throws
            // NullReferenceException.
            for (Type t = target.GetType(); field == null; t = t.BaseType)
            {
                field = t.GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            // SetValue throws ArgumentException when the value does not fit the field's type, so a
            // List given where an array is declared fails here.
            field.SetValue(target, fields[i + 1]);
        }
        // Returning the target lets a call chain on, as in Set(...).UnlockScreen.
        return target;
    }
}
