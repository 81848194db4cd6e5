/*
 * Instantiates the player prefab at the level's spawn point, or at the level's transform when none
 * is set. It moves the player into the level's scene, records its PlayerController and points the
 * follow camera at it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using EchoPlatformer;

namespace Game.LevelSystem {
public sealed partial class LevelManager {
 void SpawnPlayer(LevelBase level){
  if(!playerPrefab){Debug.LogError("LevelManager has no player prefab to spawn.",this);return;}
  Transform spawn=level.PlayerSpawnPoint?level.PlayerSpawnPoint:level.transform;
  GameObject player=Instantiate(playerPrefab,spawn.position,spawn.rotation); SceneManager.MoveGameObjectToScene(player,level.Scene);
  CurrentPlayer=player.GetComponent<PlayerController>(); if(followPlayer)followPlayer.Follow=player.transform; }
}}
