using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections.Generic;

public class SceneLoader : MonoBehaviour
{
    public CommitHash HashPrefab;

    /// <summary>
    /// Names must match scenes in the build; the first two are menus.
    /// </summary>
    static readonly string[] mSceneNames = new string[] {
        "MainMenu", "SceneSelect", "Jungle Act 1", "dev-testing-scene", "Level1", "AlienMeleeTest", "WalkerLauncherTest", "WalkerRailTest"
    };

    Button mButtonReference;
    Dropdown mDropdownReference;
    Text mBuildHash;

	private void Awake ()
	{
        mButtonReference = GetComponentInChildren<Button>();
        mDropdownReference = GetComponentInChildren<Dropdown>();
        mBuildHash = GetComponentInChildren<Text>();
	}

	void Start ()
	{
        mButtonReference.onClick.AddListener(PlayCurrentlySelected);

        // The build label is the last Text found among the children, so other Text children can
        // take its place.
        mBuildHash.text = "BUILD " + HashPrefab.Text;

        List<Dropdown.OptionData> dropDownElements = new List<Dropdown.OptionData>();

        // for each scene... 2 will be the first scene we want to add.
        for (int i = 2; i < mSceneNames.Length; ++i)
        {
            // the name becomes the text...
            dropDownElements.Add(new Dropdown.OptionData(mSceneNames[i]));
        }

        mDropdownReference.AddOptions(dropDownElements);

        Cursor.visible = true;
    }

    // Update is called once per frame
    void Update ()
    {
		// While Cancel is held this loads the main menu again every frame.
		if (Input.GetButton("Cancel"))
            SceneManager.LoadScene("MainMenu");
    }

    void PlayCurrentlySelected ()
    {
        // get the name of the selection...
        string sceneName = mDropdownReference.options[mDropdownReference.value].text;

        // Play the selected scene.
        Cursor.visible = false;
        // Loads by the dropdown's text, so the option text must equal the scene name.
        SceneManager.LoadScene(sceneName, LoadSceneMode.Single);
    }
}
