/*
 * Loads level scenes additively behind a loading-overlay scene, activates them, and unloads them,
 * tracking one current level and player. Public entry points refuse work while IsTransitioning and
 * otherwise start a coroutine. LoadRoutine checks the id against the catalog, loads the scene,
 * requires exactly one LevelBase with the matching definition, activates it, and only then unloads
 * the previous level. State normally moves through Validating, Loading, Preparing and Activating
 * to Idle, or ends in Failed. Events report each stage to listeners.
 */
using System; using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Cinemachine;
using Game.Frontend;
using EchoPlatformer;

namespace Game.LevelSystem {
public sealed partial class LevelManager : MonoBehaviour {
 public const string BootstrapSceneName="SCN_GameBootstrap"; public const string LoadingSceneName="SCN_Loading";
 [SerializeField] LevelCatalog catalog; [SerializeField] string initialLevelId; [SerializeField] bool loadInitialLevel=true;
 [SerializeField]          private GameObject playerPrefab;
 [Header("Cinemachine")]
 public CinemachineCamera followPlayer;
 /// <summary>
 /// Set by the first LevelManager to wake; any later copy destroys its own GameObject.
 /// </summary>
 public static LevelManager Instance {get;private set;}
 public LevelTransitionState State {get;private set;} public LevelBase CurrentLevel {get;private set;}
 public PlayerController CurrentPlayer {get;private set;}
 /// <summary>
 /// Remembers which level has already raised LevelCompleted, so completion fires at most once per
 /// activation; Activate resets it.
 /// </summary>
 LevelBase completedLevel;
 public LevelDefinition CurrentLevelDefinition=>CurrentLevel?CurrentLevel.Definition:null;
 /// <summary>
 /// Failed counts as not transitioning, so a new load can be requested after a failed one.
 /// </summary>
 public bool IsTransitioning=>State!=LevelTransitionState.Idle&&State!=LevelTransitionState.Failed;
 public event Action<string> LevelTransitionStarted; public event Action<LevelBase> LevelLoaded;
 public event Action<LevelBase> LevelStarted; public event Action<LevelBase> BeforeLevelUnload;
 public event Action<string> LevelUnloaded; public event Action<string,string> LevelLoadFailed;
 public event Action<LevelBase,int,LevelDefinition> LevelCompleted;
 void Awake(){ if(Instance && Instance!=this){Destroy(gameObject);return;} Instance=this;}
 /// <summary>
 /// Waits one frame, then takes the first that applies: a pending level from
 /// DirectLevelPlayBootstrap, a LevelBase already open in some scene (adopted without loading), or
 /// initialLevelId when loadInitialLevel is set.
 /// </summary>
 IEnumerator Start(){ yield return null;
  if(DirectLevelPlayBootstrap.TryConsumePendingLevel(out string pendingLevelId)) { yield return LoadRoutine(pendingLevelId); yield break; }
  LevelBase existing=FindLoadedLevel(); if(existing){yield return AdoptLoadedLevel(existing);yield break;}
  if(loadInitialLevel&&!string.IsNullOrEmpty(initialLevelId)) yield return LoadRoutine(initialLevelId); }
 /// <summary>
 /// A request made during a transition is dropped with a warning, not queued.
 /// </summary>
 public void LoadLevel(string levelId){ if(!IsTransitioning) StartCoroutine(LoadRoutine(levelId)); else Debug.LogWarning("Level transition already in progress."); }
 public void ReloadCurrentLevel(){ if(IsTransitioning){Debug.LogWarning("Level transition already in progress.");return;}
  if(CurrentLevel) StartCoroutine(ReloadRoutine(CurrentLevel)); }
 public void UnloadCurrentLevel(){ if(!IsTransitioning&&CurrentLevel) StartCoroutine(UnloadRoutine(CurrentLevel)); }
 public bool IsLevelLoaded(string id)=>CurrentLevel&&CurrentLevel.LevelId==id;
 public void CompleteCurrentLevel()
 {
     // The completedLevel check makes repeated calls for the same level do nothing.
     if(IsTransitioning || !CurrentLevel || completedLevel == CurrentLevel)
         return;

     completedLevel = CurrentLevel;
     ActorInventory inventory = CurrentPlayer ? CurrentPlayer.GetComponent<ActorInventory>() : null;
     // Coins fall back to 0 when there is no player or it has no ActorInventory.
     int coins = inventory ? inventory.CoinCount : 0;
     catalog.TryGetNextLevel(CurrentLevel.LevelId, out LevelDefinition next);
     LevelCompleted?.Invoke(CurrentLevel, coins, next);
 }
 public void RespawnCurrentPlayer(PlayerController player)
 {
     // Calls from a player other than the tracked one are ignored; when no player is tracked, any
     // caller can trigger the respawn.
     if(IsTransitioning || !CurrentLevel || (CurrentPlayer && player != CurrentPlayer))
         return;

     StartCoroutine(RespawnPlayerRoutine());
 }
 public void ResetCurrentLevel(){
  if(IsTransitioning){Debug.LogWarning("Cannot reset level because a level transition is already in progress.",this);return;}
  if(!CurrentLevel){Debug.LogWarning("Cannot reset level because no level is currently active.",this);return;}
  StartCoroutine(ResetCurrentLevelRoutine());}

