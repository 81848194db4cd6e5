/*
 * Defines a level asset that pairs a level id, display text and level type with the scene that
 * holds it. The fields are set in the editor and exposed read-only.
 */
using System; using UnityEngine;

namespace Game.LevelSystem {
[CreateAssetMenu(menuName="Game/Level System/Level Definition", fileName="LVL_NewLevel")]
public sealed class LevelDefinition : ScriptableObject {
 [SerializeField] string levelId; [SerializeField] string displayName;
 [SerializeField,TextArea] string description; [SerializeField] LevelType levelType;
 [SerializeField] string sceneId; [SerializeField] string scenePath;
 public string LevelId=>levelId; public string DisplayName=>displayName; public string Description=>description;
 public LevelType LevelType=>levelType; public string SceneId=>sceneId; public string ScenePath=>scenePath;
 /// <summary>
 /// Returns true only for non-blank strings made of lowercase letters, digits and underscores; for
 /// example "forest_01" passes and "Forest" or "" fails.
 /// </summary>
 bool IsValidId(string value){ if(string.IsNullOrWhiteSpace(value))return false; foreach(char c in value) if(!char.IsLower(c)&&!char.IsDigit(c)&&c!='_')return false; return true; }
}}
