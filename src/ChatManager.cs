/*
 * Drives the phone-chat story: each route is a compiled Ink story held as a TextAsset, and one
 * route at a time is loaded into currentStory, with its progress saved as JSON in PlayerPrefs
 * under the route's name. Loading a route follows one order: build the Story, restore or choose a
 * path, read the "chat" tag to pick activeChat, enable that route's chats, then print through
 * RepeatChat or ContinueChat. ContinueChat, ContinueChatAfterChoice and RepeatChat share a pause
 * flag: while a day skip runs they record themselves instead of running, and ReleaseStoryPause
 * replays the recorded call. Contacts are shown or hidden from boolean story variables that share
 * the contact objects' names.
 */
using System.Collections.Generic;
using Ink.Runtime;
using UnityEngine;

public class ChatManager : MonoBehaviour
{
    /// <summary>
    /// Set only by SetDaySkip and cleared only by ReleaseStoryPause; while true, the three printing
    /// methods defer themselves.
    /// </summary>
    private bool pauseStoryExecution;

    private delegate void StoreStoryCallDelegate();

    /// <summary>
    /// Holds a single deferred call, so if several printing calls arrive during one pause, only the
    /// last one is kept and replayed.
    /// </summary>
    private StoreStoryCallDelegate StoreStoryCall;

    [SerializeField]
    private GameObject lockScreenGO;

    private LockScreen lockScreen;

    [SerializeField]
    private List<TextAsset> serializedRouteList;

    /// <summary>
    /// Keyed by asset name, which must match the route name used as the PlayerPrefs save key and,
    /// for new routes, the Ink knot name.
    /// </summary>
    private Dictionary<string, TextAsset> routeDictionary;

    [SerializeField]
    private List<ChatHandler> serializedChatList;

    private Dictionary<string, ChatHandler> chatDictionary;

    [SerializeField]
    private List<GameObject> serializedContactList;

    /// <summary>
    /// Keyed by GameObject name; SetContactsFromCurrentStory also reads each name as a boolean Ink
    /// variable.
    /// </summary>
    private Dictionary<string, GameObject> contactDictionary;

    private TextAsset CurrentStoryJSON;

    private Story currentStory;

    public string currentActiveRoute { get; private set; }

    private Clock cornerClock;
    /// <summary>
    /// Counts printing calls and is never reset; ProgressClock advances the clock on every fifth
    /// call.
    /// </summary>
    private int ClockCounter = 0;

    public ChatHandler activeChat { get; private set; }

    public List<ChatHandler> GetChatList()
    {
        return serializedChatList;
    }

    private void Awake()
    {
        lockScreen = lockScreenGO.GetComponent<LockScreen>();
        cornerClock = ServerLocator.Instance.CornerClock;
        FillDictionaries();
    }

    private void Start()
    {
        SetContactList();
    }

    private void Update() { }

    /// <summary>
    /// Rebuilds the contact list at startup by restoring the saved route. The story is then dropped
    /// again, so no route stays loaded when it returns.
    /// </summary>
    public void SetContactList(bool callPopup = false)
    {
        //DISABLE ALL CONTACTS
        foreach (GameObject c in serializedContactList)
        {
            c.SetActive(false);
        }

        // A missing key is treated as 1, which sends a first run to the operator-only branch
        // below.
        if (!PlayerPrefs.HasKey("tutorial"))
        {
            PlayerPrefs.SetInt("tutorial", 1);
        }

        // With the flag at 0, the branch restores whichever route "currentRoute" names, but only
        // if that route also has a saved state.
        if (PlayerPrefs.GetInt("tutorial") == 0)
        {
            TutorialSkipFailsafe();

            if (PlayerPrefs.HasKey("currentRoute"))
            {
                string lastRoute = PlayerPrefs.GetString("currentRoute");

                if (PlayerPrefs.HasKey(lastRoute))
                {
                    // Set the players last route
                    currentActiveRoute = lastRoute;
                    CurrentStoryJSON = routeDictionary[currentActiveRoute];
                    currentStory = new Story(CurrentStoryJSON.text);
                    string savedState = PlayerPrefs.GetString(currentActiveRoute);
                    currentStory.state.LoadJson(savedState);

                    string chatName = GetChatTagFromCurrentLine();
                    activeChat = FindChatByName(chatName);

                    ReloadChatsForCurrentStory();
                    SetContactsFromCurrentStory();
                    if (callPopup)
                    {
                        // The popup reads activeChat directly, so a failed chat lookup (null)
                        // would reach here.
                        PopupMessage.CreateAlert(
                            activeChat,
                            activeChat.ContactPic.sprite,
                            activeChat.ContactName.text
                        );
                    }
                }
            }
        }
        else
        {
            // In this branch only the operator contact is enabled, and "route0" is restored only
            // if it already has a save.
            SetContact(true, "OperatorContact");
            if (PlayerPrefs.HasKey("route0"))
            {
                currentActiveRoute = "route0";
                CurrentStoryJSON = routeDictionary[currentActiveRoute];
                currentStory = new Story(CurrentStoryJSON.text);
                string savedState = PlayerPrefs.GetString(currentActiveRoute);
                currentStory.state.LoadJson(savedState);

                string chatName = GetChatTagFromCurrentLine();
                activeChat = FindChatByName(chatName);

                ReloadChatsForCurrentStory();
                SetContactsFromCurrentStory();
            }
        }

        // Clearing currentActiveRoute to "" means the first ProcesssCurrentChat call always
        // differs and triggers ChangeRoute, unless a chat's routeName is itself "".
        CurrentStoryJSON = null;
        currentStory = null;
        currentActiveRoute = "";
    }

