/*
 * Keeps one UIManager that loads the frontend scene additively and shows screens through the
 * FrontendController found in that scene. Start waits for LevelManager, then subscribes to level
 * completion. In direct level play it waits for the level to start or fail instead of opening the
 * default screen. Open and CloseFrontend share one transition coroutine slot, so a new request
 * stops the one still running. The Gameplay screen also builds or reuses a GameplayPanel inside
 * the current level's scene and hands it that scene's EchoManager and PlayerController.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Game.GameplayUI;
using Game.LevelSystem;

namespace Game.Frontend
{
    public sealed class UIManager : MonoBehaviour
    {
        /// <summary>
        /// Used by the serialized frontendSceneName field as its default.
        /// </summary>
        public const string DefaultFrontendSceneName = "SCN_Frontend";

        [SerializeField] private string frontendSceneName = DefaultFrontendSceneName;
        [SerializeField] private bool openDefaultOnStart = true;
        [SerializeField] private FrontendScreen defaultScreen = FrontendScreen.MainMenu;
        [SerializeField] private GameObject gameplayPanelPrefab;

        /// <summary>
        /// Controller found in the loaded frontend scene; it is refreshed on each open and cleared
        /// on close.
        /// </summary>
        private FrontendController frontend;
        /// <summary>
        /// The running open or close coroutine; each routine sets this back to null when it
        /// finishes or bails out.
        /// </summary>
        private Coroutine transition;
        /// <summary>
        /// Kept so that an OpenRoutine started while an earlier load is still running waits on that
        /// same operation instead of loading the scene a second time.
        /// </summary>
        private AsyncOperation frontendLoading;
        /// <summary>
        /// Lets OnDestroy skip the unsubscribe for an instance that never subscribed, such as a
        /// duplicate or one destroyed before LevelManager existed.
        /// </summary>
        private bool completionSubscribed;

        public static UIManager Instance { get; private set; }
        public FrontendScreen CurrentScreen { get; private set; } = FrontendScreen.MainMenu;
        /// <summary>
        /// False once the controller has been destroyed, because Unity's bool check fails on
        /// destroyed objects, or once its scene is unloaded.
        /// </summary>
        public bool IsFrontendOpen => frontend && frontend.gameObject.scene.isLoaded;

        private void Awake()
        {
            // A second UIManager removes only its own component; its GameObject stays.
            if (Instance && Instance != this)
            {
                Destroy(this);
                return;
            }

            Instance = this;
        }

        /// <summary>
        /// Polls once per frame until LevelManager exists, so the subscriptions below never run
        /// against a missing manager.
        /// </summary>
        private IEnumerator Start()
        {
            while (!LevelManager.Instance) yield return null;
            LevelManager.Instance.LevelCompleted += HandleLevelCompleted;
            completionSubscribed = true;

            // During direct level play no default screen opens; the level-start handler shows
            // Gameplay and the failure handler shows MainMenu.
            if (DirectLevelPlayBootstrap.IsDirectLevelPlay)
            {
                LevelManager.Instance.LevelStarted += HandleDirectLevelStarted;
                LevelManager.Instance.LevelLoadFailed += HandleDirectLevelLoadFailed;
                yield break;
            }

            if (!openDefaultOnStart) yield break;
            yield return OpenRoutine(defaultScreen);
        }

        private void OnDestroy()
        {
            // Removing a handler that was never added does nothing, so this call does not depend
            // on which path Start took.
            UnsubscribeDirectLevelPlay();

            if (completionSubscribed && LevelManager.Instance)
                LevelManager.Instance.LevelCompleted -= HandleLevelCompleted;
            if (Instance == this) Instance = null;
        }

        private void HandleDirectLevelStarted(LevelBase level)
        {
            // Unsubscribing first makes each direct-play outcome run only once, whichever event
            // fires.
            UnsubscribeDirectLevelPlay();
            DirectLevelPlayBootstrap.Complete();
            ShowGameplay();
        }

        private void HandleDirectLevelLoadFailed(string levelId, string reason)
        {
            UnsubscribeDirectLevelPlay();
            DirectLevelPlayBootstrap.Complete();
            Debug.LogError($"Direct level play failed for '{levelId}': {reason}", this);
            ShowMainMenu();
        }

        private void UnsubscribeDirectLevelPlay()
        {
            if (!LevelManager.Instance) return;
            LevelManager.Instance.LevelStarted -= HandleDirectLevelStarted;
            LevelManager.Instance.LevelLoadFailed -= HandleDirectLevelLoadFailed;
        }

        public void ShowMainMenu() => Open(FrontendScreen.MainMenu);
        public void ShowLevelSelect() => Open(FrontendScreen.LevelSelect);
        public void ShowGameplay() => Open(FrontendScreen.Gameplay);

        private void HandleLevelCompleted(LevelBase level, int coins, LevelDefinition nextLevel)
        {
            // Progress is recorded before the popup is created.
            ProgressionService.MarkCompleted(level.LevelId);
            LevelCompletePopup.Create(transform, level.DisplayName, coins, nextLevel);
        }

        public void Open(FrontendScreen screen)
        {
            // Stopping the previous routine means the last requested screen wins, e.g. MainMenu
            // then LevelSelect in one frame ends on LevelSelect.
            if (transition != null) StopCoroutine(transition);
            transition = StartCoroutine(OpenRoutine(screen));
        }

        public void CloseFrontend()
        {
            if (transition != null) StopCoroutine(transition);
            transition = StartCoroutine(CloseRoutine());
        }

        private IEnumerator OpenRoutine(FrontendScreen screen)
        {
            Scene scene = SceneManager.GetSceneByName(frontendSceneName);
            if (!scene.isLoaded)
            {
                // Reuses an unfinished load; a finished or absent one leads to a fresh additive
                // load.
                AsyncOperation loading = frontendLoading is { isDone: false } ? frontendLoading : SceneManager.LoadSceneAsync(frontendSceneName,
                    LoadSceneMode.Additive);
                frontendLoading = loading;
                // Unity returns null from LoadSceneAsync when the scene cannot be loaded, for
                // instance when it is not in the build.
                if (loading == null)
                {
                    Debug.LogError($"UIManager could not load UI scene '{frontendSceneName}'.", this);
                    transition = null;
                    yield break;
                }
                yield return loading;
                // The Scene value fetched before loading was not loaded, so it is looked up again
                // once the load is done.
                scene = SceneManager.GetSceneByName(frontendSceneName);
            }

            frontend = FindInScene<FrontendController>(scene);
            if (!frontend)
            {
                Debug.LogError($"UI scene '{frontendSceneName}' has no FrontendController.", this);
                transition = null;
                yield break;
            }

            // CurrentScreen changes only after a controller was found, so a failed open leaves the
            // previous value.
            CurrentScreen = screen;
            frontend.Present(screen);
            // The gameplay panel lives in the level's scene, not the frontend scene, so it is set
            // up separately.
            if (screen == FrontendScreen.Gameplay) EnsureGameplayPanel();
            transition = null;
        }

        /// <summary>
        /// Uses an existing GameplayPanel in the current level scene if there is one. Otherwise it
        /// builds an overlay canvas there and instantiates the prefab into it. Either way it then
        /// shows the panel and activates the presenter.
        /// </summary>
        private void EnsureGameplayPanel()
        {
            LevelBase level = LevelManager.Instance ? LevelManager.Instance.CurrentLevel : null;
            if (!level)
            {
                Debug.LogWarning("UIManager cannot show GameplayPanel because no active level is available.", this);
                return;
            }

            Scene levelScene = level.Scene;
            GameplayPanel panel = FindInScene<GameplayPanel>(levelScene);
            if (!panel)
            {
                if (!gameplayPanelPrefab)
                {
                    Debug.LogError("UIManager is missing its GameplayPanel prefab.", this);
                    return;
                }

                GameObject canvasObject = new GameObject("GameplayUICanvas",
                    typeof(RectTransform), typeof(Canvas), typeof(UnityEngine.UI.CanvasScaler),
                    typeof(UnityEngine.UI.GraphicRaycaster));
                // New GameObjects appear in the active scene; moving the canvas means it unloads
                // together with the level.
                SceneManager.MoveGameObjectToScene(canvasObject, levelScene);
                Canvas canvas = canvasObject.GetComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                // Draws above overlay canvases with a lower sorting order.
                canvas.sortingOrder = 100;
                UnityEngine.UI.CanvasScaler scaler = canvasObject.GetComponent<UnityEngine.UI.CanvasScaler>();
                scaler.uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
                // Scales against 1920x1080; with match 0.5, width and height weigh equally, so at
                // 3840x2160 the scale factor is 2.
                scaler.referenceResolution = new Vector2(1920, 1080);
                scaler.matchWidthOrHeight = 0.5f;

                // Passing false keeps the prefab's local layout instead of preserving its world
                // position.
                GameObject instance = Instantiate(gameplayPanelPrefab, canvasObject.transform, false);
                instance.name = "UI_GameplayPanel";
                panel = instance.GetComponent<GameplayPanel>();
                // Zero offsets with full anchors stretch the panel to fill the whole canvas.
                if (instance.transform is RectTransform rect)
                {
                    rect.anchorMin = Vector2.zero;
                    rect.anchorMax = Vector2.one;
                    rect.offsetMin = Vector2.zero;
                    rect.offsetMax = Vector2.zero;
                }
            }
            panel.gameObject.SetActive(true);
            panel.Show();
            GameplayPanelPresenter presenter = panel.GetComponent<GameplayPanelPresenter>();
            // The presenter is optional, and either argument is null when its component is absent
            // from the level scene.
            if (presenter) presenter.Activate(FindInScene<EchoPlatformer.EchoManager>(levelScene),
                FindInScene<EchoPlatformer.PlayerController>(levelScene));
        }

        private IEnumerator CloseRoutine()
        {
            // Cleared before unloading, so IsFrontendOpen is false at once.
            frontend = null;
            Scene scene = SceneManager.GetSceneByName(frontendSceneName);
            // GetSceneByName returns an invalid Scene when no scene by that name is loaded.
            if (scene.IsValid() && scene.isLoaded)
                yield return SceneManager.UnloadSceneAsync(scene);
            transition = null;
        }

        /// <summary>
        /// Searches root objects in hierarchy order, inactive children included, and returns the
        /// first match; an invalid or unloaded scene gives null.
        /// </summary>
        private static T FindInScene<T>(Scene scene) where T : Component
        {
            if (!scene.IsValid() || !scene.isLoaded) return null;
            GameObject[] roots = scene.GetRootGameObjects();
            for (int i = 0; i < roots.Length; i++)
            {
                T found = roots[i].GetComponentInChildren<T>(true);
                if (found) return found;
            }
            return null;
        }
    }
}
