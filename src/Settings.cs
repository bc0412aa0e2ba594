using UnityEngine;

public class Settings : MonoBehaviour
{
    /// <summary>
    /// Forgets the route's saved story and clears the backlog and bubbles of every chat of that
    /// route, so the route can be started again from a node.
    /// </summary>
    public void ResetRoute(string route)
    {
        PlayerPrefs.DeleteKey(route);
        foreach (ChatHandler chat in ServerLocator.Instance.ChatManager.GetChatList())
        {
            if (chat.routeName == route)
            {
                ServerLocator.Instance.BacklogManager.ClearChatLog(chat);
            }
        }
    }
}
