using UnityEngine;
namespace Game.GameplayUI { public abstract class UIElementBase : MonoBehaviour { public abstract void Show(); public abstract void Hide(); public abstract void Refresh(); } }
