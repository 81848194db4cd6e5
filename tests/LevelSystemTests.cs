using System.Collections.Generic;
using Game.Frontend;
using Game.LevelSystem;
using Play;
using UnityEngine;
using Xunit;
using static Tests.Support;

namespace Tests
{
    public class LevelSystemTests
    {
        [Fact]
        public void Catalog_looks_up_ignoring_case_and_skips_empty_slots_to_the_next_level()
        {
            LevelDefinition first = GameScenes.Definition("level_01", "One", "", LevelType.Default, "A");
            LevelDefinition second = GameScenes.Definition("level_02", "Two", "", LevelType.Default, "B");
            var catalog = Set(ScriptableObject.CreateInstance<LevelCatalog>(), "levels", new List<LevelDefinition> { first, null, second });

            Assert.True(catalog.TryGetLevel("LEVEL_02", out LevelDefinition found));
            Assert.Same(second, found);
            Assert.False(catalog.TryGetLevel("level_03", out _));
            Assert.True(catalog.TryGetNextLevel("level_01", out LevelDefinition next));
            Assert.Same(second, next);
            Assert.False(catalog.TryGetNextLevel("level_02", out next));
            Assert.Null(next);
        }

        [Fact]
        public void Progression_keeps_completed_levels_and_the_last_one_played()
        {
            Host.Reset();
            ProgressionService.MarkCompleted("level_01");
            ProgressionService.SetLastPlayed("level_02");

            Assert.True(ProgressionService.IsCompleted("level_01"));
            Assert.False(ProgressionService.IsCompleted("level_02"));
            Assert.Equal("level_02", ProgressionService.LastPlayedLevelId);
            ProgressionService.ResetProgress();
            Assert.Equal("", ProgressionService.LastPlayedLevelId);
        }
    }
}
