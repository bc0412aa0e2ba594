/*
 * Holds the ProgNode that opened this prompt, applies its save state on confirm, then hides
 * itself.
 */
using UnityEngine;

public class NodeJumpPrompt : MonoBehaviour
{
    ProgNode callerNode;

    public void GetCallerNode(ProgNode _node)
    {
        callerNode = _node;
    }

    public void CallbackToNode()
	{
        callerNode.SetSaveState();
        gameObject.SetActive(false);
    }

    void OnDisable()
	{
        callerNode = null;
    }

}
