/*
 * Draws a flat colored ring under its GameObject using a looping LineRenderer on a hidden child
 * object. RefreshFromPlayerData, at most every 0.2 seconds, pulls the enabled flag, RGB color and
 * power state for a player through Plugin and feeds them to the three setters. Each setter ignores
 * unchanged values, and the two visibility setters route through UpdateCircleVisibility. The ring
 * is built on demand when the power is active and the circle enabled, and torn down, material
 * included, when either turns off or the component is destroyed.
 */
using UnityEngine;

namespace Sydabex.Valheim.OdinRedPowerMod
{
    /// <summary>
    /// Güç aktifken ve daire efekti açıkken oyuncunun ayak altında renkli bir zemin dairesi çizer.
    /// </summary>
    internal sealed class RedAuraVisual : MonoBehaviour
    {
        private const int CircleSegments = 64;
        private const float CircleWidth = 0.035f;

        /// <summary>
        /// _active and _circleEnabled must both be true for the ring to exist.
        /// </summary>
        private bool _active;
        private bool _circleEnabled = true;
        private Color _color = new Color(0.86f, 0.055f, 0.045f, 0.9f);
        /// <summary>
        /// Set once no shader is found, so later refreshes don't retry creation and re-log the
        /// warning each time.
        /// </summary>
        private bool _creationFailed;
        private bool _hasRefreshedPlayerData;
        private float _nextPlayerDataRefresh;

        private GameObject _circleObject;
        private LineRenderer _line;
        private Material _material;

        internal void RefreshFromPlayerData(Player player)
        {
            float now = Time.unscaledTime;
            // Throttled on unscaled time so pausing or time scaling doesn't affect it; the first
            // call always runs because _hasRefreshedPlayerData starts false.
            if (_hasRefreshedPlayerData && now < _nextPlayerDataRefresh)
            {
                return;
            }

            _hasRefreshedPlayerData = true;
            _nextPlayerDataRefresh = now + 0.2f;
            SetCircleEnabled(Plugin.GetPlayerBool(player, "sydabex.odinredpowermod.circle.enabled", true));
            SetCircleColor(new Color(
                Plugin.GetPlayerValue(player, "sydabex.odinredpowermod.circle.red", 0.86f),
                Plugin.GetPlayerValue(player, "sydabex.odinredpowermod.circle.green", 0.055f),
                Plugin.GetPlayerValue(player, "sydabex.odinredpowermod.circle.blue", 0.045f),
                0.9f));
            SetAuraActive(Plugin.IsPowerActive(player));
        }

        internal void SetAuraActive(bool active)
        {
            if (_active == active)
            {
                return;
            }

            _active = active;
            UpdateCircleVisibility();
        }

        internal void SetCircleEnabled(bool enabled)
        {
            if (_circleEnabled == enabled)
            {
                return;
            }

            _circleEnabled = enabled;
            UpdateCircleVisibility();
        }

        internal void SetCircleColor(Color color)
        {
            // Alpha is fixed at 0.9 and only RGB is compared, with changes below 0.005 per channel
            // ignored, so tiny drift in the settings doesn't reapply the color.
            color.a = 0.9f;
            if (Mathf.Abs(_color.r - color.r) < 0.005f &&
                Mathf.Abs(_color.g - color.g) < 0.005f &&
                Mathf.Abs(_color.b - color.b) < 0.005f)
            {
                return;
            }

            _color = color;
            ApplyColor();
        }

        private void UpdateCircleVisibility()
        {
            bool visible = _active && _circleEnabled;
            // Creation keys on _line and removal on _circleObject; RemoveCircle clears both so
            // they stay in step.
            if (visible && _line == null && !_creationFailed)
            {
                CreateCircle();
            }
            else if (!visible && _circleObject != null)
            {
                RemoveCircle();
            }
        }

        private void CreateCircle()
        {
            Shader shader = Shader.Find("Sprites/Default");
            if (shader == null)
            {
                shader = Shader.Find("Unlit/Color");
            }
            if (shader == null)
            {
                _creationFailed = true;
                Plugin.LogWarning("Zemin dairesi için uygun Unity shader'ı bulunamadı.");
                return;
            }

            // Queue 3000 is Unity's transparent queue, so the ring draws after opaque geometry.
            _material = new Material(shader)
            {
                name = "OdinRedPower_GroundCircle",
                hideFlags = HideFlags.HideAndDontSave,
                color = _color,
                renderQueue = 3000
            };

            _circleObject = new GameObject("OdinRedPower_GroundCircle");
            _circleObject.hideFlags = HideFlags.HideAndDontSave;
            // Parented in local coordinates so the ring follows the character; useWorldSpace is
            // off below for the same reason.
            _circleObject.transform.SetParent(transform, false);
            _circleObject.transform.localPosition = new Vector3(0f, GetGroundOffset(), 0f);
            _circleObject.transform.localRotation = Quaternion.identity;
            _circleObject.transform.localScale = Vector3.one;

            _line = _circleObject.AddComponent<LineRenderer>();
            _line.useWorldSpace = false;
            _line.loop = true;
            _line.positionCount = CircleSegments;
            _line.startWidth = CircleWidth;
            _line.endWidth = CircleWidth;
            _line.startColor = _color;
            _line.endColor = _color;
            _line.material = _material;
            _line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _line.receiveShadows = false;

            float radius = GetCircleRadius();
            Vector3[] points = new Vector3[CircleSegments];
            for (int i = 0; i < CircleSegments; i++)
            {
                // Sixty-four points evenly spaced in the local XZ plane; loop closes the last
                // segment back to the first.
                float angle = ((float)i / CircleSegments) * Mathf.PI * 2f;
                points[i] = new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
            }

            _line.SetPositions(points);
            ApplyColor();
        }

        private float GetGroundOffset()
        {
            CapsuleCollider capsule = GetComponent<CapsuleCollider>();
            if (capsule != null)
            {
                // Bottom of the capsule in this transform's local space, lifted by the line width:
                // center y 0.9 and height 1.8 give 0.035.
                return capsule.center.y - (capsule.height * 0.5f) + CircleWidth;
            }

            Collider collider = GetComponent<Collider>();
            if (collider != null)
            {
                Vector3 worldPoint = new Vector3(transform.position.x, collider.bounds.min.y + CircleWidth, transform.position.z);
                // Other colliders use the bottom of their world-space bounds, converted back to a
                // local height.
                return transform.InverseTransformPoint(worldPoint).y;
            }

            return 0.03f;
        }

        private float GetCircleRadius()
        {
            CapsuleCollider capsule = GetComponent<CapsuleCollider>();
            if (capsule != null)
            {
                // The ring sits 30% outside the capsule but never under 0.45: radius 0.4 gives
                // 0.52, radius 0.3 gives 0.45.
                return Mathf.Max(0.45f, capsule.radius * 1.3f);
            }

            return 0.72f;
        }

        private void ApplyColor()
        {
            if (_line != null)
            {
                _line.startColor = _color;
                _line.endColor = _color;
            }
            if (_material != null)
            {
                _material.color = _color;
            }
        }

        private void RemoveCircle()
        {
            if (_circleObject != null)
            {
                Destroy(_circleObject);
                _circleObject = null;
            }
            _line = null;
            if (_material != null)
            {
                Destroy(_material);
                _material = null;
            }
        }

        private void OnDestroy()
        {
            // Releases the ring and its material, which is not destroyed along with this
            // GameObject.
            RemoveCircle();
        }
    }
}
