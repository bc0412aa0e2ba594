using UnityEngine;

public class QuitGameOnKeypress : MonoBehaviour
{
    public KeyCode key = KeyCode.Escape;

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(key))
        {
            // Quit is ignored in the Unity Editor; only a built player closes.
            Application.Quit();
        }
    }
}