 public void LoadBackToMainMenu(){
  if(IsTransitioning){Debug.LogWarning("Cannot return to main menu because a level transition is already in progress.",this);return;}
  StartCoroutine(LoadBackToMainMenuRoutine());}
 IEnumerator LoadRoutine(string id){
  LevelTransitionStarted?.Invoke(id); State=LevelTransitionState.Validating;
  if(!catalog||!catalog.TryGetLevel(id,out var definition)){Fail(id,"Level id is not registered in the catalog.");yield break;}
  yield return EnsureLoadingScene(true); State=LevelTransitionState.Loading;
  var op=SceneManager.LoadSceneAsync(definition.SceneId,LoadSceneMode.Additive); if(op==null){Fail(id,"Unity could not start scene loading.");yield return EnsureLoadingScene(false);yield break;} yield return op;
  var scene=SceneManager.GetSceneByName(definition.SceneId); var level=FindLevel(scene,out int count);
  // A rejected scene is unloaded before reporting. The message checks the count first: two
  // LevelBases give "Expected one LevelBase, found 2."; one with another definition gives the
  // definition message.
  if(!level||count!=1||level.Definition!=definition){ if(scene.IsValid()) yield return SceneManager.UnloadSceneAsync(scene); Fail(id,count!=1?$"Expected one LevelBase, found {count}.":"LevelBase uses a different definition."); yield return EnsureLoadingScene(false); yield break;}
  // The new level is activated while the previous one is still loaded; passing false keeps the
  // overlay up and leaves State for this routine to set. The inequality check protects against
  // unloading the level just activated.
  var previous=CurrentLevel; yield return Activate(level); if(previous&&previous!=level)yield return UnloadRoutine(previous,false);
  yield return EnsureLoadingScene(false); State=LevelTransitionState.Idle; }
 /// <summary>
 /// The current level is removed first, then LoadRoutine loads a fresh copy and hides the overlay
 /// at its end.
 /// </summary>
 IEnumerator ReloadRoutine(LevelBase level){ var id=level.LevelId; State=LevelTransitionState.UnloadingPrevious; yield return EnsureLoadingScene(true); yield return UnloadRoutine(level,false); yield return LoadRoutine(id); }
 /// <summary>
 /// Takes a LevelBase that is already in a loaded scene and runs only activation, with no catalog
 /// check or scene load.
 /// </summary>
 IEnumerator AdoptLoadedLevel(LevelBase level){
  yield return EnsureLoadingScene(true);
  LevelTransitionStarted?.Invoke(level.LevelId);
  yield return Activate(level);
  yield return EnsureLoadingScene(false);
  State = LevelTransitionState.Idle;
  Debug.Log("Direct level play ready: " + level.LevelId, level);
 }

