/*
 * Moves a door between its start position and that position plus openOffset, stepping toward the
 * target in FixedUpdate at moveSpeed. A door set to unlock with keys ignores SetOpen until a
 * player with the required keys enters its trigger. That entry spends the keys when configured and
 * opens the door, and it can enable a script, show a win UI, pause time and complete the current
 * level. ResetDoor snaps the door back closed and locked.
 */
using System.Collections.Generic;
using Game.LevelSystem;
using UnityEngine;

namespace EchoPlatformer
{
    [System.Serializable]
    public sealed class KeyRequirement
    {
        [SerializeField] private string keyId = "default";
        [SerializeField, Min(1)] private int amount = 1;

        public string KeyId => keyId;
        /// <summary>
        /// Serialized amounts below 1 still count as 1.
        /// </summary>
        public int Amount => Mathf.Max(1, amount);
    }

    public sealed class Door : MonoBehaviour
    {
        [Header("Movement")]
        [SerializeField] private Vector3 openOffset = Vector3.up * 4.5f;
        [SerializeField, Min(.01f)] private float moveSpeed = 5f;

        [Header("Optional key lock")]
        [SerializeField] private bool unlockWithKeys;
        [SerializeField] private bool consumeKeys = true;
        [SerializeField] private List<KeyRequirement> requiredKeys = new();

        [Header("UI Win Settings")]
        
        [SerializeField] private GameObject gameWinUI; // Drag your Winning UI GameObject here
        [SerializeField] private Behaviour scriptToEnable;      // Drag the script to enable here
        [SerializeField] private bool triggerLevelCompletion = true;
        [SerializeField] private bool pauseGameOnWin = true;

        private Vector3 closed;
        private Vector3 open;
        private bool isOpen;
        private bool isUnlocked;

        public bool IsOpen => isOpen;
        public bool IsUnlocked => isUnlocked;

        private void Awake()
        {
            Configure();
        }

        public void Configure()
        {
            // The closed position is wherever the door is when this is called, so calling it while
            // the door is partly open shifts both endpoints.
            closed = transform.position;
            open = closed + openOffset;
        }

        public void SetOpen(bool value, bool force = false)
        {
            // force bypasses the lock without unlocking it.
            if (!force && unlockWithKeys && !isUnlocked)
            {
                return;
            }

            isOpen = value;
        }
        void OnTriggerEnter(Collider other)
        {
            if (unlockWithKeys && !isUnlocked)
            {
                if (requiredKeys == null || requiredKeys.Count == 0)
                {
                    Debug.LogWarning(
                        $"Key-locked door '{name}' has no key requirements configured.",
                        this);
                    return;
                }

                // Any collider under a PlayerController in the hierarchy counts as the player.
                var player = other.GetComponentInParent<PlayerController>();
                if (!player)
                {
                    return;
                }

                var inventory = player.Inventory;
                // Keys are checked before any are spent; with consumeKeys off, the door opens
                // while the keys stay in the inventory.
                if (!inventory || !inventory.HasKeys(requiredKeys))
                {
                    return;
                }

                if (consumeKeys && !inventory.TryConsumeKeys(requiredKeys))
                {
                    return;
                }

                isUnlocked = true;
                isOpen = true;

                if (scriptToEnable != null)
                {
                    scriptToEnable.enabled = true;
                }

                if (gameWinUI != null)
                {
                    gameWinUI.SetActive(true); // Activate the Winning UI prefab!
                }

                if (pauseGameOnWin)
                {
                    // A time scale of 0 pauses time-driven game updates.
                    Time.timeScale = 0f;
                }

                if (triggerLevelCompletion && LevelManager.Instance)
                {
                    LevelManager.Instance.CompleteCurrentLevel();
                }
            }
            else
            {
                Debug.LogWarning($"Door '{name}' is already open", this);
                return;
            }
        }

        private void FixedUpdate()
        {
            // At the default 5 units per second, a 4.5-unit offset takes 0.9 s to cover.
            transform.position = Vector3.MoveTowards(
                transform.position,
                isOpen ? open : closed,
                moveSpeed * Time.fixedDeltaTime);
        }

        public void ResetDoor()
        {
            isOpen = false;
            isUnlocked = false;
            // The position is set directly, with no travel.
            transform.position = closed;
        }
    }
}
