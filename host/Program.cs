// The start: does the engine's part of booting the game. It puts the first scene's objects (the
// "Managers" and "GUI" views) into the scene, joins what the scene joins across them, and runs the
// frames; the game logs to the console.
using System;
using System.Globalization;
using UnityEngine;

public static class Program {
    public static int Main(string[] args) {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 60f;
        Debug.Log("Game server: " + NetworkRequestManager.SERVER_URL);

        Boot();
        EngineLoop.Run(seconds);

        Debug.Log(string.Format(CultureInfo.InvariantCulture, "Stopped after {0:0.0} s of game time", Time.time));
        TutorialUI tutorialUI = UnityEngine.Object.FindObjectOfType<TutorialUI>();
        Debug.Log("Panel: " + GUIManager.CurrentPanel
            + "; match started: " + (MatchManager.instance != null && MatchManager.instance.matchStarted)
            + "; squads: " + Squad.allInstances.Count
            + "; tutorial text: " + (tutorialUI != null && tutorialUI.MiddleTextBox.activeInHierarchy ? tutorialUI.MiddleLabel.text
                : tutorialUI != null && tutorialUI.TopTextBox.activeInHierarchy ? tutorialUI.TopLabel.text : "(none)"));
        return 0;
    }

    /// <summary>
    /// What the first scene holds: the managers and the GUI, with the scene's links between them
    /// (the name input saves the profile; the in-game back button and the results' continue button
    /// go to the network manager).
    /// </summary>
    public static void Boot() {
        GameObject managers = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Managers"));
        GameObject gui = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("GUI"));

        ProfileManager profile = managers.GetComponentInChildren<ProfileManager>();
        NGNetworkManager network = managers.GetComponentInChildren<NGNetworkManager>();
        EventDelegate.Add(gui.transform.Find("MainMenu/NameInput").GetComponent<UIInput>().onChange, new EventDelegate(profile, "OnNameChange"));
        EventDelegate.Add(gui.transform.Find("InGame/Back").GetComponent<UIButton>().onClick, new EventDelegate(network, "GoBackButton"));
        EventDelegate.Add(gui.transform.Find("Results/Continue").GetComponent<UIButton>().onClick, new EventDelegate(network, "SimpleBackClbk"));
    }
}
