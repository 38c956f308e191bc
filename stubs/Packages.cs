// Stands in for Unity: the Tilemap, UI, TextMeshPro, Cinemachine and Input System packages, with only the members the project calls.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.Tilemaps
{
    public class TileBase : Object
    {
    }

    public class Tile : TileBase
    {
    }

    // A grid of 1-unit cells with its origin at the world origin.
    public class Tilemap : Behaviour
    {
        private Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();

        public void SetTile(Vector3Int position, TileBase tile)
        {
            tiles[position] = tile;
        }

        /// <summary>
        /// Unlike Unity, where SetTile with a null tile removes the cell, this stub keeps the null
        /// under its key, so HasTile and cellBounds still count that cell.
        /// </summary>
        public bool HasTile(Vector3Int position)
        {
            return tiles.ContainsKey(position);
        }

        public BoundsInt cellBounds
        {
            get
            {
                if (tiles.Count == 0) return new BoundsInt();
                return new BoundsInt
                {
                    min = new Vector3Int(tiles.Keys.Min(p => p.x), tiles.Keys.Min(p => p.y), tiles.Keys.Min(p => p.z)),
                    max = new Vector3Int(tiles.Keys.Max(p => p.x) + 1, tiles.Keys.Max(p => p.y) + 1, tiles.Keys.Max(p => p.z) + 1)
                };
            }
        }

        public Vector3 GetCellCenterWorld(Vector3Int position)
        {
            return new Vector3(position.x + 0.5f, position.y + 0.5f, position.z);
        }

        public Vector3Int WorldToCell(Vector3 position)
        {
            return new Vector3Int((int)System.Math.Floor(position.x), (int)System.Math.Floor(position.y), (int)System.Math.Floor(position.z));
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public class Image : Graphic
    {
        public float fillAmount = 1f;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text = "";
    }
}

namespace Unity.Cinemachine
{
    public struct LensSettings
    {
        public float OrthographicSize;
    }

    // Moves its own transform toward Follow each frame, easing by the composer's damping; like the
    // position composer, it keeps its own depth behind the target.
    public class CinemachineCamera : MonoBehaviour
    {
        public LensSettings Lens = new LensSettings { OrthographicSize = 10f };
        public Transform Follow;

        private void Update()
        {
            if (Follow == null) return;
            CinemachinePositionComposer composer = GetComponent<CinemachinePositionComposer>();
            // Only the x damping is read, and it is used for both axes; Cinemachine's position
            // composer damps x, y and z separately.
            float damping = composer != null ? composer.Damping.x : 0f;
            // With damping d the camera has closed all but about 1% of the gap after d seconds.
            float t = damping <= 0f ? 1f : 1f - (float)System.Math.Exp(-4.6 * Time.deltaTime / damping);
            Vector3 goal = new Vector3(Follow.position.x, Follow.position.y, transform.position.z);
            transform.position = Vector3.Lerp(transform.position, goal, t);
        }
    }

    public class CinemachinePositionComposer : MonoBehaviour
    {
        public Vector3 Damping = new Vector3(1f, 1f, 1f);
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        internal int pressedFrame = -1;

        public bool wasPressedThisFrame
        {
            get { return pressedFrame == Time.frameCount; }
        }
    }

    public class AxisControl
    {
        private float fed;
        private int fedFrame = -1;

        public float value
        {
            get { return fedFrame == Time.frameCount ? fed : 0f; }
        }

        internal void Feed(float v, int frame)
        {
            fed = v;
            fedFrame = frame;
        }
    }

    public class Vector2Control
    {
        public AxisControl y = new AxisControl();
    }
}

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9
    }

    public class Keyboard
    {
        public static Keyboard current = new Keyboard();
        private Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        public KeyControl this[Key key]
        {
            get
            {
                if (!keys.ContainsKey(key)) keys[key] = new KeyControl();
                return keys[key];
            }
        }
    }

    public class Mouse
    {
        public static Mouse current = new Mouse();
        public Vector2Control scroll = new Vector2Control();
    }
}
