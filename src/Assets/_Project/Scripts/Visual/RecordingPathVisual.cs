/*
 * Draws the path of a recording in progress as a world-space line under a new root object, with an
 * optional marker prefab at the spawn point. AddPoint extends the line only after the position has
 * moved at least the point spacing. The caller ends the path in one of two ways: Complete keeps it
 * and hides an Anchor's marker, while Dispose destroys the material and the whole root.
 */
using UnityEngine;

namespace EchoPlatformer
{
    public sealed class RecordingPathVisual
    {
        private readonly GameObject root;
        private readonly GameObject marker;
        private readonly LineRenderer line;
        /// <summary>
        /// Stored squared so AddPoint can compare against sqrMagnitude without a square root. For
        /// example, a spacing of 0.06 becomes 0.0036.
        /// </summary>
        private readonly float pointSpacingSqr;
        private Vector3 lastPoint;
        private RecordingPathVisual(Vector3 spawnPoint, EchoKind kind, GameObject markerPrefab, float width, float pointSpacing)
        {
            root = new GameObject($"Recording Path ({kind})"); root.transform.position = Vector3.zero;
            if (markerPrefab) marker = Object.Instantiate(markerPrefab, spawnPoint, Quaternion.identity, root.transform);
            line = root.AddComponent<LineRenderer>();
            // The line starts with one point at the spawn position, so the path begins where the
            // recording began.
            line.useWorldSpace = true; line.loop = false; line.positionCount = 1;
            line.SetPosition(0, spawnPoint); line.startWidth = width; line.endWidth = width;
            line.numCapVertices = 4; line.numCornerVertices = 2;
            Color c = kind == EchoKind.Anchor ? new Color(0.2f, 0.85f, 1f, 0.9f) : new Color(0.9f, 0.35f, 1f, 0.9f);
            // The end colour keeps the start colour's hue but fades to 0.25 alpha.
            line.startColor = c; line.endColor = new Color(c.r, c.g, c.b, 0.25f);
            Shader shader = Shader.Find("Sprites/Default");
            // If the shader is not found, the line keeps its default material.
            if (shader) { Material mat = new Material(shader); mat.color = Color.white; line.material = mat; }
            lastPoint = spawnPoint;
            pointSpacingSqr = pointSpacing * pointSpacing;
        }

        public static RecordingPathVisual Create(Vector3 spawnPoint, EchoKind kind, GameObject markerPrefab, float width, float pointSpacing)
        {
            return new RecordingPathVisual(spawnPoint, kind, markerPrefab, width, pointSpacing);
        }

        public void AddPoint(Vector3 position)
        {
            // Skips the point if the root is gone or the move is too small. For example, with a
            // spacing of 0.06, a 0.05 move (0.0025 < 0.0036) is skipped, while a 0.07 move is
            // added.
            if (!root || (position - lastPoint).sqrMagnitude < pointSpacingSqr) return;
            int index = line.positionCount;
            line.positionCount = index + 1;
            line.SetPosition(index, position);
            lastPoint = position;
        }

        public void Complete(EchoKind kind)
        {
            // Loop paths keep their marker visible.
            if (kind == EchoKind.Anchor && marker) marker.SetActive(false);
        }

        public void Dispose()
        {
            if (!root) return;
            // A material created with new Material is not destroyed along with the GameObject, so
            // it is destroyed explicitly first.
            if (line && line.material) Object.Destroy(line.material);
            Object.Destroy(root);
        }
    }
}
