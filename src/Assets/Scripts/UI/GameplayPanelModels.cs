/*
 * Declares the plain data structs and view interfaces for the gameplay HUD. The structs are
 * serializable, so they can be set in the inspector or passed by value to views. Each interface
 * lets a view take new data and hide or clear itself.
 */
using System;
using UnityEngine;

namespace Game.GameplayUI
{
    [Serializable]
    public struct CloneRecordingUIData
    {
        /// <summary>
        /// Elapsed and Duration are raw seconds; any fill ratio is computed by the view.
        /// </summary>
        public float Elapsed;
        public float Duration;
        public bool IsRecording;
        public bool IsWarning;
    }

    [Serializable]
    public struct InputPromptData
    {
        public string ActionId;
        public string BindingText;
        public string DisplayText;
        public Sprite InputIcon;
        public bool IsVisible;
        public bool IsAvailable;
        public bool IsHighlighted;
        /// <summary>
        /// Range only clamps the inspector slider; values set from code are not clamped.
        /// </summary>
        [Range(0, 1)] public float Progress;
        public UIButtonVisualState VisualState;
    }

    [Serializable]
    public struct SelectedObjectUIData
    {
        public Sprite Icon;
        public string Name;
        public string Type;
        public string State;
        public string Description;
        public InputPromptData ActionPrompt;
    }

    [Serializable]
    public struct SkillButtonUIData
    {
        public string Key;
        public string Title;
        public string Subtitle;
        public SkillButtonState State;
        /// <summary>
        /// Holds a 0 to 1 fraction, while RemainingSeconds carries the same time in seconds.
        /// </summary>
        [Range(0, 1)] public float Remaining;
        public float RemainingSeconds;
        public int ActiveClones;
    }

    public enum SkillButtonState
    {
        Ready,
        Recording,
        Replay,
        Cooldown,
        Unavailable
    }

    public enum UIButtonVisualState
    {
        Normal,
        Highlighted,
        Pressed,
        Selected,
        Recording,
        Completed,
        Disabled,
        Unavailable
    }

    public interface ICloneRecordingView
    {
        /// <summary>
        /// Views get the full state on each call, not just the changes.
        /// </summary>
        void SetState(CloneRecordingUIData data);
        void Hide();
    }

    public interface IInputPromptView
    {
        void SetData(InputPromptData data);
        void Hide();
    }

    public interface IResourceView
    {
        void SetValue(int value);
    }

    public interface ISelectedObjectView
    {
        void SetData(SelectedObjectUIData data);
        void Clear();
    }
}
