/*
 * Saves chat history, gallery unlocks and story progress as plain text files in the persistent
 * data folder, one line appended per event, and replays them at startup. Awake builds the paths
 * and fetches the chat list and gallery manager from the service locator. It then rebuilds the
 * gallery and each chat line by line, so those managers must already be registered when it runs.
 * Each chat gets its own file named after chatName, while gallery and progress use fixed files.
 * The Clear methods delete files and reset the matching in-memory state.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using UnityEngine.UI;

public class BacklogManager : MonoBehaviour
{
    string backlogPath;
    string galleryFilePath;
    string progressFilePath;
    List<ChatHandler> ChatList;
    GalleryManager gMan;

    void Awake()
    {
        backlogPath = Application.persistentDataPath + "/";
        galleryFilePath = backlogPath + "gLog.txt";
        progressFilePath = backlogPath + "pLog.txt";
        ChatList = ServerLocator.Instance.ChatManager.GetChatList();
        gMan = ServerLocator.Instance.GalleryManager;
        FillGalleryFromBacklogs();
        FillChatsFromBacklogs();
    }

    /// <summary>
    /// The file is created on the first write and appended to afterwards, so each call adds exactly
    /// one line; the chat name becomes part of the file name.
    /// </summary>
    public void WriteBacklogLine(string _chatName, string _text)
    {
        string fullPath = backlogPath + _chatName + ".txt";
        if (!File.Exists(fullPath))
        {
            using (StreamWriter sw = File.CreateText(fullPath))
            {
                sw.WriteLine(_text);
            }
        }
        else
        {
            using (StreamWriter sw = File.AppendText(fullPath))
            {
                sw.WriteLine(_text);
            }
        }
    }

    public void WriteGalleryLogLine(string routeID) {
        if (!File.Exists(galleryFilePath))
        {
            using (StreamWriter sw = File.CreateText(galleryFilePath))
            {
                sw.WriteLine(routeID);
            }
        }
        else
        {
            using (StreamWriter sw = File.AppendText(galleryFilePath))
            {
                sw.WriteLine(routeID);
            }
        }
    }

    public void WriteProgressNodeLine(string ID) {
        if (!File.Exists(progressFilePath))
        {
            using (StreamWriter sw = File.CreateText(progressFilePath))
            {
                sw.WriteLine(ID);
            }
        }
        else
        {
            using (StreamWriter sw = File.AppendText(progressFilePath))
            {
                sw.WriteLine(ID);
            }
        }
    }

    /// <summary>
    /// Resets the gallery first so replay starts from empty, passes each line with its zero-based
    /// position (0, 1, 2...), and calls LoadGallery even when no log file exists.
    /// </summary>
    private void FillGalleryFromBacklogs()
    {
        gMan.GalleryReset();
        if (File.Exists(galleryFilePath))
        {
            var ItemsLoaded = 0;
            using (StreamReader sr = File.OpenText(galleryFilePath))
            {
                string s = "";
                while ((s = sr.ReadLine()) != null)
                {
                    gMan.GRebuildFromBacklog(s, ItemsLoaded);
                    ItemsLoaded += 1;
                }
            }
        }
        gMan.LoadGallery();
    }

    private void FillChatsFromBacklogs()
    {
        foreach (ChatHandler chat in ChatList)
        {
            string fullPath = backlogPath + chat.chatName + ".txt";
            if (File.Exists(fullPath))
            {
                using (StreamReader sr = File.OpenText(fullPath))
                {
                    string s = "";
                    while ((s = sr.ReadLine()) != null)
                    {
                        chat.RebuildFromBacklog(s);
                    }
                }
                // Layout is recalculated once after all of a chat's lines are added, not once per
                // line.
                LayoutRebuilder.ForceRebuildLayoutImmediate(chat.ChatWindow.GetComponent<RectTransform>());
            }
        }
    }

    /// <summary>
    /// Returns null rather than an empty array when nothing has been logged yet, so callers must
    /// check for null.
    /// </summary>
    public string[] GetProgressLog() {
        if (!File.Exists(progressFilePath))
        {
            return null;
        }
        return File.ReadAllLines(progressFilePath);
    }

    public void ClearAllChatBacklogs() 
    {
        foreach (ChatHandler chat in ChatList)
        {
            ClearChatLog(chat);
        }
    }

    public void ClearGalleryLog() {
        File.Delete(galleryFilePath);
        gMan.GalleryReset();
    }

    public void ClearProgressLog() {
        File.Delete(progressFilePath);
        ServerLocator.Instance.SMGManager.SetProgressNodes(); //reset all SMG Progress nodes too
    }

    /// <summary>
    /// When the chat has no log file this returns early and leaves its window untouched; otherwise
    /// it deletes the file, destroys the window's children from last to first and resets the chat.
    /// </summary>
    public void ClearChatLog(ChatHandler _chat)
    {
        string fullPath = backlogPath + _chat.chatName + ".txt";
        if (!File.Exists(fullPath))
        {
            return;
        }
        File.Delete(fullPath);
        var chat = _chat.ChatWindow.transform;
        for (int i = chat.transform.childCount - 1; i >= 0; --i)
        {
            Destroy(chat.transform.GetChild(i).gameObject);
        }
        _chat.ResetChat();
    }

}
