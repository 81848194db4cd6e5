/*
 * Switches a CanvasGroup between fully visible and blocking input, and fully transparent and
 * click-through.
 */
using UnityEngine;
namespace Game.LevelSystem {
public sealed class LoadingScreen : MonoBehaviour {
 [SerializeField] CanvasGroup canvasGroup;
 public void Show(){canvasGroup.alpha=1;canvasGroup.blocksRaycasts=true;canvasGroup.interactable=true;}
 public void Hide(){canvasGroup.alpha=0;canvasGroup.blocksRaycasts=false;canvasGroup.interactable=false;}
}}
