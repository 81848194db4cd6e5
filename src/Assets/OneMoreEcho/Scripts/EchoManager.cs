/*
 * Runs one level of the echo game. It either builds a test level from primitives or binds the
 * player and pickups already placed in its own scene, then creates, queues, caps and removes
 * echoes made from recordings. A recording whose spawn capsule overlaps the player waits in a
 * queue that Update retries every frame. Echoes are kept in creation order, so index 0 is the
 * oldest: it is deleted once the count exceeds maxEchoes and is highlighted while it is next in
 * line. A level reset clears echoes, queued recordings, doors and pickup positions, then returns
 * the player to its spawn.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EchoPlatformer
{
    public sealed class EchoManager : MonoBehaviour
    {
        [SerializeField] private bool buildWorldOnAwake = true;
        [SerializeField] private EchoController echoPrefab;
        public float maxRecordDuration = 3f;
        public int maxEchoes = 2;
        public float killY = -5f;
        /// <summary>
        /// Counts every echo this manager has created. It only grows, so names and CreationOrder
        /// stay distinct after echoes are deleted.
        /// </summary>
        private int creationCounter;
        private readonly List<EchoController> echoes = new List<EchoController>();
        private readonly List<EchoLimitPickup> pickups = new List<EchoLimitPickup>();
        /// <summary>
        /// Recordings waiting because the player stands where their echo would appear, held in
        /// arrival order.
        /// </summary>
        private readonly Queue<EchoRecording> pendingSpawns = new Queue<EchoRecording>();
        /// <summary>
        /// The position ResetLevel returns the player to; set by BindPlayer or BuildWorld.
        /// </summary>
        private Vector3 playerSpawn;
        public PlayerController Player { get; private set; }
        public event System.Action EchoCapacityChanged;
        public event System.Action PlayerBound;
        public ActorInventory PlayerInventory => Player ? Player.Inventory : null;
        public IReadOnlyList<EchoController> Echoes => echoes;

        private void Awake()
        {
            // Echoes replay one recorded frame per physics tick, so fixing the tick at 60 per
            // second makes a frame count convert to seconds at that rate.
            Time.fixedDeltaTime = 1f / 60f;
            if (buildWorldOnAwake) BuildWorld();
            else BindSceneObjects();
        }

        public void SetSceneAuthoredMode() { buildWorldOnAwake = false; }
        public void SetEchoPrefab(EchoController prefab) { echoPrefab = prefab; }

        private void BindSceneObjects()
        {
            Player = this.FindInOwnScene<PlayerController>();
            if (Player) BindPlayer(Player);
            pickups.Clear();
            // This search covers every loaded scene, so pickups are filtered down to this
            // manager's own scene.
            foreach (EchoLimitPickup pickup in FindObjectsByType<EchoLimitPickup>(FindObjectsSortMode.None))
                if (pickup.gameObject.scene == gameObject.scene) pickups.Add(pickup);
            foreach (EchoLimitPickup pickup in pickups) if (pickup) pickup.Setup(this);
        }

        public void BindPlayer(PlayerController player)
        {
            // A null player or one from another scene is ignored, leaving the current binding as
            // it was.
            if (!player || player.gameObject.scene != gameObject.scene) return;
            Player = player;
            playerSpawn = player.transform.position;
            player.Setup(this);
            PlayerBound?.Invoke();
        }

        public void ResetForPlayerRespawn()
        {
            foreach (EchoRecording recording in pendingSpawns) recording.pathVisual?.Dispose();
            pendingSpawns.Clear();
            // Each echo first releases any pickup it holds and is then destroyed; the list is
            // cleared afterwards.
            foreach (EchoController echo in echoes.ToArray()) if (echo) echo.DeletePermanently();
            echoes.Clear();
            EchoCapacityChanged?.Invoke();
            foreach (Door door in FindObjectsByType<Door>(FindObjectsSortMode.None))
                if (door.gameObject.scene == gameObject.scene) door.ResetDoor();
            foreach (EchoLimitPickup pickup in pickups)
            {
                if (!pickup) continue;
                // Drop unparents the pickup and re-enables its physics before it is moved back to
                // the point Setup recorded.
                pickup.Drop();
                pickup.transform.position = pickup.SpawnPoint;
            }
            // ResetLevel restores Player afterwards; any other caller must bind a player again
            // through BindPlayer.
            Player = null;
        }

        public bool SpawnEcho(EchoRecording recording)
        {
            // Returns false when the spawn is deferred. Update later creates the queued echo
            // without any further call from the caller.
            if (IsPlayerBlockingSpawn(recording.spawnPoint, recording.facing)) { pendingSpawns.Enqueue(recording); return false; }
            CreateEcho(recording);
            return true;
        }

        private void Update()
        {
            // Runs exactly as many times as there were entries at the start, so a recording that
            // is still blocked and re-queued waits for the next frame instead of cycling
            // endlessly. Queue order is kept.
            for (int remaining = pendingSpawns.Count; remaining > 0; remaining--)
            {
                var recording = pendingSpawns.Dequeue();
                if (IsPlayerBlockingSpawn(recording.spawnPoint, recording.facing)) pendingSpawns.Enqueue(recording);
                else CreateEcho(recording);
            }
        }

        private void CreateEcho(EchoRecording recording)
        {
            EchoController echo;
            if (echoPrefab)
            {
                echo = Instantiate(echoPrefab, recording.spawnPoint, recording.facing);
                // creationCounter + 1 matches the order number Setup receives from the
                // pre-increment below.
                echo.name = $"Echo {creationCounter + 1} ({recording.kind})";
            }
            else
            {
                var go = CreatePrimitive($"Echo {creationCounter + 1} ({recording.kind})", PrimitiveType.Capsule, recording.spawnPoint, new Vector3(.9f, 1.5f, .9f),
                    recording.kind == EchoKind.Loop ? new Color(.4f, .65f, 1f) : new Color(.85f, .4f, 1f));
                ReplaceWithCharacterCollider(go);
                echo = go.AddComponent<EchoController>();
            }
            echo.Setup(this, recording, ++creationCounter);
            if (SoundManager.Instance != null) SoundManager.Instance.PlayAt(SoundId.Summon, recording.spawnPoint);
            echoes.Add(echo);
            // The cap is checked after adding. With maxEchoes 2, creating a third echo removes and
            // deletes echoes[0], leaving two.
            if (echoes.Count > maxEchoes)
            {
                EchoController oldest = echoes[0];
                echoes.RemoveAt(0);
                oldest.DeletePermanently();
            }
            UpdateDeletionWarning();
            EchoCapacityChanged?.Invoke();
        }

        private bool IsPlayerBlockingSpawn(Vector3 spawnPoint, Quaternion spawnRotation)
        {
            if (!Player) return false;
            // Uses the echo prefab's capsule, or the player's own when no prefab is set, since
            // fallback echoes get the same character collider as the player.
            CapsuleCollider collider = echoPrefab ? echoPrefab.GetComponent<CapsuleCollider>() : Player.GetComponent<CapsuleCollider>();
            if (!collider) return false;
            Vector3 scale = echoPrefab ? echoPrefab.transform.lossyScale : Player.transform.lossyScale;
            Vector3 center = spawnPoint + spawnRotation * Vector3.Scale(collider.center, scale);
            Vector3 axis = spawnRotation * Vector3.up;
            // Fallback example (radius 0.45, height 1.5, scale 0.9, 1.5, 0.9): radius becomes
            // 0.405 and the scaled height 2.25, so half = 1.125 − 0.405 = 0.72 and the end spheres
            // sit 0.72 above and below the center.
            float radius = collider.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.z));
            // The Max keeps half at zero or above when the capsule is shorter than its diameter,
            // turning the test into a sphere.
            float half = Mathf.Max(radius * 2f, collider.height * Mathf.Abs(scale.y)) * 0.5f - radius;
            Vector3 top = center + axis * half, bottom = center - axis * half;
            // Triggers are ignored, and only colliders under the player's transform, directly or
            // through their rigidbody, count as blocking.
            foreach (Collider overlap in Physics.OverlapCapsule(top, bottom, radius, ~0, QueryTriggerInteraction.Ignore))
                if (overlap && (overlap.transform.IsChildOf(Player.transform) || overlap.attachedRigidbody && overlap.attachedRigidbody.transform.IsChildOf(Player.transform))) return true;
            return false;
        }

        private void UpdateDeletionWarning()
        {
            // Clears the highlight from every echo before choosing again, so at most one echo
            // glows.
            foreach (EchoController echo in echoes) if (echo && echo.MarkedForDeletion) { echo.MarkedForDeletion = false; echo.GetComponent<Renderer>().material.DisableKeyword("_EMISSION"); }
            // At or above the cap, the next spawn deletes echoes[0]; two echoes with maxEchoes 2
            // marks the first. After RaiseEchoLimit lifts the cap to 3, the same check clears it.
            if (echoes.Count >= maxEchoes && echoes.Count > 0 && echoes[0])
            {
                echoes[0].MarkedForDeletion = true;
                echoes[0].GetComponent<Renderer>().material.EnableKeyword("_EMISSION");
                echoes[0].GetComponent<Renderer>().material.SetColor("_EmissionColor", new Color(.5f, .05f, .02f));
            }
        }

        public void ResetLevel(string reason)
        {
            // Saved because ResetForPlayerRespawn sets Player to null.
            PlayerController player = Player;
            ResetForPlayerRespawn();
            if (player)
            {
                Player = player;
                player.transform.position = playerSpawn;
                // Requires a Rigidbody on the player; its velocity is zeroed so no momentum
                // carries into the restarted level.
                player.GetComponent<Rigidbody>().linearVelocity = Vector3.zero;
                player.RestoreAfterLevelReset(reason);
            }
        }

        private T FindInOwnScene<T>() where T : Component
        {
            foreach (GameObject root in gameObject.scene.GetRootGameObjects())
            {
                // Includes inactive objects and returns the first match from the first root that
                // has one.
                T found = root.GetComponentInChildren<T>(true);
                if (found) return found;
            }
            return null;
        }

        public void DropPickupHeldBy(GameObject owner)
        {
            foreach (EchoLimitPickup pickup in pickups)
                if (pickup && pickup.Owner == owner) pickup.Drop();
        }

        public void UnregisterPickup(EchoLimitPickup pickup) { pickups.Remove(pickup); }
        /// <summary>
        /// Raising the cap can end the deletion warning, so the highlight is recomputed before
        /// listeners are notified.
        /// </summary>
        public void RaiseEchoLimit() { maxEchoes++; UpdateDeletionWarning(); EchoCapacityChanged?.Invoke(); }

        public void BuildWorld()
        {
            Physics.defaultSolverIterations = 12; Physics.defaultSolverVelocityIterations = 4;
            RenderSettings.ambientLight = new Color(.55f, .58f, .68f);
            Camera cam = Camera.main;
            // A tagged camera with an audio listener is created only when Camera.main finds none.
            if (!cam) { var go = new GameObject("Main Camera") { tag = "MainCamera" }; cam = go.AddComponent<Camera>(); go.AddComponent<AudioListener>(); }
            cam.backgroundColor = new Color(.06f, .08f, .14f); cam.fieldOfView = 55f;
            var sun = new GameObject("Directional Light"); var light = sun.AddComponent<Light>(); light.type = LightType.Directional; light.intensity = 1.3f;
            sun.transform.rotation = Quaternion.Euler(45f, -35f, 0f);
            CreateBlock("Start Ground", new Vector3(-8,-.5f,0), new Vector3(12,1,5));
            CreateBlock("Pit Landing", new Vector3(1.5f,-.5f,0), new Vector3(4,1,5));
            CreateBlock("High Ledge", new Vector3(6,2.2f,0), new Vector3(4,.8f,5));
            CreateBlock("Anchor Landing", new Vector3(11,-.5f,0), new Vector3(5,1,5));
            CreateBlock("Door Hall", new Vector3(18,-.5f,0), new Vector3(9,1,5));
            CreateBlock("Stun Hall", new Vector3(26,-.5f,0), new Vector3(6,1,5));
            CreateBlock("Final Ground", new Vector3(35,-.5f,0), new Vector3(12,1,5));
            CreateBlock("Boundary Back", new Vector3(10,1.5f,2.65f), new Vector3(60,5,.3f));
            CreateBlock("Boundary Front", new Vector3(10,1.5f,-2.65f), new Vector3(60,5,.3f));
            var platform = CreatePrimitive("Moving Platform", PrimitiveType.Cube, new Vector3(13,.8f,0), new Vector3(2.5f,.35f,2.4f), new Color(.2f,.8f,.75f));
            // Kinematic, so MovingPlatform moves it with MovePosition rather than by simulated
            // forces.
            platform.AddComponent<Rigidbody>().isKinematic = true;
            platform.AddComponent<MovingPlatform>().offset = new Vector3(0,2.5f,0);
            var doorGo = CreatePrimitive("Door", PrimitiveType.Cube, new Vector3(19,1.5f,0), new Vector3(.7f,4,4.7f), new Color(.8f,.25f,.2f));
            doorGo.AddComponent<Rigidbody>().isKinematic = true; Door door = doorGo.AddComponent<Door>(); door.Configure();
            var plateGo = CreatePrimitive("Pressure Plate", PrimitiveType.Cube, new Vector3(15.8f,.08f,0), new Vector3(1.7f,.16f,2f), new Color(.9f,.55f,.1f));
            plateGo.GetComponent<BoxCollider>().isTrigger = true; plateGo.AddComponent<PressurePlate>().door = door;
            var zone = CreatePrimitive("Stun Zone", PrimitiveType.Cube, new Vector3(25.5f,.4f,0), new Vector3(2,.8f,4), new Color(.95f,.75f,.15f,.45f));
            zone.GetComponent<BoxCollider>().isTrigger = true; zone.AddComponent<StunZone>();
            var hazard = CreatePrimitive("Damage Hazard", PrimitiveType.Cube, new Vector3(32,.15f,0), new Vector3(2.2f,.3f,4), new Color(1,.1f,.12f));
            hazard.GetComponent<BoxCollider>().isTrigger = true; hazard.AddComponent<Hazard>().reason = "Spikes";
            var pickup = CreatePrimitive("Echo Limit Upgrade", PrimitiveType.Sphere, new Vector3(29,2.2f,0), Vector3.one*.65f, new Color(.2f,1,.35f));
            // A trigger sphere on a rotation-locked Rigidbody; EchoLimitPickup toggles isKinematic
            // on it while carried.
            pickup.GetComponent<SphereCollider>().isTrigger = true; pickup.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation;
            // Registered here because this path does not go through BindSceneObjects.
            EchoLimitPickup pickupComponent = pickup.AddComponent<EchoLimitPickup>(); pickupComponent.Setup(this); pickups.Add(pickupComponent);
            playerSpawn = new Vector3(-11, 1.2f, 0);
            GameObject playerGo = CreatePrimitive("Player", PrimitiveType.Capsule, playerSpawn, new Vector3(.9f,1.5f,.9f), new Color(.25f,1,.45f));
            ReplaceWithCharacterCollider(playerGo);
            // The player is set up before PlayerBound fires and before the camera targets it.
            Player = playerGo.AddComponent<PlayerController>(); Player.Setup(this); PlayerBound?.Invoke();
            cam.gameObject.AddComponent<FollowCamera>().target = playerGo.transform;
            // Matches the offset FollowCamera aims for, so the first frames do not sweep in from
            // elsewhere.
            cam.transform.position = playerSpawn + new Vector3(0,5.5f,-11);
            AddStationLabel(new Vector3(-9,.4f,0), "1 LOOP / GAP");
            AddStationLabel(new Vector3(4.8f,3.1f,0), "2 ECHO JUMP");
            AddStationLabel(new Vector3(10,.4f,0), "3 ANCHOR");
            AddStationLabel(new Vector3(17,.4f,0), "4 PLATE + DOOR");
            AddStationLabel(new Vector3(24.8f,.4f,0), "5 STUN RECORD");
            AddStationLabel(new Vector3(28.5f,.4f,0), "6/7 LIMIT + PICKUP");
            AddStationLabel(new Vector3(34,.4f,0), "8 DAMAGE");
        }

        private void ReplaceWithCharacterCollider(GameObject go)
        {
            Collider old = go.GetComponent<Collider>();
            // In play mode Destroy is deferred to the end of the frame, so the new capsule is
            // added while the old collider still exists; outside play mode it is removed at once.
            if (Application.isPlaying) Destroy(old); else DestroyImmediate(old);
            CapsuleCollider cc = go.AddComponent<CapsuleCollider>();
            cc.height = 1.5f; cc.radius = .45f;
            Rigidbody rb = go.AddComponent<Rigidbody>(); rb.constraints = RigidbodyConstraints.FreezeRotation; rb.mass = 2;
            // The body's built-in gravity is off.
            rb.linearDamping = 0; rb.angularDamping = 10; rb.useGravity = false;
            go.AddComponent<CharacterMotor>(); go.AddComponent<CrushDetector>();
        }
        private GameObject CreateBlock(string name, Vector3 position, Vector3 scale) { return CreatePrimitive(name, PrimitiveType.Cube, position, scale, new Color(.22f,.25f,.34f)); }
        private GameObject CreatePrimitive(string name, PrimitiveType type, Vector3 position, Vector3 scale, Color color)
        {
            GameObject go = GameObject.CreatePrimitive(type); go.name = name; go.transform.SetPositionAndRotation(position, Quaternion.identity); go.transform.localScale = scale;
            // Uses the URP Lit shader when it is found and Standard otherwise; every object gets
            // its own material.
            Material m = new Material(Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard")); m.color = color; go.GetComponent<Renderer>().material = m;
            return go;
        }
        private void AddStationLabel(Vector3 position, string text)
        {
            GameObject go = new GameObject("Label " + text) { transform = { position = position + Vector3.up * 2.5f } };
            TextMesh label = go.AddComponent<TextMesh>(); label.text = text; label.anchor = TextAnchor.MiddleCenter; label.alignment = TextAlignment.Center;
            label.fontSize = 42; label.characterSize = .08f; label.color = Color.white; go.transform.rotation = Quaternion.identity;
        }
    }
}
