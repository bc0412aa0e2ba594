/*
 * Drives the game scene through the helpers of the Game base class to pin down the rules behind
 * the backlog, gallery, clock, day skip, card, endings, progress nodes, popups, route reset and
 * the Patreon flag. Each test writes save files or calls a component, then reads back scene
 * objects, saved files, PlayerPrefs or the Log text. Where a rule must survive a reload, the test
 * calls Restart and expects the scene to be rebuilt from what sits in the Save folder.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The rules that those things rest on, through the same scene.</summary>
public class RuleTests : Game
{
    /// <summary>
    /// Returns, in child order, the sprite name of the first Image under each direct child of the
    /// object at path.
    /// </summary>
    static string[] Sprites(string path) => Program.Find(path).transform.Cast<Transform>()
        .Select(t => t.GetComponentInChildren<Image>().sprite.name).ToArray();

    [Fact]
    public void BacklogReplaysTextAndPhotoLinesInOrderAndLogsABadLine()
    {
        // Each backlog line is text, '#', then a tag: sp: lines become messages from the speaker,
        // the player or a pause marker, and ph: lines become photos whose sprite is named by the
        // text.
        File.WriteAllLines(Path.Combine(Save, "rachel.txt"),
            new[] { "Hi#sp:speaker", "Me#sp:mc", "Later#sp:pause", "route1_0#ph:speaker", "route0_1#ph:mc" });
        // A line with no tag must be logged as an error, and it must not stop the other backlogs
        // from loading.
        File.WriteAllLines(Path.Combine(Save, "christmas.txt"), new[] { "no tag here" });
        Restart();

        // Children come out in reverse file order, newest first: route0_1 from mc becomes McPhoto,
        // route1_0 becomes Photo, the pause becomes Time, and so on back to "Hi" as Msg.
        Assert.Equal(new[] { "McPhoto(Clone)", "Photo(Clone)", "Time(Clone)", "McMsg(Clone)", "Msg(Clone)" },
            Program.Find("rachel/Viewport/Window").transform.Cast<Transform>().Select(t => t.name));
        Assert.Equal("route1_0", Program.Find("rachel/Viewport/Window/1/Image").GetComponent<Image>().sprite.name);
        // The last line in the file is a photo, so the contact preview reads photo.png instead of
        // a message text.
        Assert.Equal("photo.png", Get<TextMeshProUGUI>("RachelContact/Last").text);
        Assert.Contains("error: Wrong backlog line:no tag here", Log.ToString());
    }

    [Fact]
    public void GalleryUnlocksEachItemOnceAndKeepsItsOrder()
    {
        var gallery = Get<GalleryManager>("Gallery");
        gallery.GetGalleryItem("route2", 0, true);
        gallery.GetGalleryItem("route2", 0, true);
        gallery.GetGalleryItem("route0", 2, true);
        gallery.GetGalleryItem("route1", 0, false);
        Assert.Equal(new[] { "route2_0", "route0_2" }, File.ReadAllLines(Path.Combine(Save, "gLog.txt")));
        // The content keeps its own order rather than the unlock order, and it also lists
        // route0_3, which these calls never unlocked.
        Assert.Equal(new[] { "route0_2", "route2_0", "route0_3" }, Sprites("Gallery/Content"));

        Restart();
        Assert.Equal(new[] { "route0_2", "route2_0", "route0_3" }, Sprites("Gallery/Content"));
    }

    [Fact]
    public void ClockWrapsAndRollsLongJumps()
    {
        var clock = Get<Clock>("CornerClock");
        var text = Get<TextMeshProUGUI>("CornerClock");
        // The time wraps at midnight: 23:59 plus 1 minute gives 00:00.
        clock.SetTime(23, 59);
        clock.ProgressTime(1);
        Assert.Equal("00:00", text.text);

        clock.SetTime(22, 50);
        // 22:50 plus 90 minutes is 24:20, which wraps to 00:20. GetTime already holds the target
        // while the text is still rolling toward it.
        clock.ProgressTime(90);
        Assert.Equal(new[] { 0, 20 }, clock.GetTime());
        Do("wait 0.5");
        Assert.NotEqual("00:20", text.text);
        Do("wait 1");
        Assert.Equal("00:20", text.text);
        // When the roll ends, the font size is back at 36.
        Assert.Equal(36, text.fontSize);

        clock.ProgressTime(60);
        Do("wait 0.3");
        // The text is part-way through the 60-minute roll and reads 01:21. Adding 30 more sets the
        // target to 01:50 without jumping the text.
        clock.ProgressTime(30);
        Assert.Equal("01:21", text.text);
        Do("wait 1.1");
        Assert.Equal("01:50", text.text);
        Assert.Equal(36, text.fontSize);
    }

    [Fact]
    public void DaySkipRollsToItsSetTimeOrADayLater()
    {
        var chats = Get<ChatManager>("Messenger");
        var clock = Get<Clock>("CornerClock");
        Do("click LockScreen", "wait");
        clock.SetTime(8, 15);
        // The time is packed as hours*100+minutes, so 2130 means 21:30.
        chats.SetDaySkip("Friday", 2130);
        Do("wait 8");
        Assert.Equal(new[] { 21, 30 }, clock.GetTime());
        Assert.True(Shows("Phone/LockScreen/Day: Friday"));
        Do("wait");
        Assert.False(Program.Find("LockScreen").activeSelf);

        // A value of 0 keeps the current clock time, here 21:30, on the next day.
        chats.SetDaySkip("Saturday", 0);
        Do("wait");
        Assert.Equal(new[] { 21, 30 }, clock.GetTime());

        chats.SetDaySkip("Sunday", 715);
        Do("wait 2", "click LockScreen", "wait");
        Assert.Equal(new[] { 7, 15 }, clock.GetTime());
        clock.SetTime(9, 0);
        chats.SetDaySkip("Monday", 0);
        Do("wait 0.5", "click LockScreen", "wait");
        Assert.Equal(new[] { 9, 0 }, clock.GetTime());
        chats.SetDaySkip("Tuesday", 0);
        // No wait is done after this click. The clock still reads 9:00, and no error may be
        // logged.
        Do("wait 2", "click LockScreen");
        Assert.Equal(new[] { 9, 0 }, clock.GetTime());
        Assert.DoesNotContain("error:", Log.ToString());
    }

    [Fact]
    public void CardPictureFollowsTheUnlockedFraction()
    {
        var card = Get<HeroineSMGCard>("RachelCard");
        // A fraction of 0 shows picture 0 and hides Next. A fraction of 0.67 or 1 shows picture 2
        // with Next visible. IterateSprite then cycles back to picture 0.
        card.SetHeroineSMGGalleryInfo("0/3", 0f);
        Assert.Equal("Rachel_smg0", Get<Image>("RachelCard/Pic").sprite.name);
        Assert.False(Program.Find("RachelCard/Next").activeSelf);
        card.SetHeroineSMGGalleryInfo("2/3", 0.67f);
        Assert.Equal("Rachel_smg2", Get<Image>("RachelCard/Pic").sprite.name);
        Assert.True(Program.Find("RachelCard/Next").activeSelf);
        card.SetHeroineSMGGalleryInfo("3/3", 1f);
        Assert.Equal("Rachel_smg2", Get<Image>("RachelCard/Pic").sprite.name);
        card.IterateSprite();
        Assert.Equal("Rachel_smg0", Get<Image>("RachelCard/Pic").sprite.name);
    }

    [Fact]
    public void EndingFollowsItsNodeAndUnlockingShowsThePopup()
    {
        var menu = Get<SMGManager>("SMG");
        // The popup names Lisa's ending at once, while the list entry still reads ??? at this
        // point.
        menu.UnlockEnding(1);
        Assert.True(Shows("Phone/PopupEnding(Clone)/Name: Lisa's ending"));
        Assert.Equal("???", Get<TextMeshProUGUI>("Endings/Lisa's ending/Name").text);

        menu.SwitchProgressNode(true, "route1.end");
        // The ending list is refreshed only here, after route1.end is turned on, so Rachel's name
        // shows and her cover hides. Without the Patreon flag, the Patreon entry reads Patreon
        // Exclusive.
        menu.SetEndingItems();
        Assert.Equal("Rachel's ending", Get<TextMeshProUGUI>("Endings/Rachel's ending/Name").text);
        Assert.False(Program.Find("Endings/Rachel's ending/Cover").activeSelf);
        Assert.Equal("Patreon Exclusive", Get<TextMeshProUGUI>("Endings/Patreon ending/Name").text);
    }

    [Fact]
    public void ProgressNodesFollowTheLog()
    {
        // The spaces around the first entry still match route2.root1. The listed route2.bonus
        // stays off and locked when the Patreon flag is not set.
        File.WriteAllLines(Path.Combine(Save, "pLog.txt"), new[] { " route2.root1 ", "route2.bonus" });
        Get<SMGManager>("SMG").SetProgressNodes();
        Assert.True(Get<ProgNode>("route2.root1").isOn);
        Assert.False(Get<ProgNode>("route1.root11").isOn);
        Assert.False(Get<ProgNode>("route2.bonus").isOn);
        Assert.True(Program.Find("route2.bonus/Lock").activeSelf);

        Get<SMGManager>("SMG").SwitchProgressNode(true, "nowhere.at.all");
        Assert.Contains("error: Progress Node not found:nowhere.at.all", Log.ToString());
    }

    [Fact]
    public void NewerPopupReplacesTheActiveOneAndAlertsWait()
    {
        ChatHandler rachel = Get<ChatHandler>("rachel");
        PopupMessage first = PopupMessage.Create(rachel, null, "Rachel", "one");
        Do("wait 0.1");
        PopupMessage second = PopupMessage.Create(rachel, null, "Rachel", "two");
        // While a popup is active, CreateAlert returns null.
        Assert.Null(PopupMessage.CreateAlert(rachel, null, "Rachel"));
        Do("wait 0.1");
        // Unity's == reports the replaced popup as destroyed.
        Assert.True(first == null);
        Assert.Same(second, ServerLocator.Instance.ActivePopup);
        Do("wait");
        Assert.True(ServerLocator.Instance.ActivePopup == null);
        Assert.NotNull(PopupMessage.CreateAlert(rachel, null, "Rachel"));
    }

    [Fact]
    public void ResetRouteForgetsOnlyThatRoute()
    {
        PlayTutorial();
        PlayToMiasPhoto();
        // After the tutorial (route0) and Mia's photo (route1), this clears only route1's key,
        // windows and mia.txt. The six operator entries remain.
        ServerLocator.Instance.Settings.ResetRoute("route1");
        Do("wait 0.1");
        Assert.False(PlayerPrefs.HasKey("route1"));
        Assert.True(PlayerPrefs.HasKey("route0"));
        Assert.Equal(0, Children("rachel/Viewport/Window"));
        Assert.Equal(0, Children("mia/Viewport/Window"));
        Assert.False(File.Exists(Path.Combine(Save, "mia.txt")));
        Assert.Equal(6, Children("operator/Viewport/Window"));
    }

    [Fact]
    public void PatreonVersionUnlocksPatreonItems()
    {
        // With this flag set, the gallery shows two locked items and the Patreon ending reads ???.
        // route2.bonus can be switched on, and Lisa's route shows the thanks message.
        ServerLocator.Instance.IsPatreonVersion = true;
        PlayTutorial();
        Do("toggle SMG", "call SMG/Gallery SetActive True", "call SMG LoadGalleryItems rachel", "call SMG SetEndingItems");
        Assert.Equal(new[] { "locked", "locked" }, Sprites("SMG/Gallery/Viewport"));
        Assert.Equal("???", Get<TextMeshProUGUI>("Endings/Patreon ending/Name").text);
        Get<SMGManager>("SMG").SwitchProgressNode(true, "route2.bonus");
        Assert.True(Get<ProgNode>("route2.bonus").isOn);
        Do("click LisaCard/Route", "click RoutePrompt/Yes", "wait");
        Assert.Equal("Thanks for your support!", Program.Find("lisa/Viewport/Window/1").GetComponent<TextMeshProUGUI>().text.Trim());
    }
}