 /// <summary>
 /// Gameplay stays inactive while the level prepares; existing player objects in the scene are
 /// removed before a player is spawned. CurrentLevel and LevelLoaded change only after Enter, so
 /// until then CurrentLevel still names the previous level.
 /// </summary>
 IEnumerator Activate(LevelBase level){ completedLevel=null;
  State=LevelTransitionState.Preparing; if(level.GameplayRoot)level.GameplayRoot.SetActive(false); yield return level.Prepare();
  State=LevelTransitionState.Activating; SceneManager.SetActiveScene(level.Scene); RemoveAuthoredPlayers(level.Scene); SpawnPlayer(level); if(level.GameplayRoot)level.GameplayRoot.SetActive(true);
  BindLevelGameplay(level.Scene); yield return level.Enter(); CurrentLevel=level; LevelLoaded?.Invoke(level);
  yield return level.StartLevel(); LevelStarted?.Invoke(level); }
 /// <summary>
 /// Standalone calls show the overlay and return State to Idle; calls inside a larger transition
 /// pass false and leave both to the caller.
 /// </summary>
 IEnumerator UnloadRoutine(LevelBase level,bool hideLoading=true){ State=LevelTransitionState.UnloadingPrevious; if(hideLoading)yield return EnsureLoadingScene(true);
  BeforeLevelUnload?.Invoke(level); yield return level.StopLevel(); yield return level.Exit(); string id=level.LevelId; var scene=level.Scene;
  // References are cleared only when they belong to the level being unloaded.
  if(CurrentPlayer&&CurrentPlayer.gameObject.scene==scene)CurrentPlayer=null; if(CurrentLevel==level)CurrentLevel=null;
  if(scene.IsValid()&&scene.isLoaded)yield return SceneManager.UnloadSceneAsync(scene); LevelUnloaded?.Invoke(id);
  if(hideLoading){yield return EnsureLoadingScene(false); State=LevelTransitionState.Idle;} }
 /// <summary>
 /// Showing loads the overlay scene if needed; hiding calls Hide, waits one frame, then unloads the
 /// scene. Hiding does nothing when the scene is not loaded.
 /// </summary>
 IEnumerator EnsureLoadingScene(bool show){ var scene=SceneManager.GetSceneByName(LoadingSceneName);
  if(show&&!scene.isLoaded){yield return SceneManager.LoadSceneAsync(LoadingSceneName,LoadSceneMode.Additive);scene=SceneManager.GetSceneByName(LoadingSceneName);} 
  if(!scene.isLoaded)yield break; var ui=FindComponentInScene<LoadingScreen>(scene);
  if(show)ui?.Show(); else {ui?.Hide();yield return null;yield return SceneManager.UnloadSceneAsync(scene);} }
 IEnumerator RespawnPlayerRoutine()
 {
     // Destroy takes effect at the end of the frame, so the routine waits one frame before
     // spawning the replacement, then binds the new player to the level's EchoManager.
     LevelBase level = CurrentLevel;

     EchoManager echoManager = FindComponentInScene<EchoManager>(level.Scene);
     echoManager?.ResetForPlayerRespawn();

     if(CurrentPlayer)
         UnityEngine.Object.Destroy(CurrentPlayer.gameObject);

     CurrentPlayer = null;

     yield return null;

     SpawnPlayer(level);
     BindLevelGameplay(level.Scene);
 }
 void BindLevelGameplay(Scene scene)
 {
     EchoManager echoManager = FindComponentInScene<EchoManager>(scene);

     if(echoManager && CurrentPlayer)
         echoManager.BindPlayer(CurrentPlayer);
 }
 static void RemoveAuthoredPlayers(Scene scene){ if(!scene.IsValid()||!scene.isLoaded)return;
  // Each player is deactivated before Destroy so it stops acting for the rest of the frame;
  // inactive players are included.
  foreach(var root in scene.GetRootGameObjects())foreach(var p in root.GetComponentsInChildren<PlayerController>(true)){p.gameObject.SetActive(false);UnityEngine.Object.Destroy(p.gameObject);} }
 /// <summary>
 /// Returns the LevelBase found first when scenes are searched in SceneManager order.
 /// </summary>
 static LevelBase FindLoadedLevel(){ for(int i=0;i<SceneManager.sceneCount;i++){ var level=FindComponentInScene<LevelBase>(SceneManager.GetSceneAt(i)); if(level)return level;} return null;}
 /// <summary>
 /// Counts every LevelBase, inactive ones included, and returns the last one found, so callers must
 /// check count.
 /// </summary>
 static LevelBase FindLevel(Scene scene,out int count){count=0;LevelBase found=null; if(!scene.IsValid())return null; foreach(var root in scene.GetRootGameObjects()) foreach(var level in root.GetComponentsInChildren<LevelBase>(true)){count++;found=level;} return found;}
 static T FindComponentInScene<T>(Scene scene) where T:Component{ if(!scene.IsValid()||!scene.isLoaded)return null; foreach(var root in scene.GetRootGameObjects()){var c=root.GetComponentInChildren<T>(true); if(c)return c;} return null;}
 /// <summary>
 /// Only sets state and reports; callers hide the overlay themselves.
 /// </summary>
 void Fail(string id,string message){State=LevelTransitionState.Failed;Debug.LogError($"Failed to load level '{id}': {message}");LevelLoadFailed?.Invoke(id,message);}
 public IEnumerable<string> GetLevelIds(){ if(!catalog)yield break; foreach(var level in catalog.Levels) if(level)yield return level.LevelId; }
 IEnumerator ResetCurrentLevelRoutine(){
  // The overlay stays up from before the unload until the fresh level is active, because the load
  // step does not touch it.
  LevelBase level=CurrentLevel; if(!level){Debug.LogWarning("Reset level failed because the current level is missing.",this);yield break;}
  string levelId=level.LevelId; State=LevelTransitionState.UnloadingPrevious;

  // Cover before removing old level/player
  yield return EnsureLoadingScene(true);

  // Unload current level
  yield return UnloadRoutine(level,false);

  // Load fresh copy of same level
  yield return LoadLevelWithoutLoadingScreenRoutine(levelId);

  // Hide loading after fresh level is ready
  yield return EnsureLoadingScene(false);

  // After a failed reload, the overlay is still hidden, but State stays Failed and the gameplay UI
  // is not shown.
  if(State==LevelTransitionState.Failed)yield break;
  UIManager.Instance?.ShowGameplay();
  State=LevelTransitionState.Idle;}

