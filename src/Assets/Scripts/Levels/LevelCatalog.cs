/*
 * Asset holding an ordered list of level definitions. Id lookups ignore case and skip null
 * entries, scene lookups match exactly, and the next level is the first non-null entry after the
 * match.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.LevelSystem
{
    [CreateAssetMenu(menuName = "Game/Level System/Level Catalog", fileName = "LevelCatalog")]
    public sealed class LevelCatalog : ScriptableObject
    {
        [SerializeField] List<LevelDefinition> levels = new();

        public IReadOnlyList<LevelDefinition> Levels => levels;

        public bool TryGetLevel(string levelId, out LevelDefinition definition)
        {
            // When ids repeat, the first match in list order wins.
            definition = levels.Find(x => x != null && string.Equals(x.LevelId, levelId, System.StringComparison.OrdinalIgnoreCase));
            return definition != null;
        }

        public bool ContainsLevel(string id)
        {
            return TryGetLevel(id, out _);
        }

        public bool ContainsScene(string id)
        {
            // Unlike id lookup, scene ids must match with the same case.
            return levels.Exists(x => x != null && x.SceneId == id);
        }

        public bool TryGetNextLevel(string levelId, out LevelDefinition definition)
        {
            definition = null;
            int index = levels.FindIndex(x => x != null && string.Equals(x.LevelId, levelId, System.StringComparison.OrdinalIgnoreCase));
            // An unknown id gives index -1, which ends the loop at once; for [A, null, C], the
            // next level after A is C, and after C there is none.
            for (int i = index + 1; index >= 0 && i < levels.Count; i++)
                if (levels[i])
                {
                    definition = levels[i];
                    return true;
                }

            return false;
        }
    }
}
