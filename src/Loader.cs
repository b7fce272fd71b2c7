/*
 * Loads the scene named main whenever LoadGame is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Loader : MonoBehaviour
{
    public void LoadGame()
    {
        SceneManager.LoadScene("main");
    }
}
