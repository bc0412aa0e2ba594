/*
 * Runs one messenger conversation on the phone screen from an Ink story. The chat manager passes
 * each story line and its tags to ProcessLine. HandleTags turns the tags into typing delays,
 * player input prompts, photo or camera steps and game-state calls. PrintMessage or PrintPhoto
 * then place the bubble, write a backlog line and either show choices or ask the chat manager to
 * continue. Player lines wait in the input field until InputContinueCall sends them, while NextMsg
 * and SkipMessage stop pending delay coroutines and print at once; RebuildFromBacklog redraws
 * saved bubbles without touching the story, and ChatPhoto sizes photo bubbles and opens them full
 * screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using Ink.Runtime;
using System.Text.RegularExpressions;
using System;

public class ChatHandler : MonoBehaviour
{
    //refs
    GalleryManager gMan; ChatManager chMan; BacklogManager baMan;
    [SerializeField] PhoneCamera cam;
    //exposed to inspector
    [Header("You CAN NOT change chat and route name without breaking everything, leave it be!")]
    public string chatName; public string routeName;
    /// <summary>
    /// While true, HandleTags starts delays with no typing time and sends player lines without
    /// waiting for input; SkipMessage toggles it and several tags turn it off.
    /// </summary>
    public bool skipActive;
    /// <summary>
    /// While true, NextMsg and SkipMessage do nothing; it is set during choices, chat switches, day
    /// skips, endings and camera steps, and cleared again by MakeChoice, GetFromCamera or
    /// ResetChat.
    /// </summary>
    public bool SkipBlocked;
    /// <summary>
    /// Set when the chat is opened from the contact list; when false, new messages raise a popup
    /// instead of playing the message sound.
    /// </summary>
    public bool CurrentlyDisplayed;
    public GameObject ChatWindow; RectTransform _cwindowRT;
    [SerializeField] TextMeshProUGUI InputField;
    [SerializeField] GameObject typingIndicator;

    [SerializeField] GameObject ChoiceUI; bool choiceMenuIsOn;
    /// <summary>
    /// Viewport size offsets: the base one is restored after a choice, and the choice one applies
    /// while the two choice buttons are shown.
    /// </summary>
    [SerializeField] TextMeshProUGUI Choice1; [SerializeField] TextMeshProUGUI Choice2; readonly Vector2 viewportBaseSizeDelta = new Vector2(0, -143);
    readonly Vector2 viewportChoiceSizeDelta = new Vector2(0, -200);

    [SerializeField] Image CamButtonImage; [SerializeField] Image CamShade;
    [SerializeField] RectTransform Viewport;
    [SerializeField] ScrollRect scrlRect;

    Color camButtonColor;

    //refernce to chat list
    [Header("Contact info")]
    [SerializeField] Image TopBarContactPic; 
    [SerializeField]TextMeshProUGUI TopBarContactName;

    [Header("Ref from contact list")]
    [SerializeField] AppAnimation MessangerAnimationComponent;
    public AppAnimation AppAnimationReference { get; private set; }
    public TextMeshProUGUI lastMessage; 
    public TextMeshProUGUI ContactName; public Image ContactPic;

    /// <summary>
    /// typeOfInput tells InputContinueCall what the filled input field will send: 0 is a text line,
    /// 1 is a photo, and 5 is set whenever the field is cleared.
    /// </summary>
    bool inputEnabled; int typeOfInput;

    //message objects
    [Header("Prefab")]
    [SerializeField] Transform msgPrefab; [SerializeField] Transform mcMsgPrefab;
    [SerializeField] Transform timePassedPrefab;
    //photo objects
    [SerializeField] Transform photoPrefab; [SerializeField] Transform mcPhotoPrefab;
    //other objects
    Ink.Runtime.Story currentStory; string currentLine; 
    Coroutine TypingReference, SendingPhotoReference, PauseDelayReference;
    //ivk tags
    const string SPEAKER_TAG = "sp"; const string IMAGE_TAG = "ph"; const string CHAT_TAG = "chat";
    const string TUTORIAL_TAG = "tutorial"; const string CONTACT_TAG = "contact";
    const string DAYSKIP_TAG = "dayskip"; const string TIMESKIP_TAG = "timeskip";
    const string ENDING_TAG = "ending";
    const string PROGRESS_SAVE_TAG = "prog";

    /// <summary>
    /// Gallery item for the pending photo line; NextMsg and SkipMessage treat a non-null buffer as
    /// "the pending line is a photo", and PrintPhoto clears it.
    /// </summary>
    GalleryItemSO photoBuffer;
    //consts
    readonly Color UIgrey = new Color32(109,127,143,255);

    void Awake()
    {
        // Copies the contact name and picture from the contact list entry to the top bar, and
        // keeps the camera button's starting colour so GetFromCamera can restore it.
        _cwindowRT = ChatWindow.GetComponent<RectTransform>();
        AppAnimationReference = GetComponent<AppAnimation>(); 
        gMan = ServerLocator.Instance.GalleryManager;
        chMan = ServerLocator.Instance.ChatManager;
        baMan = ServerLocator.Instance.BacklogManager;
        camButtonColor = CamButtonImage.color;
        CamButtonImage.raycastTarget = false;
        CamShade.enabled = false;
        TopBarContactName.text = ContactName.text;
        TopBarContactPic.sprite = ContactPic.sprite;

        ChoiceUI.SetActive(false);
        typingIndicator.SetActive(false);
    }

    /// <summary>
    /// Opens this chat: marks it displayed, switches from the messenger list to this window, and
    /// forces the layout to be computed now rather than at the end of the frame before the chat
    /// manager resumes processing it.
    /// </summary>
    public void CallFromContactList()
    {
        CurrentlyDisplayed = true;
        transform.localPosition = Vector2.zero; MessangerAnimationComponent.EnableNoAnimation();
        //call phone animator
        AppAnimationReference.EnableAnimation();
        
        LayoutRebuilder.ForceRebuildLayoutImmediate(_cwindowRT);
        chMan.ProcesssCurrentChat(this);
    }

    // processing phase 1
    public void ProcessLine(List<string> _tags, string _currentLine, Story _currentStory, bool skipTags = false)
    {
        currentStory = _currentStory; currentLine = _currentLine;

        if (skipTags)
        {
            DisplayChoices();
        }
        else HandleTags(_tags);
    }

    /// <summary>
    /// Last step after every printed bubble: if the story offers choices, it stops skipping, blocks
    /// skip, shrinks the viewport and fills the two choice buttons; otherwise it asks the chat
    /// manager for the next line.
    /// </summary>
    void DisplayChoices()
    {
        List<Choice> currentChoices = currentStory.currentChoices;
        if (currentChoices.Count > 0)
        {
            //to avoid choices flashing when skip is on
            skipActive = false;

            choiceMenuIsOn = true;
            SkipBlocked = true;
            Viewport.sizeDelta = viewportChoiceSizeDelta;
            ChoiceUI.SetActive(true);
            Choice1.text = UnescapeUnicode(currentChoices[0].text);
            Choice2.text = UnescapeUnicode(currentChoices[1].text);
        }
        else chMan.ContinueChat();
    }

    /// <summary>
    /// Called by a choice button with its index. It hands the choice to the story, resets the input
    /// field and viewport, and clears scroll velocity before the chat manager prints the chosen
    /// line.
    /// </summary>
    public void MakeChoice(int choiceIndex)
    {
        ChoiceUI.SetActive(false);
        currentStory.ChooseChoiceIndex(choiceIndex);
        InputField.text = "Message"; InputField.color = UIgrey; typeOfInput = 5;
        inputEnabled = false; choiceMenuIsOn = false;
        SkipBlocked = false;
        Viewport.sizeDelta = viewportBaseSizeDelta;
        scrlRect.StopMovement(); scrlRect.enabled =false; scrlRect.enabled = true;

        chMan.ContinueChatAfterChoice();
    }

    /// <summary>
    /// Handles each tag "key:value" in order, so "sp:mc" gives key "sp" and value "mc"; surrounding
    /// spaces are trimmed from both.
    /// </summary>
    void HandleTags(List<string> currentTags)
    {
        //using foreach w4 method to get any type of pattern
        foreach (string tag in currentTags)
        {
            string[] splitTags = tag.Split(':');
            if (splitTags.Length != 2) Debug.LogError("Wrong tag:" + tag);
            string tagkey = splitTags[0].Trim();
            string tagValue = splitTags[1].Trim();

            switch (tagkey)
            {
                case CHAT_TAG:
                    // Returning here drops any tags left in the list, and the chat manager takes
                    // over with the other chat.
                    if (chMan.activeChat.chatName != tagValue)
                    {
                        SkipBlocked = true;
                        chMan.ChangeChat(tagValue); skipActive = false; typingIndicator.SetActive(false);
                        return; //cos 1 story = 1 chat now. you cant swap chat mid-story and expect all to work :^)
                    }
                    break;

                case SPEAKER_TAG:
                    // Player line: while skipping, it prints after 0.1 s; otherwise the text waits
                    // in the input field until the player sends it through InputContinueCall.
                    if (tagValue == "mc")
                    {
                        if (!CurrentlyDisplayed)
                            PopupMessage.CreateAlert(this, ContactPic.sprite, ContactName.text);

                        if (skipActive) TypingReference = StartCoroutine(TypingDelay(0, 0.1f, 0));
                        else
                        {
                            InputField.text = UnescapeUnicode(currentLine);
                            InputField.color = Color.white;
                            typeOfInput = 0; inputEnabled = true; //calling PrintMessage by button
                        }

                    }
                    else if (tagValue == "speaker")
                    {
                        // Other speaker: normally it waits 0.4 s, shows the typing indicator for 1
                        // s and then prints; while skipping, it prints after 0.08 s with no typing
                        // time.
                        if (skipActive) TypingReference = StartCoroutine(TypingDelay(0, 0.08f, 1));
                        else TypingReference = StartCoroutine(TypingDelay(1, 0.4f, 1));
                    }
                    else if (tagValue == "pause")
                    {
                        PauseDelayReference = StartCoroutine(PauseDelay());
                    }
                    break;

                case IMAGE_TAG:
                    // For photo tags the line text is "name_index", so "beach_3" looks up gallery
                    // item "beach" number 3.
                    string[] imageData = currentLine.Split("_");
                    photoBuffer = gMan.GetGalleryItem(imageData[0], int.Parse(imageData[1]), true);//send to someone -> only take a photo first
                    if (tagValue == "mc")
                    {
                        if (!CurrentlyDisplayed)
                            PopupMessage.CreateAlert(this, ContactPic.sprite, ContactName.text);

                        if (skipActive) SendingPhotoReference = StartCoroutine(SendPhotoDelay(0, 0.08f, 0)); 
                        else
                        {
                            InputField.text = "image.png";
                            InputField.color = Color.white; typeOfInput = 1;
                            inputEnabled = true;//calling PrintPhoto by button
                        }
                    }
                    else if (tagValue == "speaker")
                    {
                        if (skipActive) SendingPhotoReference = StartCoroutine(SendPhotoDelay(0, 0.1f, 1));
                        else SendingPhotoReference = StartCoroutine(SendPhotoDelay(1, 0.4f, 1));
                    }
                    else if (tagValue == "photo")
                    {
                        // Photo the player must take: the camera is set up with the target sprite
                        // and skip stays blocked until GetFromCamera fills the input field.
                        if (!CurrentlyDisplayed)
                            PopupMessage.CreateAlert(this, ContactPic.sprite, ContactName.text);

                        if (skipActive)
                            SendingPhotoReference = StartCoroutine(SendPhotoDelay(0, 0.1f, 0));
                        else
                        {
                            cam.SetupCamera(photoBuffer.sprite, this);
                            CamButtonImage.raycastTarget = true;
                            CamButtonImage.color = Color.white;
                            SkipBlocked = true;
                            CamShade.enabled = true;
                        }
                    }
                    break;

                case DAYSKIP_TAG:
                    SkipBlocked = true;
                    int shifttime = 0;
                    // The value is "day" or "day_shift", so "d2_3" calls SetDaySkip("d2", 3) and a
                    // value without an underscore uses a shift of 0.
                    if (tagValue.Contains("_"))
                    {
                        string[] args = tagValue.Split("_");
                        shifttime = int.Parse(args[1]);
                        chMan.SetDaySkip(args[0], shifttime);
                    }
                    else
                    {
                        chMan.SetDaySkip(tagValue, shifttime);
                    }
                    skipActive = false;//to avoid skipping into the first msg
                    break;

                case TIMESKIP_TAG:
                    // The value is a number of minutes for the corner clock to advance.
                    ServerLocator.Instance.CornerClock.ProgressTime(int.Parse(tagValue));
                    break;

                case PROGRESS_SAVE_TAG:
                    // Writes the story's current stitch as a progress line to the backlog and
                    // switches that progress node on.
                    string stich = chMan.GetCurrentStitch();
                    baMan.WriteProgressNodeLine(stich);
                    ServerLocator.Instance.SMGManager.SwitchProgressNode(true, stich);
                    break;

                case CONTACT_TAG:
                    // "clear" hides every contact and empties this chat's saved log; otherwise
                    // "name_flag" sets one contact, so "x_1" shows contact x and "x_0" hides it.
                    if (tagValue == "clear")
                    {
                        chMan.SetAllContact(false);
                        ServerLocator.Instance.BacklogManager.ClearChatLog(this);
                    }
                    else
                    {
                        string[] args = tagValue.Split("_");
                        chMan.SetContact(int.Parse(args[1]) != 0, args[0]);
                    }
                    break;

                case ENDING_TAG:
                    skipActive = false; SkipBlocked = true;
                    ServerLocator.Instance.SMGManager.UnlockEnding(int.Parse(tagValue));
                    break;

                case TUTORIAL_TAG:
                    if (tagValue == "setup")
                    {
                        PlayerPrefs.SetInt(TUTORIAL_TAG, 1);
                    }
                    else if (tagValue == "finish")
                    {
                        // Finishing the tutorial swaps the visible contacts, stores route1 as the
                        // current route, then records the six listed stitches in the backlog,
                        // switches them on and sets the ending items.
                        chMan.SetContact(false, 0); chMan.SetContact(true,2);//2 is school f2f
                        PlayerPrefs.SetInt(TUTORIAL_TAG, 0);
                        chMan.ChangeRoute("route1");
                        PlayerPrefs.SetString("currentRoute", "route1");

                        //unlocking all other stuff

                        string stitch1 = "route1.root11"; string stitch2 = "route2.root1";
                        string stitch3 = "routeAlice.chat1"; string stitch4 = "routeHalloween.halloween1";
                        string stitch5 = "routeChristmas.chat1"; string stitch6 = "routeAshley.chat1";

                        baMan.WriteProgressNodeLine(stitch1);
                        baMan.WriteProgressNodeLine(stitch2);
                        baMan.WriteProgressNodeLine(stitch3);
                        baMan.WriteProgressNodeLine(stitch4);
                        baMan.WriteProgressNodeLine(stitch5);
                        baMan.WriteProgressNodeLine(stitch6);

                        ServerLocator.Instance.SMGManager.SwitchProgressNode(true, stitch1);
                        ServerLocator.Instance.SMGManager.SwitchProgressNode(true, stitch2);
                        ServerLocator.Instance.SMGManager.SwitchProgressNode(true, stitch3);
                        ServerLocator.Instance.SMGManager.SwitchProgressNode(true, stitch4);
                        ServerLocator.Instance.SMGManager.SwitchProgressNode(true, stitch5);
                        ServerLocator.Instance.SMGManager.SwitchProgressNode(true, stitch6);

                        ServerLocator.Instance.SMGManager.SetEndingItems();
                    }
                    break;
            };

        }
    }

    /// <summary>
    /// Puts the input field back to its grey "Message" placeholder and disables sending.
    /// </summary>
    public void ClearInput()
    {
        InputField.text = "Message"; InputField.color = UIgrey;
        typeOfInput = 5;
        inputEnabled = false;
    }

    public void InputContinueCall()
    {
        if (inputEnabled)
        {
            // The type is copied first because ClearInput overwrites typeOfInput with 5.
            int memory = typeOfInput;
            ClearInput();
            if (memory == 0) PrintMessage(0);
            else if (memory == 1) PrintPhoto(0);

            else Debug.LogError("wrong input type");
        }
    }

    /// <summary>
    /// Speaker IDs: 0 is the player, 1 is the other speaker, 2 is a time-passed marker. The backlog
    /// entry is the trimmed line plus the tag, so "hi" from the player is stored as "hi#sp:mc", the
    /// form RebuildFromBacklog parses.
    /// </summary>
    void PrintMessage(int _speakerID)
    {
        Transform chatPrefab;
        //for backlog to capture the speaker ID
        string backlogSpeaker; string backlogLine = currentLine.Trim();

        if (_speakerID == 0) { chatPrefab = mcMsgPrefab; backlogSpeaker = "#sp:mc"; }
        else if (_speakerID == 1) { chatPrefab = msgPrefab; backlogSpeaker = "#sp:speaker"; }
        else if (_speakerID == 2) { chatPrefab = timePassedPrefab; backlogSpeaker = "#sp:pause"; }
        else { chatPrefab = null; backlogSpeaker = null; Debug.LogError("wrong speaker ID"); }

        lastMessage.text = UnescapeUnicode(currentLine);
        Transform msg = Instantiate(chatPrefab, Vector3.zero, Quaternion.identity);
        msg.GetComponentInChildren<TextMeshProUGUI>().text = UnescapeUnicode(currentLine);
        // Each new bubble becomes the window's first child.
        msg.SetParent(ChatWindow.transform, false); msg.SetAsFirstSibling();

        // Time-passed markers never play a sound or raise a popup.
        if (CurrentlyDisplayed && _speakerID != 2)
        {
            ServerLocator.Instance.AudioManager.Play("msg", 1);
        }
        else
        {
            if (_speakerID != 2)
                PopupMessage.Create(this, ContactPic.sprite, ContactName.text, UnescapeUnicode(currentLine));
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(_cwindowRT);
        // Player bubbles and time-passed markers also rebuild their own layout at once.
        if (_speakerID == 0 || _speakerID == 2) LayoutRebuilder.ForceRebuildLayoutImmediate(msg.GetComponent<RectTransform>());

        baMan.WriteBacklogLine(chatName, backlogLine+backlogSpeaker);
        //dis-play choices
        DisplayChoices();
    }

    /// <summary>
    /// Photo version of PrintMessage, with speaker 0 for the player and 1 for the other speaker;
    /// the backlog entry is the "name_index" line plus "#ph:mc" or "#ph:speaker".
    /// </summary>
    void PrintPhoto(int _speakerID)
    {
        Transform chatPrefab;
        string backlogSpeaker, backlogLine = currentLine.Trim();

        if (_speakerID == 0) { chatPrefab = mcPhotoPrefab; backlogSpeaker = "#ph:mc"; }
        else if (_speakerID == 1) { chatPrefab = photoPrefab; backlogSpeaker = "#ph:speaker"; }
        else {chatPrefab = null; backlogSpeaker = null; Debug.LogError("wrong speaker ID");
        }

        if (photoBuffer == null) Debug.LogError("no photo to print");

        lastMessage.text = "photo.png";
        Transform msg = Instantiate(chatPrefab, Vector3.zero, Quaternion.identity);
        msg.GetComponent<ChatPhoto>().SetChatPhoto(photoBuffer);
        msg.SetParent(ChatWindow.transform, false); msg.SetAsFirstSibling();

        if (CurrentlyDisplayed)
        {
            ServerLocator.Instance.AudioManager.Play("msg", 1);
        }
        else PopupMessage.Create(this, ContactPic.sprite, ContactName.text, "photo.png");
        
        LayoutRebuilder.ForceRebuildLayoutImmediate(_cwindowRT);
        // Clearing the buffer makes NextMsg and SkipMessage treat the next pending line as text
        // again.
        photoBuffer = null;

        baMan.WriteBacklogLine(chatName, backlogLine + backlogSpeaker);

        DisplayChoices();
    }

    /// <summary>
    /// Fast-forward for the current chat: a filled input field is sent, otherwise the pending
    /// typing or photo delay is stopped and the line is printed at once as the other speaker's.
    /// </summary>
    public void NextMsg()
    {
        if (chMan.activeChat == this && !SkipBlocked && currentStory.canContinue)
        {
            if (inputEnabled)
            {
                InputContinueCall();
                return;
            }
            typingIndicator.SetActive(false);
            // A null buffer means the pending line is text; a photo line has filled the buffer in
            // HandleTags.
            if (photoBuffer == null)
            {
                if (TypingReference != null)
                {
                    StopCoroutine(TypingReference);
                    PrintMessage(1);
                }
            }
            else
            {
                if (SendingPhotoReference != null)
                {
                    StopCoroutine(SendingPhotoReference);
                    PrintPhoto(1);
                }
            }
        }
    }
    /// <summary>
    /// Toggles skipping. Turning it on prints the pending line at once, as the player's line if the
    /// input field was waiting and as the other speaker's otherwise; later lines then use the short
    /// skip delays in HandleTags.
    /// </summary>
    public void SkipMessage()
    {
        if (skipActive)
        {
            skipActive = false;
        }
        else
        {
            if (chMan.activeChat == this && !SkipBlocked && !choiceMenuIsOn && currentStory.canContinue)
            {
                int _typeID = 1;
                // Read before ClearInput, which sets inputEnabled to false.
                if (inputEnabled) _typeID = 0;
                skipActive = true; ClearInput(); typingIndicator.SetActive(false);
                //mimic the logic during start of the message
                if (photoBuffer == null)
                {
                    if (TypingReference != null)
                        StopCoroutine(TypingReference);
                    PrintMessage(_typeID);
                }
                else
                {
                    if (SendingPhotoReference != null)
                        StopCoroutine(SendingPhotoReference);
                    PrintPhoto(_typeID);
                }

            }
        }
    }
    #region BACKLOG REBUILDING
    /// <summary>
    /// Parses a line written by PrintMessage or PrintPhoto, "text#key:value", so "beach_3#ph:mc"
    /// redraws a player photo; keys other than sp and ph draw nothing.
    /// </summary>
    public void RebuildFromBacklog(string _backlogLine)
    {
        string[] splitBacklogLine = _backlogLine.Split("#");

        if (splitBacklogLine.Length != 2) 
            Debug.LogError("Wrong backlog line:" + _backlogLine);

        string textLine = splitBacklogLine[0];
        string[] splitTags = splitBacklogLine[1].Split(":");
        if (splitTags.Length != 2)
            Debug.LogError("Wrong backlog tag:" + splitBacklogLine[1]);

        string tagkey = splitTags[0];
        string tagValue = splitTags[1];

        if (tagkey == SPEAKER_TAG)
        {
            PrintMessageFromBacklog(textLine, tagValue);
        }
        else if (tagkey == IMAGE_TAG)
        {
          PrintPhotoFromBacklog(textLine, tagValue);
        }
    }

    /// <summary>
    /// Redraws a saved text bubble without sound, popup, backlog write or story step.
    /// </summary>
    void PrintMessageFromBacklog(string _message, string _speaker)
    {
        Transform chatPrefab;

        if (_speaker == "mc") { chatPrefab = mcMsgPrefab; }
        else if (_speaker == "speaker") { chatPrefab = msgPrefab; }
        else if (_speaker == "pause") { chatPrefab = timePassedPrefab; }
        else { chatPrefab = null; Debug.LogError("wrong speaker ID (backlog)"); }

        lastMessage.text = UnescapeUnicode(_message);
        Transform msg = Instantiate(chatPrefab, Vector3.zero, Quaternion.identity);
        msg.GetComponentInChildren<TextMeshProUGUI>().text = UnescapeUnicode(_message);
        msg.SetParent(ChatWindow.transform, false); msg.SetAsFirstSibling();
    }

    /// <summary>
    /// Redraws a saved photo from its "name_index" text, looking up the gallery item with false as
    /// the third argument.
    /// </summary>
    void PrintPhotoFromBacklog(string _photourl, string _speaker)
    {
        Transform chatPrefab;

        if (_speaker == "mc") { chatPrefab = mcPhotoPrefab; }
        else if (_speaker == "speaker") { chatPrefab = photoPrefab; }
        else { chatPrefab = null; Debug.LogError("wrong speaker ID (backlog photo)"); }
        string[] photoArgs = _photourl.Split("_");
        GalleryItemSO so = gMan.GetGalleryItem(photoArgs[0], int.Parse(photoArgs[1]), false);

        lastMessage.text = "photo.png";
        Transform msg = Instantiate(chatPrefab, Vector3.zero, Quaternion.identity);
        msg.GetComponent<ChatPhoto>().SetChatPhoto(so);
        msg.SetParent(ChatWindow.transform, false); msg.SetAsFirstSibling();
    }
    #endregion

    /// <summary>
    /// Called once the player has taken the requested photo: it restores the camera button, fills
    /// the input field with the photo and lifts the skip block set by the photo tag.
    /// </summary>
    public void GetFromCamera()
    {
        CamButtonImage.color = camButtonColor;
        CamButtonImage.raycastTarget = false;
        CamShade.enabled = false;

        InputField.text = "image.png"; InputField.color = Color.white; typeOfInput = 1;
        inputEnabled = true;//calling PrintPhoto by button
        SkipBlocked = false;
    }

    #region DELAYS
    IEnumerator TypingDelay(float waitInSeconds, float waitBeforeTyping, int speakerID)
    {
        yield return new WaitForSeconds(waitBeforeTyping);
        typingIndicator.SetActive(true);
        yield return new WaitForSeconds(waitInSeconds);
        typingIndicator.SetActive(false);
        PrintMessage(speakerID);
    }

    /// <summary>
    /// Started by the "pause" speaker tag; it prints a time-passed marker after 0.1 s.
    /// </summary>
    IEnumerator PauseDelay()
    {
        yield return new WaitForSeconds(0.1f);
        typingIndicator.SetActive(false);
        PrintMessage(2);
    }

    /// <summary>
    /// Same timing as TypingDelay, but it ends by printing the buffered photo.
    /// </summary>
    IEnumerator SendPhotoDelay(float waitInSeconds, float waitBeforeTyping, int speakerID)
    {
        yield return new WaitForSeconds(waitBeforeTyping);
        typingIndicator.SetActive(true);
        yield return new WaitForSeconds(waitInSeconds);
        typingIndicator.SetActive(false);
        PrintPhoto(speakerID);
    }
    #endregion
    #region REGEX - UNICODE ESCAPES
    string UnescapeUnicode(string text)
    {
        text = new Regex(@"(?<!\\)(?:\\u[0-9a-fA-F]{4}|\\U[0-9a-fA-F]{8})").Replace(text, (Match match) =>
            !match.Value.StartsWith(@"\U") ?
                char.ConvertFromUtf32(int.Parse(match.Value.Replace(@"\u", ""), System.Globalization.NumberStyles.HexNumber)) :
                char.ConvertFromUtf32(int.Parse(match.Value.Replace(@"\U", ""), System.Globalization.NumberStyles.HexNumber)));
        return text;
    }
    #endregion

    /// <summary>
    /// Prints the chosen choice text as the player's line.
    /// </summary>
    public void PrintCallAfterChoice(string _cLine)
    {
        currentLine = _cLine;
        PrintMessage(0);
    }

    /// <summary>
    /// Returns the chat to its idle state and stops any pending delay coroutines, so no delayed
    /// print lands after the reset.
    /// </summary>
    public void ResetChat()
    {
        SkipBlocked = false;
        skipActive = false;
        ClearInput();
        ChoiceUI.SetActive(false);
        choiceMenuIsOn = false;
        Viewport.sizeDelta = viewportBaseSizeDelta;
        typingIndicator.SetActive(false);
        lastMessage.text = "";
        if (TypingReference != null) StopCoroutine(TypingReference);
        if (SendingPhotoReference != null) StopCoroutine(SendingPhotoReference);
        if (PauseDelayReference != null) StopCoroutine(PauseDelayReference);
        photoBuffer = null;
    }
}


public class ChatPhoto : MonoBehaviour
{
    GalleryItemSO giso;
    public Image contentImage;
    [SerializeField]RectTransform bubble;

    /// <summary>
    /// Landscape items get a 500x300 frame with a 400x300 bubble and image; other items keep the
    /// prefab sizes.
    /// </summary>
    public void SetChatPhoto(GalleryItemSO _so)
    {
        giso = _so;
        if (_so.isHorisontal) 
        { 
            GetComponent<RectTransform>().sizeDelta = new Vector2(500, 300);
            if(bubble!=null)
            {
                bubble.sizeDelta = new Vector2(400, 300);
            }
            contentImage.rectTransform.sizeDelta = new Vector2(400, 300);
        }
        contentImage.sprite = _so.sprite;
    }

    /// <summary>
    /// Shows the shared full-screen overlay with this bubble's stored gallery item.
    /// </summary>
    public void GoFullScreen()
    {
        ServerLocator.Instance.FullScreenOverlay.SetActive(true);
        ServerLocator.Instance.FullScreenOverlay.GetComponent<FullScreenPhoto>().GetPhoto(giso);
    }
}
