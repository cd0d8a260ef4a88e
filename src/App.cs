/*
 * Runs the application's startup in two coroutines launched from the singleton hooks. The app-wide
 * one initializes the Nintendo SDK and then the game's app systems, a frame apart. The per-scene
 * one initializes the game master and player data at once, then waits for the app-wide pass before
 * setting up scene systems. The isAppInitialized flag is the only link between them.
 */
using System.Collections;
using ObveRio.Creator;
using UnityEngine;
using UnityEngine.SceneManagement;

#pragma warning disable 0436

namespace ObveRio.LinkedMask {

  public class App : GlobalSingleton<App> {

    // Global Singletons
    [Header( "Global Singletons" )]
    [SerializeField] GameMaster gameMaster;
    [SerializeField] PlayerDataManager playerDataManager;

    // SDKs
    [Header( "SDKs" )]
    [SerializeField] SGNintendoSDK nintendoSDK;
    public SGNintendoSDK NintendoSDK { get { return nintendoSDK; } }

    bool isAppInitialized;

    WaitForEndOfFrame waitForEndOfFrame;





    void Awake () {

      // Built before CheckInstance so the shared yield instruction exists before either
      // initialization coroutine uses it.
      waitForEndOfFrame = new WaitForEndOfFrame();

      CheckInstance();

    }




    protected override void InitializeInstance() {

      StartCoroutine( InitializeAppSystems() );

    }






    protected override void InitializeOnScene( Scene scene, LoadSceneMode loadSceneMode ) {

      StartCoroutine( InitializeSceneSystems( scene ) );

    }





    IEnumerator InitializeAppSystems () {

      L.Method( "Start Initializing App: " + Time.time );


      // Reset first, so a scene initialization started during this pass waits at its WaitUntil.
      isAppInitialized = false;

      yield return waitForEndOfFrame;
      nintendoSDK.Initialize();

      yield return waitForEndOfFrame;
      yield return StartCoroutine( GameMaster.Instance.InitializeGameAppSystems( waitForEndOfFrame ) );


      isAppInitialized = true;

      L.Method( "Finish Initializing App: " + Time.time );

    }






    IEnumerator InitializeSceneSystems ( Scene scene ) {

      gameMaster.Initialize();
      playerDataManager.Initialize();

      // Polled once per frame until InitializeAppSystems has set the flag.
      yield return new WaitUntil( () => isAppInitialized );

      L.Method( "Start Initializing Game: " + Time.time );

      yield return waitForEndOfFrame;
      yield return GameMaster.Instance.InitializeGameSceneSystems( scene, waitForEndOfFrame );

      L.Method( "Finish Initializing Game: " + Time.time );

    }

  }

}
