/*
 * Represents one node on a progression chart: SwitchNode shows it lit and clickable or dimmed and
 * blocked, and clicking opens the shared NodeJumpPrompt. The prompt calls SetSaveState back, which
 * resets the node's route, loads the chat state at knotPath with chatsToSetOn, and returns to the
 * home screen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class ProgNode : MonoBehaviour
{
    [SerializeField] private bool persistent;
    [SerializeField] private bool patreonLocked;
    [SerializeField] string route;
    public string knotPath;
    [SerializeField] string[] chatsToSetOn; //The chats assigned in this array will be set ON in the save state. Swapping between HP's and Islands create a few cases that we need to turn setup up chats on
    public bool isOn { get; private set; }
    [SerializeField] Image image;
    [SerializeField] TextMeshProUGUI text;
    [SerializeField] GameObject cover;
    [SerializeField] GameObject rodOfAtos;
    [SerializeField] GameObject patreonLock;

    NodeJumpPrompt ConfirmationPrompt;
    Settings settings;
    CanvasGroup cg;

    /// <summary>
    /// Services are read from ServerLocator here, so SwitchNode and CallPrompt assume Awake has
    /// run; the lock overlay starts hidden and only SwitchNode shows it.
    /// </summary>
    private void Awake()
    {
        settings = ServerLocator.Instance.Settings;
        cg = GetComponent<CanvasGroup>();
        ConfirmationPrompt = ServerLocator.Instance.SMGManager.nodeJumpPrompt;

        patreonLock.SetActive(false);
    }

    public void CallPrompt()
	{
        ConfirmationPrompt.gameObject.SetActive(true);
        ConfirmationPrompt.GetCallerNode(this);

    }

    public void SetSaveState()
	{
        settings.ResetRoute(route);
        ServerLocator.Instance.ChatManager.LoadSaveState(route,knotPath,chatsToSetOn);
        ServerLocator.Instance.HPManager.HomeButton();
    }



    public void SwitchNode(bool on)
    {
		// A patreonLocked node in a build where IsPatreonVersion is false is dimmed and
		// unclickable whatever on says, and isOn is left unchanged.
		if (patreonLocked == true && ServerLocator.Instance.IsPatreonVersion == false)
		{
            cg.alpha = 0.2f;
            image.enabled = false;
            text.enabled = false;
            cover.SetActive(true);
            if (rodOfAtos != null)
                rodOfAtos.SetActive(false);
            cg.blocksRaycasts = false;

            patreonLock.SetActive(true);
        }
		else
		{
            // Persistent nodes report isOn true but keep whatever visuals they were authored with.
            if (persistent == true)
            {
                isOn = true;
            }
            else
            {
                isOn = on;
                if (on == true)
                {
                    cg.alpha = 1f;
                    image.enabled = true;
                    text.enabled = true;
                    cover.SetActive(false);
                    if (rodOfAtos != null)
                        rodOfAtos.SetActive(true);
                    cg.blocksRaycasts = true;
                }
                else
                {
                    // Off state: alpha 0.2, hidden image and text, cover shown and raycasts
                    // blocked so the node cannot be clicked.
                    cg.alpha = 0.2f;
                    image.enabled = false;
                    text.enabled = false;
                    cover.SetActive(true);
                    if (rodOfAtos != null)
                        rodOfAtos.SetActive(false);
                    cg.blocksRaycasts = false;
                }
            }
        }
     }
}