    // we need to set the prog logs when the user skip the tutorial chats
    private void TutorialSkipFailsafe()
    {
        // Writes the same six stitch paths to the backlog and marks them in SMGManager. It runs on
        // every SetContactList call in the flag-0 branch, not just once.
        string route1Stitch = "route1.root11";
        string route2Stitch = "route2.root1";
        string routeAliceStitch = "routeAlice.chat1";
        string routeHalloweenStitch = "routeHalloween.halloween1";
        string routeChristmasStitch = "routeChristmas.chat1";
        string routeAshleyStitch = "routeAshley.chat1";

        //write progress logs (rtPaths)
        ServerLocator.Instance.BacklogManager.WriteProgressNodeLine(route1Stitch);
        ServerLocator.Instance.BacklogManager.WriteProgressNodeLine(route2Stitch);
        ServerLocator.Instance.BacklogManager.WriteProgressNodeLine(routeAliceStitch);
        ServerLocator.Instance.BacklogManager.WriteProgressNodeLine(routeHalloweenStitch);
        ServerLocator.Instance.BacklogManager.WriteProgressNodeLine(routeChristmasStitch);
        ServerLocator.Instance.BacklogManager.WriteProgressNodeLine(routeAshleyStitch);

        ServerLocator.Instance.SMGManager.SwitchProgressNode(true, route1Stitch);
        ServerLocator.Instance.SMGManager.SwitchProgressNode(true, route2Stitch);
        ServerLocator.Instance.SMGManager.SwitchProgressNode(true, routeAliceStitch);
        ServerLocator.Instance.SMGManager.SwitchProgressNode(true, routeHalloweenStitch);
        ServerLocator.Instance.SMGManager.SwitchProgressNode(true, routeChristmasStitch);
        ServerLocator.Instance.SMGManager.SwitchProgressNode(true, routeAshleyStitch);
    }

    /// <summary>
    /// Uses a temporary Story, so the loaded currentStory is untouched. A route counts as ended
    /// only when it cannot continue and offers no choices.
    /// </summary>
    public bool CheckIfStoryEnded(string routeName)
    {
        //check if route completed
        Story tempStory = new Story(routeDictionary[routeName].text);

        // GetString returns "" for a missing key, so a route never saved reports false. An unknown
        // routeName throws from the dictionary indexer before this line.
        string savedState = PlayerPrefs.GetString(routeName);
        //if no save state return false
        if (string.IsNullOrEmpty(savedState))
        {
            return false;
        }
        tempStory.state.LoadJson(savedState);

        return !tempStory.canContinue && tempStory.currentChoices.Count == 0;
    }

