/*
 * Builds a full-screen level-complete popup in code, with a dimmed backdrop, a result card and
 * buttons for main menu, replay and next level. Create assembles the hierarchy, stores the next
 * level and freezes time by setting the time scale to zero. Each button handler goes through
 * BeginClose, which lets only the first click act, restores the time scale and destroys the popup
 * before the level and UI managers are told to switch. OnDestroy restores time for any other path
 * that destroys the popup while time is frozen.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Game.LevelSystem;

namespace Game.Frontend
{
    public sealed class LevelCompletePopup : MonoBehaviour
    {
        private LevelDefinition nextLevel;
        private bool closing;

        public static LevelCompletePopup Create(Transform parent, string levelName, int coins, LevelDefinition next)
        {
            // Only one popup exists at a time: an existing one is returned as is, so the level
            // name, coins and next level passed here are ignored.
            LevelCompletePopup existing = FindObjectOfType<LevelCompletePopup>();
            if (existing) return existing;
            // Without an EventSystem in the scene the buttons would not receive clicks.
            EnsureEventSystem();
            GameObject root = Ui("LevelCompletePopup", parent, typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster), typeof(LevelCompletePopup));
            // Sorting order 1000 draws this overlay canvas above overlay canvases with lower
            // sorting orders.
            Canvas canvas = root.GetComponent<Canvas>(); canvas.renderMode = RenderMode.ScreenSpaceOverlay; canvas.sortingOrder = 1000;
            // Scaling against 1920x1080 with a match of 0.5 weighs width and height equally, so
            // the fixed sizes below keep their proportions at other resolutions.
            CanvasScaler scaler = root.GetComponent<CanvasScaler>(); scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize; scaler.referenceResolution = new Vector2(1920f,1080f); scaler.matchWidthOrHeight = .5f;
            GameObject overlay = Panel("DimmedBackground", root.transform, new Color(0,0,0,.72f)); Stretch(overlay.GetComponent<RectTransform>());
            GameObject card = Panel("ResultCard", overlay.transform, new Color(.035f,.065f,.11f,.98f)); RectTransform rect = card.GetComponent<RectTransform>(); rect.pivot = rect.anchorMin = rect.anchorMax = new Vector2(.5f,.5f); rect.sizeDelta = new Vector2(720f,470f);
            Label("Title", card.transform, "HOÀN THÀNH MÀN CHƠI", 42, FontStyle.Bold, new Vector2(0,154), new Vector2(650,70), new Color(.25f,.88f,1));
            Label("Level", card.transform, string.IsNullOrWhiteSpace(levelName)?"LEVEL COMPLETE":levelName.ToUpperInvariant(), 24, FontStyle.Bold, new Vector2(0,100), new Vector2(620,42), Color.white);
            Label("CoinCaption", card.transform, "XU THU THẬP ĐƯỢC", 19, FontStyle.Bold, new Vector2(0,30), new Vector2(400,34), new Color(.72f,.78f,.85f));
            // Negative coin counts are shown as zero.
            Label("CoinValue", card.transform, "●  " + Mathf.Max(0, coins), 52, FontStyle.Bold, new Vector2(0,-23), new Vector2(400,72), new Color(1,.72f,.12f));
            LevelCompletePopup popup = root.GetComponent<LevelCompletePopup>(); popup.nextLevel = next;
            popup.MakeButton(card.transform, "MAIN MENU", new Vector2(-220,-150), popup.MainMenu, true);
            popup.MakeButton(card.transform, "CHƠI LẠI", new Vector2(0,-150), popup.Replay, true);
            // With no next level the third button is drawn greyed and non-interactable, and
            // NextLevel also checks nextLevel itself.
            popup.MakeButton(card.transform, next ? "MÀN TIẾP THEO" : "HẾT MÀN", new Vector2(220,-150), popup.NextLevel, next);
            // Time stays frozen until BeginClose or OnDestroy sets it back to 1.
            Time.timeScale = 0f; return popup;
        }
        private void MainMenu() { if (!BeginClose()) return; LevelManager.Instance?.UnloadCurrentLevel(); UIManager.Instance?.ShowMainMenu(); }
        private void Replay() { if (!BeginClose()) return; LevelManager.Instance?.ReloadCurrentLevel(); UIManager.Instance?.ShowGameplay(); }
        private void NextLevel() { if (nextLevel && BeginClose()) { LevelManager.Instance?.LoadLevel(nextLevel.LevelId); UIManager.Instance?.ShowGameplay(); } }
        /// <summary>
        /// Destroy takes effect only at the end of the frame, so the closing flag makes a second
        /// click in that frame return false and each handler's level and UI calls run at most once.
        /// </summary>
        private bool BeginClose() { if (closing) return false; closing = true; Time.timeScale = 1f; Destroy(gameObject); return true; }
        private void OnDestroy() { if (Time.timeScale == 0f) Time.timeScale = 1f; }

        private void MakeButton(Transform parent, string text, Vector2 position, UnityEngine.Events.UnityAction action, bool enabled)
        {
            GameObject go = Ui(text, parent, typeof(Image), typeof(Button)); RectTransform rect = go.GetComponent<RectTransform>(); rect.pivot = rect.anchorMin = rect.anchorMax = new Vector2(.5f,.5f); rect.anchoredPosition = position; rect.sizeDelta = new Vector2(190,64);
            go.GetComponent<Image>().color = enabled ? new Color(.045f,.38f,.55f,1) : new Color(.15f,.17f,.2f,.85f);
            Button button = go.GetComponent<Button>(); button.interactable = enabled; button.onClick.AddListener(action);
            Label("Label", go.transform, text, 17, FontStyle.Bold, Vector2.zero, rect.sizeDelta, enabled ? Color.white : new Color(.55f,.58f,.62f));
        }
        private static GameObject Ui(string name, Transform parent, params System.Type[] components)
        {
            // RectTransform is put first so the new object gets a UI transform instead of a plain
            // Transform; for example (Image, Button) becomes (RectTransform, Image, Button).
            System.Type[] all = new System.Type[components.Length + 1]; all[0] = typeof(RectTransform); components.CopyTo(all, 1);
            // Passing false keeps the local layout values instead of adjusting them to the
            // parent's world transform.
            GameObject go = new GameObject(name, all); go.transform.SetParent(parent,false); return go;
        }
        private static GameObject Panel(string name, Transform parent, Color color) { GameObject go = Ui(name, parent, typeof(Image)); go.GetComponent<Image>().color = color; return go; }
        private static void Label(string name, Transform parent, string value, int size, FontStyle style, Vector2 position, Vector2 dimensions, Color color)
        {
            // Centred anchors and pivot make position an offset from the parent's centre, so
            // (0,154) puts the title 154 units above the middle of the card.
            GameObject go = Ui(name, parent, typeof(Text), typeof(Shadow)); RectTransform rect = go.GetComponent<RectTransform>(); rect.pivot = rect.anchorMin = rect.anchorMax = new Vector2(.5f,.5f); rect.anchoredPosition = position; rect.sizeDelta = dimensions;
            Text text = go.GetComponent<Text>(); text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf"); text.text=value; text.fontSize=size; text.fontStyle=style; text.alignment=TextAnchor.MiddleCenter; text.color=color;
            Shadow shadow = go.GetComponent<Shadow>(); shadow.effectColor = new Color(0,0,0,.65f); shadow.effectDistance = new Vector2(1,-2);
        }
        /// <summary>
        /// Anchoring to both corners with zero offsets makes the rect fill its parent.
        /// </summary>
        private static void Stretch(RectTransform rect) { rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one; rect.offsetMin = rect.offsetMax = Vector2.zero; }
        private static void EnsureEventSystem() { if (FindObjectOfType<EventSystem>()) return; new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule)); }
    }
}
