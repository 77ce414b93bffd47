using CCGKit;
using NBAEngine;
using NBAEngine.Models;
using TC;
using OBDALIA.NBAEngine.Models;
using UnityEngine;
using UnityEngine.UI;
using static ViewDynamics;

// Handles specific implementation for main menu tutorial references
public class MainMenuTutorialReferences : TutorialReferences
{
    /// <summary>
    /// Scene references only; this tutorial adds no pointer behaviour.
    /// </summary>
    public GameObject PlayButton;

    public GameObject RosterButton;

    public GameObject PacksContainer;

    public Button PacksButton;
}