    /// <summary>
    /// Jumps a route to an arbitrary path and then forces the named contact variables to true.
    /// Example: contacts {"X"} sets story variable X = true, and SetContactsFromCurrentStory then
    /// shows contact object X.
    /// </summary>
    public void LoadSaveState(string route, string path, string[] contacts)
    {
        if (activeChat != null)
        {
            activeChat.ResetChat();
        }
        // set the last route
        PlayerPrefs.SetString("currentRoute", route);

        // Set the players last route
        currentActiveRoute = route;
        CurrentStoryJSON = routeDictionary[currentActiveRoute];
        currentStory = new Story(CurrentStoryJSON.text);

        //load the last knot
        EnterDialogue(path, false);

        string chatName = GetChatTagFromCurrentLine();
        activeChat = FindChatByName(chatName);

        //set unlocked contacts
        foreach (string c in contacts) //contacts = Alice, Ashley...
        {
            // A contact with no matching story variable stops the whole method here, so chats are
            // not reloaded, nothing is saved and no line is printed.
            if (currentStory.variablesState[c] == null)
            {
                Debug.LogError("contact variable doesnt exist:" + c);
                return;
            }
            currentStory.variablesState[c] = true;
        }

        ReloadChatsForCurrentStory();
        SetContactsFromCurrentStory();

        //save progress
        string savedState = currentStory.state.ToJson();
        // Saves before ContinueChat so the save holds the jumped-to path even if printing is
        // deferred by a pause.
        PlayerPrefs.SetString(currentActiveRoute, savedState);
        ContinueChat();
    }

    /// <summary>
    /// Index into the inspector list order, not into the dictionary.
    /// </summary>
    public void SetContact(bool on, int contactID)
    {
        serializedContactList[contactID].SetActive(on);
    }

    public void SetContact(bool on, string contactName)
    {
        contactDictionary[contactName].SetActive(on);
    }

    public void SetAllContact(bool on)
    {
        foreach (GameObject c in serializedContactList)
        {
            c.SetActive(on);
        }
    }

    /// <summary>
    /// The contact list is taken from contactDictionary, so a contact with no story variable of
    /// that name is hidden. A variable that exists but is not a bool would fail the cast.
    /// </summary>
    private void SetContactsFromCurrentStory()
    {
        // Enable the contacts unlocked in the story, disable the rest
        foreach (string c in contactDictionary.Keys)
        {
            if (currentStory.variablesState[c] != null && (bool)currentStory.variablesState[c])
            {
                SetContact(true, c);
            }
            else
            {
                SetContact(false, c);
            }
        }
    }

    /// <summary>
    /// ChoosePathString only moves the story pointer; nothing is printed unless continueChat is
    /// true.
    /// </summary>
    public void EnterDialogue(string knot, bool continueChat = false)
    {
        currentStory.ChoosePathString(knot);
        if (continueChat)
        {
            ContinueChat();
        }
    }

    private void ExitChat()
    {
    }

    /// <summary>
    /// Advances the story by one line, saves the new state under the route name, then hands the
    /// text and tags to activeChat. When the story cannot continue it only calls ExitChat.
    /// </summary>
    public void ContinueChat()
    {
        if (pauseStoryExecution)
        {
            // The lambda re-enters this method after the pause is released, so the clock also
            // counts the call once it actually runs.
            StoreStoryCall = () => ContinueChat();
            return;
        }
        ProgressClock();

        if (currentStory.canContinue)
        {
            string text = currentStory.Continue();
            List<string> tags = currentStory.currentTags;
            // The state is saved before ProcessLine, so the stored progress already includes this
            // line when the chat displays it.
            string stateJson = currentStory.state.ToJson();
            PlayerPrefs.SetString(currentActiveRoute, stateJson);
            activeChat.ProcessLine(tags, text, currentStory);
        }
        else
        {
            ExitChat();
        }
    }

    /// <summary>
    /// Same as ContinueChat, but tags are ignored and the text goes to PrintCallAfterChoice. When
    /// the story cannot continue, nothing happens.
    /// </summary>
    public void ContinueChatAfterChoice()
    {
        if (pauseStoryExecution)
        {
            StoreStoryCall = () => ContinueChatAfterChoice();
            return;
        }
        ProgressClock();

        if (currentStory.canContinue)
        {
            string text = currentStory.Continue();
            string stateJson = currentStory.state.ToJson();
            PlayerPrefs.SetString(currentActiveRoute, stateJson);
            activeChat.PrintCallAfterChoice(text);
        }
    }

    /// <summary>
    /// Reprints without advancing the story: it reuses currentText and currentTags from the last
    /// Continue, so the saved state does not change.
    /// </summary>
    public void RepeatChat()
    {
        if (pauseStoryExecution)
        {
            StoreStoryCall = () => RepeatChat();
            return;
        }

        ProgressClock();

        // When choices are pending and the chat's last message already equals this text (ignoring
        // surrounding whitespace), the extra true argument reprints only the choices, so the text
        // is not shown twice.
        string text = currentStory.currentText;
        List<string> tags = currentStory.currentTags;

        //if there's a choice and it was already displayed
        if (
            currentStory.currentChoices.Count > 0
            && activeChat.lastMessage.text.Trim() == text.Trim()
        )
        {
            //reprint choice options
            activeChat.ProcessLine(tags, text, currentStory, true);
        }
        else
        {
            //reprint last message
            activeChat.ProcessLine(tags, text, currentStory);
        }
    }

