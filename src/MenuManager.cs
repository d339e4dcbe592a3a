/*
 * Switches menu panels, quits, starts the game scene, and keeps a set of difficulty toggles in
 * sync with the "gamespeed" value in PlayerPrefs, which defaults to 1. toggles, dif_note and
 * dif_speed are parallel arrays indexed by toggle position.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{
    public Toggle[] toggles;
    public string[] dif_note;
    public float[] dif_speed;
    public TextMeshProUGUI dif_note_text;
    public GameObject content;

    public GameObject[] arr;
    public void Quit()
    {
        Application.Quit();

    }

    /// <summary>
    /// Shows only the panel at index panelIndex and hides the rest. An index out of range hides
    /// all of them.
    /// </summary>
    public void Men(int panelIndex)
    {
        for (int i = 0; i < arr.Length; i++)
        {
            arr[i].SetActive(false);
            if (panelIndex == i)
            {
                arr[i].SetActive(true);
            }

        }

    }

    private void Start()
    {
        for (int i = 0; i < toggles.Length; i++)
        {
            toggles[i].isOn = false;
            // The saved speed is compared by exact float equality, so a toggle turns on only if
            // its dif_speed entry matches that value.
            if (PlayerPrefs.GetFloat("gamespeed", 1) == dif_speed[i])
            {
                toggles[i].isOn = true;
            }
        }
    }
    public void ClickedToggle()
    {
        int selected = GetSelectedToggle();
        // -10 means no toggle is on, and then the note and saved speed stay as they were; if
        // several are on, the lowest index wins.
        if (selected != -10)
        {
            dif_note_text.SetText(dif_note[selected]);
            PlayerPrefs.SetFloat("gamespeed", dif_speed[selected]);
        }

    }

    private int GetSelectedToggle()
    {
        for (int i = 0; i < toggles.Length; i++)
        {
            if (toggles[i].isOn)
            {
                return i;
            }
        }
        return -10;
    }
    public void Play()
    {
        
            SceneManager.LoadSceneAsync("SampleScene");
                        
            Destroy(content);
        
    }
}
