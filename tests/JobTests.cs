/*
 * Plays the game through the Game base class's typed commands, with one scenario per test, and
 * checks the screen text, the object tree, PlayerPrefs and the files the game writes to the save
 * folder. xUnit builds a new test-class instance for each test, so every test starts from a fresh
 * save folder and a fresh Program.Start. Tests that need a later story state first replay the
 * tutorial, and often the route up to the photo request, through PlayTutorial and PlayToMiasPhoto.
 * Assertions read three outputs: Shows matches a line of Program.Screen, Children counts child
 * transforms such as chat bubbles, and Log holds the console, where the Unity stub prints sounds,
 * opened URLs and errors. Many tests end with NoErrors, which fails on any logged error line,
 * including exceptions that the player loop caught and logged.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>One test for each thing the game does, played from the start as the player plays it.</summary>
public class JobTests : Game
{
    /// <summary>
    /// Restart calls Program.Start again on the same save folder, so every check after it must be
    /// rebuilt from what the first run saved rather than from objects that are still in memory.
    /// </summary>
    [Fact]
    public void StartsLockedAndResumesWhereItWasLeft()
    {
        Assert.True(Shows("Phone/LockScreen/Clock: 01 : 01"));
        Do("click LockScreen", "wait");
        Assert.False(Program.Find("LockScreen").activeSelf);
        Assert.True(Shows("Phone/Home/Wallpaper: [route0_3]"));

        PlayTutorial();
        PlayToMiasPhoto();
        // Content/0 is the first gallery item, which the gallery test shows to be route0_1, so the
        // wallpaper checked after Restart should read route0_1 rather than the starting route0_3.
        Do("toggle Gallery", "call Gallery/Content/0 GoFullScreen", "click FullScreen/SetWallpaper");
        Restart();

        Assert.True(Shows("Phone/LockScreen/Clock: 01 : 01"));
        // The counts are the bubbles that the played story left: 6 in the operator chat, 7 in the
        // rachel chat and 3 photos in the gallery, all read back after the restart.
        Assert.Equal(6, Children("operator/Viewport/Window"));
        Assert.Equal(7, Children("rachel/Viewport/Window"));
        Assert.Equal(3, Children("Gallery/Content"));
        Assert.True(Get<ProgNode>("route1.root11").isOn);
        Assert.True(Shows("Phone/Home/Wallpaper: [route0_1]"));
        Do("click LockScreen", "toggle Messenger", "click MiaContact");
        // Opening the mia chat after the restart must show route0_1 in Camera/Shot, the same
        // picture that was set as the wallpaper.
        Assert.Equal("route0_1", Get<Image>("Camera/Shot").sprite.name);
        NoErrors();
    }

    [Fact]
    public void TutorialIntroducesTheOperatorAndHandsOverToRoute1()
    {
        Do("click LockScreen", "toggle Messenger", "wait");
        Assert.True(Shows("Phone/Messenger/Contacts/OperatorContact/Name: Operator"));
        // Half a second in, only the typing indicator shows and the window is still empty; after
        // one more second the first line has become a bubble.
        Do("click OperatorContact", "wait 0.5");
        Assert.True(Shows("Phone/operator/Typing: typing..."));
        Assert.Equal(0, Children("operator/Viewport/Window"));
        Do("wait 1");
        Assert.True(Shows("Phone/operator/Viewport/Window/Msg(Clone): Welcome to the agency, new recruit."));
        Do("wait");
        Assert.True(Shows("Phone/operator/Input: Got it."));
        Do("click operator/Input", "wait");
        Assert.True(Shows("Phone/operator/Viewport/Window/McMsg(Clone): Got it."));
        Assert.True(Shows("Phone/operator/Choices/Choice2: Not yet."));
        Do("click operator/Choices/Choice2", "wait");
        Assert.True(Shows("Phone/operator/Viewport/Window/McMsg(Clone): Not yet."));
        Assert.True(Shows("Phone/Messenger/Contacts/RachelContact/Name: Rachel"));
        // Once the tutorial's last choice is made, the Rachel contact shows and the Operator
        // contact no longer does.
        Assert.False(Shows("Phone/Messenger/Contacts/OperatorContact/Name: Operator"));
        Assert.Equal("route1", PlayerPrefs.GetString("currentRoute"));
        Assert.Equal("rachel", Get<ChatManager>("Messenger").activeChat.chatName);
        Assert.True(Program.Find("mia").activeSelf);
        // These six nodes, spread over several routes, must all be switched on by the end of the
        // tutorial.
        Assert.All(new[] { "route1.root11", "route2.root1", "routeAlice.chat1", "routeHalloween.halloween1", "routeChristmas.chat1", "routeAshley.chat1" },
            node => Assert.True(Get<ProgNode>(node).isOn));
        NoErrors();
    }

    [Fact]
    public void HeroineRoutePlaysEveryKindOfLine()
    {
        PlayTutorial();
        PlayToMiasPhoto();
        Assert.True(Shows("Phone/rachel/Viewport/Window/Photo(Clone)/Image: [route1_0]"));
        Assert.True(Shows("Phone/rachel/Viewport/Window/McMsg(Clone): Sure."));
        Assert.True(Program.Find("MiaContact").activeSelf);
        // GetChild(1) is read both before and after the photo is sent, so the same slot first
        // holds the time-skip text and then the player's photo bubble.
        Assert.Equal("An hour later", Program.Find("mia/Viewport/Window").transform.GetChild(1).GetComponent<TextMeshProUGUI>().text.Trim());
        Do("toggle Camera", "click Camera/Shoot", "click mia/Input", "wait");
        Assert.Equal("McPhoto(Clone)", Program.Find("mia/Viewport/Window").transform.GetChild(1).name);
        Assert.False(Program.Find("MiaContact").activeSelf);
        Assert.True(Get<ProgNode>("route1.root12").isOn);
        // Two clicks on the input send the route's last lines, which reach route1.end, after which
        // the chat window holds one bubble.
        Do("click rachel/Input", "click rachel/Input", "wait");
        Assert.True(Get<ProgNode>("route1.end").isOn);
        Assert.Equal("Rachel's ending", Get<TextMeshProUGUI>("Endings/Rachel's ending/Name").text);
        Assert.False(Program.Find("RachelContact").activeSelf);
        Assert.Equal(1, Children("rachel/Viewport/Window"));
        // After the ending, rachel.txt holds exactly this one line, so any change to the save
        // format of chat lines must change this expected text.
        Assert.Equal(new[] { "Starting over.#sp:speaker" }, File.ReadAllLines(Path.Combine(Save, "rachel.txt")));
        NoErrors();
    }

    [Fact]
    public void TapPrintsThePendingLineAndSkipRunsToTheChoice()
    {
        // NextMsg is called directly, without any wait, so the first operator line must show
        // straight away.
        Do("click LockScreen", "toggle Messenger", "click OperatorContact", "call operator NextMsg");
        Assert.True(Shows("Phone/operator/Viewport/Window/Msg(Clone): Welcome to the agency, new recruit."));
        Do("call operator SkipMessage", "wait 1");
        Assert.True(Shows("Phone/operator/Viewport/Window/McMsg(Clone): Got it."));
        Assert.True(Shows("Phone/operator/Choices/Choice1: Ready!"));
        Assert.False(Get<ChatHandler>("operator").skipActive);

        // Two SkipMessage calls in a row on the rachel chat must still leave skip mode off.
        Do("click operator/Choices/Choice1", "wait", "click RachelContact", "call rachel SkipMessage", "call rachel SkipMessage");
        Assert.False(Get<ChatHandler>("rachel").skipActive);
    }

    [Fact]
    public void MessagesInClosedChatsRaisePopups()
    {
        // The four-second wait after the tutorial's last choice lets the first rachel message
        // arrive while that chat is closed, which brings up a popup.
        Do("click LockScreen", "toggle Messenger", "click OperatorContact", "wait", "click operator/Input", "wait",
            "click operator/Choices/Choice1", "wait 4");
        Assert.True(Shows("Phone/PopupMessage(Clone)/Text: Hey, it's Rachel from school."));
        // Clicking the popup must open the rachel chat and remove the popup itself.
        Do("call PopupMessage(Clone) OnClick", "wait");
        Assert.True(Get<ChatHandler>("rachel").CurrentlyDisplayed);
        Assert.Null(Program.Find("PopupMessage(Clone)"));

        Do("click HomeButton", "wait", "click rachel/Input", "wait 1.5");
        // Further messages must leave exactly one child of Phone whose name starts with Popup, so
        // popups are replaced rather than piled up.
        Assert.Single(Program.Find("Phone").transform.Cast<Transform>(), t => t.name.StartsWith("Popup"));
        Do("wait", "click rachel/Choices/Choice1", "wait", "toggle Camera", "click Camera/Shoot", "click mia/Input", "wait 5", "click LockScreen");
        Assert.True(Shows("Phone/PopupAlert(Clone)/Name: Contact Rachel"));

        // Two tenths of a second after the Hint click, the popup text's alpha is already below 1,
        // and after a further wait no popup is left under Hint.
        Do("wait", "click Hint", "wait 0.2");
        Assert.True(Get<TextMeshProUGUI>("Hint/PopupGeneric(Clone)/Text").color.a < 1);
        Do("wait");
        Assert.Equal(0, Children("Hint"));
    }

    [Fact]
    public void ClockMovesAndDaySkipPausesTheStory()
    {
        PlayTutorial();
        // After the tutorial the corner clock reads 01:02, and once the rachel exchange and the
        // four-second wait are done it reads 02:04.
        Assert.Equal("01:02", Get<TextMeshProUGUI>("CornerClock").text);
        Do("click RachelContact", "click rachel/Input", "wait", "click rachel/Choices/Choice1", "wait 4");
        Assert.Equal("02:04", Get<TextMeshProUGUI>("CornerClock").text);
        Do("wait", "toggle Camera", "click Camera/Shoot", "click mia/Input", "wait 3");
        Assert.True(Program.Find("LockScreen").activeSelf);
        // After the mia photo and a three-second wait the phone is locked again, and the lock
        // clock has moved past 02:04.
        Assert.NotEqual("02:04", Get<TextMeshProUGUI>("LockScreen/Clock").text.Replace(" ", ""));
        // The bubble count is taken while the phone is locked and checked again three seconds
        // later, so no message may arrive until the phone is unlocked.
        int bubbles = Children("rachel/Viewport/Window");
        Do("wait 3");
        Assert.Equal(bubbles, Children("rachel/Viewport/Window"));
        Do("click LockScreen", "wait 2");
        Assert.False(Program.Find("LockScreen").activeSelf);
        Assert.True(Shows("Phone/rachel/Input: Morning! Here's me at the beach."));
    }

    [Fact]
    public void CameraShotGoesOutAsThePlayersPhoto()
    {
        PlayTutorial();
        PlayToMiasPhoto();
        // CamShade is enabled while the chat waits for a photo; the shot switches the Messenger
        // toggle back on and puts image.png in the input field.
        Assert.True(Get<Image>("mia/CamShade").enabled);
        Do("toggle Camera", "click Camera/Shoot");
        Assert.True(Get<Toggle>("Messenger").isOn);
        Assert.False(Get<Toggle>("Camera").isOn);
        Assert.Equal("image.png", Get<TextMeshProUGUI>("mia/Input").text);
        Do("click mia/Input");
        Assert.Equal("route0_1", Program.Find("mia/Viewport/Window").transform.GetChild(0).GetComponentInChildren<Image>().sprite.name);
    }

    [Fact]
    public void GalleryUnlocksPhotosAndSetsTheWallpaper()
    {
        PlayTutorial();
        PlayToMiasPhoto();
        Do("toggle Gallery", "wait");
        // The gallery lists three photos while gLog.txt holds only two, and in a different order,
        // so both the screen order and the file order are fixed here.
        Assert.Equal(new[] { "route0_1", "route1_0", "route0_3" },
            Program.Find("Gallery/Content").transform.Cast<Transform>().Select(t => t.GetComponentInChildren<Image>().sprite.name));
        Assert.Equal(new[] { "route1_0", "route0_1" }, File.ReadAllLines(Path.Combine(Save, "gLog.txt")));
        Do("call Gallery/Content/1 GoFullScreen", "click FullScreen/Flip");
        Assert.True(Shows("Phone/FullScreen/Photo: [route1_0]"));
        // Flip turns the full-screen photo by 90 degrees, which the Quaternion stub keeps as
        // eulerAngles.z.
        Assert.Equal(90, Get<Image>("FullScreen/Photo").rectTransform.localRotation.eulerAngles.z);
        Do("click FullScreen/SetWallpaper", "click FullScreen/Close");
        Assert.False(Program.Find("FullScreen").activeSelf);
        Assert.True(Shows("Phone/Home/Wallpaper: [route1_0]"));
        // ResetWallpaper brings back route0_3, the wallpaper that a new game starts with.
        Do("call Home ResetWallpaper");
        Assert.True(Shows("Phone/Home/Wallpaper: [route0_3]"));
    }

    [Fact]
    public void StoryMenuShowsCardsChartsAndJumpsToANode()
    {
        PlayTutorial();
        PlayToMiasPhoto();
        Do("toggle SMG", "wait");
        // The Rachel card starts at picture 1 of 2 (Rachel_smg1), and Next moves it on to
        // Rachel_smg0.
        Assert.True(Shows("Phone/SMG/RachelCard/Count1: 1/2"));
        Assert.True(Shows("Phone/SMG/RachelCard/Pic: [Rachel_smg1]"));
        Do("click RachelCard/Next");
        Assert.True(Shows("Phone/SMG/RachelCard/Pic: [Rachel_smg0]"));
        Assert.True(Shows("Phone/SMG/RachelCard/Route/Label: Current assignment"));

        // Confirming the Lisa card's route makes route2 the current route and leaves 3 bubbles in
        // the lisa chat.
        Do("click LisaCard/Route", "click RoutePrompt/Yes", "wait");
        Assert.Equal("route2", PlayerPrefs.GetString("currentRoute"));
        Assert.Equal(3, Children("lisa/Viewport/Window"));
        Do("toggle SMG", "click RachelCard/Route", "click RoutePrompt/Yes");
        Assert.Equal("Switch assignment", Get<TextMeshProUGUI>("RachelCard/Route/Label").text);
        Assert.Equal("route1", PlayerPrefs.GetString("currentRoute"));
        Assert.True(Shows("Phone/PopupAlert(Clone)/Name: Contact Mia"));

        // In the chart, route1.root11 has been reached and is uncovered, while route1.root12 has
        // not and keeps its cover.
        Do("call SMG/Progress SetActive True", "call SMG SetProgressionChartMenuForHeroine RachelChart");
        Assert.False(Program.Find("route1.root11/Cover").activeSelf);
        Assert.True(Program.Find("route1.root12/Cover").activeSelf);
        // Confirming the still-covered root12 and then calling SetSaveState on route2.bonus closes
        // the prompt without changing the current route.
        Do("click route1.root12", "click NodePrompt/Confirm", "call route2.bonus SetSaveState", "wait");
        Assert.False(Program.Find("NodePrompt").activeSelf);
        Assert.Equal("route1", PlayerPrefs.GetString("currentRoute"));
        // Jumping back to root11 rewinds both chats: rachel goes down to 1 bubble and mia to none.
        Do("click route1.root11", "click NodePrompt/Confirm", "wait");
        Assert.Equal("route1", PlayerPrefs.GetString("currentRoute"));
        Assert.Equal(1, Children("rachel/Viewport/Window"));
        Assert.Equal(0, Children("mia/Viewport/Window"));
        // Jumping to root11 from the Alice route, after the Alice chat has been opened, must again
        // leave rachel with 1 bubble and its opening line in the input.
        Do("click AliceCard/Route", "click RoutePrompt/Yes", "toggle Messenger", "click AliceContact", "toggle SMG",
            "call SMG/Progress SetActive True", "click route1.root11", "click NodePrompt/Confirm", "wait");
        Assert.Equal(1, Children("rachel/Viewport/Window"));
        Assert.Equal("Hi Rachel!", Get<TextMeshProUGUI>("rachel/Input").text.Trim());

        // The seasonal calls show their own cards and hide the heroine cards.
        Do("call SMG OnHALLOWEENSim");
        Assert.True(Program.Find("HalloweenCard").activeSelf);
        Assert.False(Program.Find("RachelCard").activeSelf);
        Do("call SMG OnCHRMSSim");
        Assert.True(Program.Find("ChristmasCard").activeSelf);
        Do("call SMG/Endings SetActive True");
        // An ending that has not been reached shows ??? in place of its name.
        Assert.Equal("???", Get<TextMeshProUGUI>("Endings/Lisa's ending/Name").text);
        NoErrors();
    }

    [Fact]
    public void SettingsClearLogsAndSetTheVolume()
    {
        PlayTutorial();
        // UpdateVolume 0.25 must reach the message sound, which the AudioSource stub prints
        // together with its volume.
        Do("call Audio UpdateVolume 0.25", "click RachelContact", "click rachel/Input");
        Assert.Contains("sound: msg at volume 0.25", Log.ToString());
        // The short wait lets the cleared state show: no operator bubbles, no operator.txt, an
        // empty gallery and route1.root11 switched off.
        Do("call Backlog ClearAllChatBacklogs", "call Backlog ClearGalleryLog", "call Backlog ClearProgressLog", "wait 0.1");
        Assert.Equal(0, Children("operator/Viewport/Window"));
        Assert.False(File.Exists(Path.Combine(Save, "operator.txt")));
        Assert.Equal(0, Children("Gallery/Content"));
        Assert.False(Get<ProgNode>("route1.root11").isOn);
    }

    [Fact]
    public void AppsOpenCloseAndHandBackToTheirMenu()
    {
        Do("click LockScreen", "toggle Gallery", "wait");
        // An open app sits at scale 1 and at x 0, and a closed one is moved to x 700.
        Assert.Equal(1, Program.Find("Gallery").transform.localScale.x);
        Assert.Equal(0, Program.Find("Gallery").transform.localPosition.x);
        // CallbackFromMenu SMG followed by ToggleOffWithCallback closes the gallery and turns the
        // SMG toggle on in its place.
        Do("call Gallery CallbackFromMenu SMG", "call Gallery ToggleOffWithCallback", "wait");
        Assert.True(Get<Toggle>("SMG").isOn);
        Assert.False(Get<Toggle>("Gallery").isOn);
        Assert.Equal(700, Program.Find("Gallery").transform.localPosition.x);
        // The home button must move every open app, the chat included, back to x 700.
        Do("toggle Messenger", "click OperatorContact", "click HomeButton", "wait");
        Assert.All(new[] { "Messenger", "SMG", "operator" }, app => Assert.Equal(700, Program.Find(app).transform.localPosition.x));
        Do("call Home OpenURL https://example.org");
        Assert.Contains("open url: https://example.org", Log.ToString());
    }

    [Fact]
    public void SoundsPlayAtTheSetVolumeAndTheTickingFades()
    {
        Do("call Audio UpdateVolume 0.5", "call Audio Play clockTicking 0.5");
        // The printed volume is the product of the two: 0.5 × 0.5 = 0.25.
        Assert.Contains("sound: clockTicking at volume 0.25", Log.ToString());
        // A quarter second after StopPlayingSound the ticking must still be playing, and it must
        // be stopped only after the further wait.
        Do("call Audio StopPlayingSound clockTicking 0.1", "wait 0.25");
        Assert.DoesNotContain("sound stopped: clockTicking", Log.ToString());
        Do("wait");
        Assert.Contains("sound stopped: clockTicking", Log.ToString());
    }

    [Fact]
    public void EscapeQuitsHoverColoursAndBubblesAreClamped()
    {
        Do("hover HoverButton");
        Assert.Equal(Color.green, Get<Image>("HoverButton").color);
        Do("leave HoverButton");
        Assert.Equal(Color.white, Get<Image>("HoverButton").color);

        Do("click LockScreen", "toggle Messenger", "click OperatorContact", "wait 1.5");
        var bubble = (RectTransform)Program.Find("operator/Viewport/Window").transform.GetChild(0);
        // The first operator bubble's width must come out at exactly 400.
        Assert.Equal(400, bubble.sizeDelta.x);

        // The key command presses Escape for one frame, which must set Player.quit.
        Do("key Escape");
        Assert.True(Player.quit);
    }

    [Fact]
    public void PatreonItemsStayLockedInThisVersion()
    {
        PlayTutorial();
        Do("toggle SMG", "call SMG/Endings SetActive True", "call SMG/Progress SetActive True",
            "call SMG SetProgressionChartMenuForHeroine LisaChart");
        // The locked items must show their lock in every place they appear: the endings list, the
        // chart node and the gallery item.
        Assert.True(Shows("Phone/SMG/Endings/Patreon ending/Name: Patreon Exclusive"));
        Assert.True(Shows("Phone/SMG/Progress/Viewport/LisaChart/route2.bonus/Lock: [patreon]"));
        Do("call SMG/Gallery SetActive True", "call SMG LoadGalleryItems rachel");
        Assert.True(Shows("Phone/SMG/Gallery/Viewport/GalleryItem(Clone)/Image: [patreon]"));
        Do("click LisaCard/Route", "click RoutePrompt/Yes", "wait");
        // Starting the Lisa route still gives a normal chat, whose second child is the opening
        // line.
        Assert.Equal("See you in class.", Program.Find("lisa/Viewport/Window").transform.GetChild(1).GetComponent<TextMeshProUGUI>().text.Trim());
    }
}