 /// <summary>
 /// The overlay stays up until UIManager reports the frontend open, so the menu is in place before
 /// the overlay is removed; if UIManager is missing after the unload, the routine ends in Failed.
 /// </summary>
 IEnumerator LoadBackToMainMenuRoutine(){ State=LevelTransitionState.UnloadingPrevious;
  yield return EnsureLoadingScene(true);
  LevelBase level=CurrentLevel; if(level)yield return UnloadRoutine(level,false);
  if(!UIManager.Instance){Debug.LogError("Cannot return to main menu because UIManager.Instance is unavailable.",this);yield return EnsureLoadingScene(false);State=LevelTransitionState.Failed;yield break;}
  UIManager.Instance.ShowMainMenu();
  while(!UIManager.Instance.IsFrontendOpen)yield return null;
  yield return EnsureLoadingScene(false); State=LevelTransitionState.Idle;}

 /// <summary>
 /// Repeats LoadRoutine's checks but neither touches the overlay nor unloads a previous level; the
 /// caller must already have unloaded it and sets State to Idle afterwards.
 /// </summary>
 IEnumerator LoadLevelWithoutLoadingScreenRoutine(string id){
  LevelTransitionStarted?.Invoke(id); State=LevelTransitionState.Validating;
  if(!catalog||!catalog.TryGetLevel(id,out var definition)){Fail(id,"Level id is not registered in the catalog.");yield break;}
  State=LevelTransitionState.Loading;
  var op=SceneManager.LoadSceneAsync(definition.SceneId,LoadSceneMode.Additive); if(op==null){Fail(id,"Unity could not start scene loading.");yield break;} yield return op;
  var scene=SceneManager.GetSceneByName(definition.SceneId); var level=FindLevel(scene,out int count);
  if(!level||count!=1||level.Definition!=definition){ if(scene.IsValid()&&scene.isLoaded) yield return SceneManager.UnloadSceneAsync(scene); Fail(id,count!=1?$"Expected one LevelBase, found {count}.":"LevelBase uses a different definition."); yield break;}
  yield return Activate(level);}
}}