    /// <summary>
    /// Cuts the story position to its first two dot-separated parts. Example: "route1.root11.3"
    /// becomes "route1.root11". The path must have at least two parts.
    /// </summary>
    public string GetCurrentStitch()
    {
        string currentPath;
        //if story is at the start of the knot
        if (currentStory.state.currentPathString != null)
        {
            currentPath = currentStory.state.currentPathString;
        }
        else
        {
            // At a choice point the state has no current path, so the first choice's source path
            // stands in as the position.
            currentPath = currentStory.currentChoices[0].sourcePath;
        }

        string[] pathSplit = currentPath.Split(".");
        currentPath = pathSplit[0] + "." + pathSplit[1];

        return currentPath;
    }

    /// <summary>
    /// Returns the value of the "chat" tag at the current stitch. Example: tag "chat: X" returns
    /// "X". A missing tag, or more than one, returns an error text instead of a chat name.
    /// </summary>
    private string GetChatTagFromCurrentLine()
    {
        string chatName = "";
        bool hasTag = false;

        //the current stitch may not have any content to print, we need to look in the first content
        string currentPath = GetCurrentStitch();
        //look for the chat tag at the path currently pointed by the story
        List<string> tags = currentStory.TagsForContentAtPath(currentPath);
        foreach (string tag in tags)
        {
            string[] splitTag = tag.Split(':');
            if (splitTag.Length != 2)
            {
                Debug.LogError("Wrong tag:" + tag);
            }

            string tagKey = splitTag[0].Trim();
            string tagValue = splitTag[1].Trim();

            // A second "chat" tag first sets the error text and then is overwritten by the next
            // check, so the last tag's value is returned.
            if (hasTag && tagKey == "chat")
            {
                chatName = "more that one chat found";
                Debug.LogError(chatName);
            }
            if (tagKey == "chat")
            {
                chatName = tagValue;
                hasTag = true;
            }
        }
        if (!hasTag)
        {
            chatName = "Chat tag not found";
            Debug.LogError(chatName);
        }

        return chatName;
    }

    /// <summary>
    /// Linear search of the inspector list by chatName. It returns null when nothing matches, and
    /// every caller then uses activeChat without checking.
    /// </summary>
    public ChatHandler FindChatByName(string _name)
    {
        foreach (ChatHandler c in serializedChatList)
        {
            if (c.chatName == _name)
            {
                return c;
            }
        }

        Debug.LogError("chat tag and chat name don't match (" + _name + ")");
        return null;
    }

    /// <summary>
    /// Chats currently on screen are left active, and all others are hidden before this route's
    /// chats are enabled.
    /// </summary>
    private void ReloadChatsForCurrentStory()
    {
        //disable all chats except for the main chat
        foreach (ChatHandler c in serializedChatList)
        {
            if (!c.CurrentlyDisplayed)
            {
                c.gameObject.SetActive(false);
            }
        }

        //get the chats for the current story tag
        foreach (string tag in currentStory.globalTags)
        {
            // The global tag "chats: X, Y" gives the key "chats" and the value "X, Y", which then
            // enables chats X and Y. Each listed name must match a chat, or the .gameObject access
            // throws.
            string[] splitTag = tag.Split(':');
            if (splitTag.Length != 2)
            {
                Debug.LogError("Wrong tag:" + tag);
            }

            string tagKey = splitTag[0].Trim();
            string tagValue = splitTag[1].Trim();

            if (tagKey == "chats")
            {
                foreach (string c in tagValue.Split(","))
                {
                    FindChatByName(c.Trim()).gameObject.SetActive(true);
                }
            }
        }

        // Copies the ServerLocator version flag into the story after each route load, so story
        // logic can branch on it.
        currentStory.variablesState["PatreonMode"] = ServerLocator.Instance.IsPatreonVersion;
    }

    public void HideActiveChat()
    {
        foreach (ChatHandler c in serializedChatList)
        {
            //if currentchat is active
            if (c.CurrentlyDisplayed)
            {
                c.AppAnimationReference.DisableAnimation();
            }
        }
    }

