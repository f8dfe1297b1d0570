/*
 * Exposes QuitGame, which closes the application through Application.Quit.
 */
using UnityEngine;

public class PauseMenu : MonoBehaviour
{
    public void QuitGame()
    {
        Application.Quit();
    }
}
