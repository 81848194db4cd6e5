/*
 * Shows the clone-recording panel with progress, remaining time, a warning state and a
 * finish-early prompt.
 */
using UnityEngine; using UnityEngine.UI;
namespace Game.GameplayUI {
public sealed class CloneRecordingView : PanelViewBase, ICloneRecordingView {
 [SerializeField] Text recordingLabel; [SerializeField] ProgressDisplayView progress; [SerializeField] InputPromptView finishEarlyPrompt; [SerializeField] GameObject recordingEffect;
 CloneRecordingUIData data;
 /// <summary>
 /// The panel is shown or hidden first, and the refresh still runs when it is hidden.
 /// </summary>
 public void SetState(CloneRecordingUIData v){data=v;if(v.IsRecording)Show();else Hide();Refresh();}
 /// <summary>
 /// Duration is floored at 0.001 to avoid dividing by zero; elapsed 2 of 5 gives progress 0.4 and 3
 /// seconds left.
 /// </summary>
 public override void Refresh(){ float d=Mathf.Max(.001f,data.Duration); if(recordingLabel)recordingLabel.text="RECORDING"; progress.SetProgress(data.Elapsed/d); progress.SetTime(d-data.Elapsed); progress.SetWarning(data.IsWarning); if(recordingEffect)recordingEffect.SetActive(data.IsRecording); }
 public void SetFinishPrompt(InputPromptData v)=>finishEarlyPrompt.SetData(v);
}}