    /// <summary>
    /// Only switches story when the chat belongs to another route, so reopening a chat from the
    /// loaded route keeps the current story and its position.
    /// </summary>
    public void ProcesssCurrentChat(ChatHandler _chat)
    {
        if (currentActiveRoute != _chat.routeName)
        {
            ChangeRoute(_chat.routeName);
        }
    }

    /// <summary>
    /// Unblocks skipping on the newly selected chat and reprints its last line without advancing
    /// the story.
    /// </summary>
    public void ChangeChat(string _chat)
    {
        activeChat = FindChatByName(_chat);
        activeChat.SkipBlocked = false;
        RepeatChat();
    }

    /// <summary>
    /// Restores the route from its saved JSON if one exists; otherwise the route starts from its
    /// knot. Either way it ends by reprinting through RepeatChat.
    /// </summary>
    public void ChangeRoute(string _routeName)
    {
        if (activeChat != null)
        {
            activeChat.ResetChat();
        }
        if (PlayerPrefs.HasKey(_routeName))
        {
            // change the story of route
            currentActiveRoute = _routeName;
            CurrentStoryJSON = routeDictionary[currentActiveRoute];
            currentStory = new Story(CurrentStoryJSON.text);
            string savedState = PlayerPrefs.GetString(currentActiveRoute);
            currentStory.state.LoadJson(savedState);

            // SET ACTIVE CHAT
            string chatName = GetChatTagFromCurrentLine();
            activeChat = FindChatByName(chatName);

            // ENABLE CHATS AND RECALL FUNCTION
            ReloadChatsForCurrentStory();
            RepeatChat();
        }
        else
        {
            StartNewRoute(_routeName);
        }
    }

    /// <summary>
    /// A new route must have a knot with the same name as the route. The first line is continued
    /// once so RepeatChat has text and tags to print.
    /// </summary>
    private void StartNewRoute(string _routeName)
    {
        currentActiveRoute = _routeName;
        CurrentStoryJSON = routeDictionary[currentActiveRoute];
        //start new story
        currentStory = new Story(CurrentStoryJSON.text);
        currentStory.ChoosePathString(_routeName);
        if (currentStory.canContinue)
        {
            currentStory.Continue();
        }

        // SET ACTIVE CHAT
        string chatName = GetChatTagFromCurrentLine();
        activeChat = FindChatByName(chatName);

        //save progress
        string savedState = currentStory.state.ToJson();
        // Saving here means a later ChangeRoute to this route takes the restore branch instead of
        // starting over.
        PlayerPrefs.SetString(currentActiveRoute, savedState);

        // ENABLE CHATS AND RECALL FUNCTION
        ReloadChatsForCurrentStory();
        RepeatChat();
    }

    /// <summary>
    /// Clears the flag before replaying the stored call; otherwise the replayed method would see
    /// the pause and store itself again.
    /// </summary>
    public void ReleaseStoryPause()
    {
        pauseStoryExecution = false;

        if (StoreStoryCall != null)
        {
            StoreStoryCall();
        }
        StoreStoryCall = null;

        //in case the time skip freeze the app
        if (activeChat != null)
        {
            activeChat.SkipBlocked = false;
        }
    }

    /// <summary>
    /// Pauses story printing and starts the lock screen's day skip. This method does not release
    /// the pause; ReleaseStoryPause must be called afterwards.
    /// </summary>
    public void SetDaySkip(string day = "Sunday", int setTime = 0)
    {
        pauseStoryExecution = true;
        lockScreenGO.SetActive(true);
        lockScreen.SkipDay(setTime, day);
    }

    /// <summary>
    /// Example: calls 1 to 4 do nothing, call 5 advances the corner clock by one step, then calls
    /// 10, 15 and so on.
    /// </summary>
    private void ProgressClock()
    {
        ClockCounter++;
        //progress time every 5 chats
        if (ClockCounter % 5 == 0)
        {
            cornerClock.ProgressTime(1);
        }
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so route asset names, chat names and contact
    /// object names must each be unique.
    /// </summary>
    private void FillDictionaries()
    {
        routeDictionary = new Dictionary<string, TextAsset>();
        chatDictionary = new Dictionary<string, ChatHandler>();
        contactDictionary = new Dictionary<string, GameObject>();

        foreach (TextAsset r in serializedRouteList)
        {
            routeDictionary.Add(r.name, r);
        }

        foreach (ChatHandler c in serializedChatList)
        {
            chatDictionary.Add(c.chatName, c);
        }

        foreach (GameObject c in serializedContactList)
        {
            contactDictionary.Add(c.name, c);
        }
    }
}
