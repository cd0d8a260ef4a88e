/*
 * Acts as the global singleton that exposes the dialog, transition, scene screen and audio
 * managers and the input and effects controllers. Initialize prepares the transitions manager and
 * takes a black screen transition before the instance check. Two coroutines then set up systems in
 * fixed steps, one end of frame apart: app-wide input, audio and effects once, and scene audio,
 * dialogs and screens for each scene. Scene setup finishes by closing the black screen.
 */
using System.Collections;
using ObveRio.Creator;
using ObveRio.Creator.Extensions;
using ObveRio.Creator.InputConfiguration;
using ObveRio.LinkedMask.AudioConfiguration;
using ObveRio.LinkedMask.GraphicInterface;
using ObveRio.LinkedMask.InputConfiguration;
using ObveRio.LinkedMask.Screens;
using ObveRio.LinkedMask.Test;
using UnityEngine;
using UnityEngine.SceneManagement;
using Gamelogic.Extensions;

namespace ObveRio.LinkedMask
{
public class GameMaster : GlobalSingleton<GameMaster>
{
    //**************************************************
    // FIELDS
    //**************************************************

    [Title("Managers")]
    [SerializeField]
    private DialogsManager dialogsManager = null;
    
    [SerializeField]
    private TransitionsManager transitionsManager = null;

    [SerializeField]
    private SceneScreensManager sceneScreensManager = null;

    [SerializeField]
    private AudioManager audioManager = null;

    [Title("Controllers")]
    [SerializeField]
    private RewiredInputController inputController = null;

    [SerializeField]
    private TestVisualEffectsController visualEffectController = null;

    [Title("Input")]
    [SerializeField]
    private GameModeInputConfigurationData gameModeInputConfigurationData = null;

    [Title("Data")]
    [SerializeField, ReadOnly]
    private Scene currentScene;
    
    /// <summary>
    /// Requested in Initialize and closed only when a scene's systems finish initializing.
    /// </summary>
    private Transition blackScreenTransition = null;

    //**************************************************
    // PROPERTIES
    //**************************************************

    public DialogsManager DialogsManager => dialogsManager;

    public TransitionsManager TransitionsManager => transitionsManager;

    public SceneScreensManager SceneScreensManager => sceneScreensManager;

    public AudioManager AudioManager => audioManager;

    public RewiredInputController InputController => inputController;

    public TestVisualEffectsController VisualEffectsController => visualEffectController;
    
    //**************************************************
    // METHODS
    //**************************************************

    public void Initialize()
    {
        transitionsManager.Initialize();
        // The transitions manager must be initialized before it can hand out the black screen
        // transition.
        blackScreenTransition = transitionsManager.RequestBlackScreenTransition();

        CheckInstance();
    }

    protected override void InitializeInstance()
    {
    }

    protected override void InitializeOnScene(Scene scene, LoadSceneMode loadSceneMode)
    {
    }

    /// <summary>
    /// Initializes the input controller with the game-mode configuration, then audio, then visual
    /// effects. It waits for the end of the frame between steps.
    /// </summary>
    public IEnumerator InitializeGameAppSystems(WaitForEndOfFrame waitForEndOfFrame)
    {
        L.Method("Start Initializing Game Master");

        inputController.Initialize(gameModeInputConfigurationData.GetGameModeInputConfiguration());
        yield return waitForEndOfFrame;

        audioManager.Initialize();
        yield return waitForEndOfFrame;

        visualEffectController.Initialize();
        
        L.Method("Finish Initializing Game Master");
    }

    /// <summary>
    /// Runs for each loaded scene. It resets the time scale, records the scene, and initializes
    /// scene audio, dialogs and screens in that order before closing the black screen.
    /// </summary>
    public IEnumerator InitializeGameSceneSystems(Scene scene, WaitForEndOfFrame waitForEndOfFrame)
    {
        L.Method("Start Initializing Scene: " + scene.name + ". " + Time.time);

        // Time scale is set back to 1 so a scene never starts slowed or frozen by a time scale
        // left over from before.
        Time.timeScale = 1;
        currentScene = scene;
        yield return waitForEndOfFrame;

        audioManager.InitializeForScene();
        yield return waitForEndOfFrame;

        dialogsManager.Initialize();
        yield return waitForEndOfFrame;

        // Dialogs are initialized before the screens manager, since screens request dialogs as
        // soon as they show.
        sceneScreensManager.Initialize();
        
        // The black screen is closed only after every scene system has been initialized.
        blackScreenTransition.Close();

        L.Method("Finish Initializing Scene: " + scene.name + ". " + Time.time);
    }
}
}
