using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The menu's own buttons: the two ways into the Game scene, its windows, and the menu music.
/// </summary>
public class MainMenu : MonoBehaviour
{
    public GameObject windowOpened;
    public GameObject settingsWindow;
    public AudioSource menuMusic;

    void Start()
    {
        StartMusic();
    }

    void Update()
    {
        // Escape is the phone's back key: it closes the window that is open.
        if (Input.GetKeyDown(KeyCode.Escape) && windowOpened != null)
        {
            CloseWindow();
        }
    }

    public void PlayOnline()
    {
        Board.isTutorial = false;
        SceneManager.LoadScene("Game");
    }

    public void PlayTutorial()
    {
        Board.isTutorial = true;
        SceneManager.LoadScene("Game");
    }

    public void OpenWindow(GameObject window)
    {
        window.SetActive(true);
        windowOpened = window;
    }

    public void CloseWindow()
    {
        windowOpened.SetActive(false);
        windowOpened = null;
    }

    public void StartMusic()
    {
        MusicManager.Play(menuMusic, false, true, true);
    }

    public void StopMusic()
    {
        MusicManager.FadeOutMusic();
    }
}
