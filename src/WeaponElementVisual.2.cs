/*
 * Builds and animates a glow, a point light, particles, a trail and, for element 2, a flickering
 * lightning arc along the blade of the object this component sits on, while its player holds a
 * Swords-skill weapon and the effect is enabled. Initialize stores the player and builds at once.
 * Update then polls equipment and settings every 0.25 unscaled seconds, rebuilding only when the
 * element changes or the effect is missing, and animates the glow and lightning every frame. All
 * sub-effects hang under one root object, so RemoveEffect tears them down with one Destroy plus
 * the runtime material. The static helpers strip duplicate components from a player, or all of
 * them once no sword is held.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Sydabex.Valheim.OdinRedPowerMod {
    internal sealed class WeaponElementVisual : MonoBehaviour {
        /// <summary>
        /// Polling uses unscaled time, so equip and setting changes are still noticed while
        /// Time.timeScale is zero.
        /// </summary>
        private const float SettingsRefreshInterval = 0.25f;
        /// <summary>
        /// Name of the root object that parents every sub-effect; destroying it removes all of them
        /// together.
        /// </summary>
        private const string EffectObjectName = "OdinRedPower_WeaponEffect";
        /// <summary>
        /// The first and last points stay on the blade line; the five between are jittered on each
        /// flash.
        /// </summary>
        private const int LightningPointCount = 7;

        private Player _player;
        private GameObject _effectRoot;
        private Material _effectMaterial;
        private ParticleSystem _particles;
        private LineRenderer _glowHalo;
        private LineRenderer _glowLine;
        private LineRenderer _glowCore;
        private LineRenderer _lightningLine;
        private TrailRenderer _trail;
        private Light _bladeLight;
        /// <summary>
        /// Blade geometry is in this transform's local space, set once per build by CreateEffect
        /// and read by the lines, light, particles, trail and lightning.
        /// </summary>
        private Vector3 _bladeStart;
        private Vector3 _bladeEnd;
        private Vector3 _bladeCenter;
        private Vector3 _bladeSize;
        /// <summary>
        /// -1 means no active effect; it also keeps Update from running the lightning code, which
        /// runs only for element 2.
        /// </summary>
        private int _element = -1;
        /// <summary>
        /// Starts at 0, so the first Update polls at once.
        /// </summary>
        private float _nextSettingsRefresh;
        /// <summary>
        /// Lightning timing uses scaled Time.time, so unlike polling the arc stops flickering while
        /// the game is paused.
        /// </summary>
        private float _nextLightningTime;
        private float _lightningEndTime;

        /// <summary>
        /// The forced refresh builds even though no element was recorded yet; it does not check for
        /// a sword, so the first poll in Update removes the effect again if none is equipped.
        /// </summary>
        internal void Initialize(Player player) {
            _player = player;
            RefreshSettings(force: true);
        }

        /// <summary>
        /// Finds components on inactive children too. A null keep removes every one; otherwise all
        /// components on the kept GameObject survive. RemoveEffect runs here and again from
        /// OnDestroy; the second call finds the fields already cleared.
        /// </summary>
        internal static void RemoveOtherEffects(Player player, GameObject keep) {
            if (player == null) {
                return;
            }

            WeaponElementVisual[] effects = player.GetComponentsInChildren<WeaponElementVisual>(true);
            for (int i = 0; i < effects.Length; i++) {
                WeaponElementVisual effect = effects[i];
                if (effect == null) {
                    continue;
                }
                if (keep != null && effect.gameObject == keep) {
                    continue;
                }
                effect._element = -1;
                effect.RemoveEffect();
                Destroy(effect);
            }
        }

        /// <summary>
        /// The single-component lookup returns early when no effect exists, so the array search in
        /// RemoveOtherEffects only runs when there is something to remove.
        /// </summary>
        internal static void CleanupIfNoSwordEquipped(Player player) {
            if (player == null || IsSwordCurrentlyEquipped(player)) {
                return;
            }

            WeaponElementVisual existing = player.GetComponentInChildren<WeaponElementVisual>(true);
            if (existing != null) {
                RemoveOtherEffects(player, keep: null);
            }
        }

        /// <summary>
        /// A component added without Initialize finds its Player among its parents; with none
        /// found, it clears any effect each frame and does nothing else.
        /// </summary>
        private void Update() {
            if (_player == null) {
                _player = GetComponentInParent<Player>();
                if (_player == null) {
                    RemoveEffect();
                    return;
                }
            }

            if (Time.unscaledTime >= _nextSettingsRefresh) {
                _nextSettingsRefresh = Time.unscaledTime + SettingsRefreshInterval;
                // Losing the sword resets the element and skips this frame's animation; the next
                // poll after a sword returns finds no root and rebuilds.
                if (!IsSwordCurrentlyEquipped(_player)) {
                    _element = -1;
                    RemoveEffect();
                    return;
                }
                RefreshSettings(force: false);
            }

            // Glow pulsing runs every frame, not just on polls.
            if (_effectRoot != null) {
                UpdateGlow();
            }

            if (_element == 2 && _lightningLine != null) {
                UpdateLightning();
            }
        }

        /// <summary>
        /// Rebuilds the effect from the player's stored settings, or removes it when disabled or
        /// when the player is gone.
        /// </summary>
        private void RefreshSettings(bool force) {
            if (_player == null) {
                RemoveEffect();
                return;
            }

            // Unity's overloaded == reports a root destroyed elsewhere as null; the material left
            // behind by that root is released here before anything is rebuilt.
            if (_effectRoot == null && _effectMaterial != null) {
                Destroy(_effectMaterial);
                _effectMaterial = null;
            }

            bool enabled = Plugin.GetPlayerBool(_player, "sydabex.odinredpowermod.weaponfx.enabled", false);
            // The index is clamped to 0..6; every per-element table lists cases up to 5, and its
            // default branch covers 6.
            int element = Mathf.Clamp(Plugin.GetPlayerInt(_player, "sydabex.odinredpowermod.weaponfx.element", 0), 0, 6);
            if (!enabled) {
                _element = -1;
                RemoveEffect();
                return;
            }

            // An unforced poll leaves an existing effect of the same element alone. A changed
            // element, for example 1 becoming 3, or a missing root falls through to a full
            // rebuild.
            if (!force && _effectRoot != null && element == _element) {
                return;
            }

            RemoveEffect();
            // _element must be set before CreateEffect, because CreateTrail reads the field rather
            // than the parameter.
            _element = element;
            CreateEffect(element);
        }

        /// <summary>
        /// Measures the blade, then creates the root and its sub-effects under this transform.
        /// </summary>
        private void CreateEffect(int element) {
            Bounds bounds = CalculateLocalBounds();
            _bladeSize = bounds.size;
            int axis = GetLongestAxis(_bladeSize);
            // minimumLength only matters when the longest side is under 0.1, and then the clamp
            // always yields 0.45. Example: size (0.05, 0.02, 0.08) gives axis 2 and z becomes
            // 0.45. This changes only _bladeSize, which feeds the particle box and lightning
            // offset; start and end still come from the real bounds.
            float minimumLength = Mathf.Clamp(_bladeSize[axis], 0.45f, 3.5f);
            if (_bladeSize[axis] < 0.1f) {
                _bladeSize[axis] = minimumLength;
            }

            float axisMinimum = bounds.min[axis];
            float axisMaximum = bounds.max[axis];
            // The blade runs from the bounds end nearer the local origin toward the farther end,
            // and a tie counts as positive. Example: min -0.1, max 1.1 gives start -0.1 + 0.18 ×
            // 1.2 = 0.116 and end -0.1 + 0.96 × 1.2 = 1.052.
            bool tipPositive = Mathf.Abs(axisMinimum) <= Mathf.Abs(axisMaximum);
            float start = tipPositive ? Mathf.Lerp(axisMinimum, axisMaximum, 0.18f) : Mathf.Lerp(axisMaximum, axisMinimum, 0.18f);
            float end = tipPositive ? Mathf.Lerp(axisMinimum, axisMaximum, 0.96f) : Mathf.Lerp(axisMaximum, axisMinimum, 0.96f);
            // Both endpoints keep the bounds center on the other two axes, so the line runs down
            // the middle of the box.
            _bladeStart = SetAxis(bounds.center, axis, start);
            _bladeEnd = SetAxis(bounds.center, axis, end);
            _bladeCenter = (_bladeStart + _bladeEnd) * 0.5f;
            float lineLength = Vector3.Distance(_bladeStart, _bladeEnd);

            // The root gets an identity local transform, so the blade points computed in this
            // transform's space can be used unchanged by its children.
            _effectRoot = new GameObject(EffectObjectName);
            _effectRoot.transform.SetParent(transform, false);
            _effectRoot.transform.localPosition = Vector3.zero;
            _effectRoot.transform.localRotation = Quaternion.identity;
            _effectRoot.transform.localScale = Vector3.one;

            Color color = GetElementColor(element);
            // The material comes first so each renderer can take it; if no shader is found it
            // stays null and the renderers keep their defaults.
            CreateEffectMaterial(color);
            CreateGlowLine(color, lineLength);
            CreateBladeLight(color, lineLength);
            CreateParticleSystem(color, axis, lineLength, element);
            CreateTrail(color, lineLength);
            if (element == 2) {
                CreateLightningLine(color, lineLength);
            }
        }

        /// <summary>
        /// Returns the combined bounds of this object's renderers in its own local space.
        /// </summary>
        private Bounds CalculateLocalBounds() {
            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
            Vector3 minimum = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            Vector3 maximum = new Vector3(float.NegativeInfinity, float.NegativeInfinity, float.NegativeInfinity);
            bool found = false;

            for (int i = 0; i < renderers.Length; i++) {
                Renderer renderer = renderers[i];
                // Trail, line and particle renderers are skipped. Destroy is deferred, so during a
                // rebuild the old effect's renderers can still be found here and would otherwise
                // inflate the blade.
                if (renderer == null || renderer is TrailRenderer || renderer is LineRenderer || renderer is ParticleSystemRenderer) {
                    continue;
                }
                MeshFilter meshFilter = renderer.GetComponent<MeshFilter>();
                // A shared mesh gives tight mesh-space bounds; other renderers fall back to their
                // world-space AABB, which is looser when rotated.
                if (meshFilter != null && meshFilter.sharedMesh != null) {
                    AddLocalBounds(meshFilter.sharedMesh.bounds, renderer.transform, ref minimum, ref maximum, ref found);
                    continue;
                }
                AddWorldBounds(renderer.bounds, ref minimum, ref maximum, ref found);
            }

            if (!found) {
                // With nothing measured, a default blade 0.9 long is used, running from the origin
                // to z 0.9 and 0.08 thick.
                return new Bounds(new Vector3(0f, 0f, 0.45f), new Vector3(0.08f, 0.08f, 0.9f));
            }

            return new Bounds((minimum + maximum) * 0.5f, maximum - minimum);
        }

        /// <summary>
        /// All eight corners are moved into this space, because after rotation any corner can be an
        /// extreme.
        /// </summary>
        private void AddLocalBounds(Bounds bounds, Transform source, ref Vector3 minimum, ref Vector3 maximum, ref bool found) {
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            for (int x = 0; x < 2; x++) {
                for (int y = 0; y < 2; y++) {
                    for (int z = 0; z < 2; z++) {
                        Vector3 point = new Vector3(x == 0 ? min.x : max.x, y == 0 ? min.y : max.y, z == 0 ? min.z : max.z);
                        point = transform.InverseTransformPoint(source.TransformPoint(point));
                        Encapsulate(point, ref minimum, ref maximum, ref found);
                    }
                }
            }
        }

        private void AddWorldBounds(Bounds bounds, ref Vector3 minimum, ref Vector3 maximum, ref bool found) {
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            for (int x = 0; x < 2; x++) {
                for (int y = 0; y < 2; y++) {
                    for (int z = 0; z < 2; z++) {
                        Vector3 point = new Vector3(x == 0 ? min.x : max.x, y == 0 ? min.y : max.y, z == 0 ? min.z : max.z);
                        // Only the world box's corners are converted, so the result boxes a box
                        // and can be larger than the mesh.
                        point = transform.InverseTransformPoint(point);
                        Encapsulate(point, ref minimum, ref maximum, ref found);
                    }
                }
            }
        }

        /// <summary>
        /// The first point replaces the infinities that start the search; found records that at
        /// least one point was added.
        /// </summary>
        private static void Encapsulate(Vector3 point, ref Vector3 minimum, ref Vector3 maximum, ref bool found) {
            minimum = Vector3.Min(minimum, point);
            maximum = Vector3.Max(maximum, point);
            found = true;
        }

        /// <summary>
        /// Ties favour x, then y. Example: (0.1, 0.1, 0.9) gives 2; (0.5, 0.5, 0.2) gives 0.
        /// </summary>
        private static int GetLongestAxis(Vector3 size) {
            if (size.x >= size.y && size.x >= size.z) {
                return 0;
            }
            return size.y >= size.z ? 1 : 2;
        }

        /// <summary>
        /// Vector3 is a struct, so the caller's vector is not changed; the modified copy is
        /// returned.
        /// </summary>
        private static Vector3 SetAxis(Vector3 vector, int axis, float value) {
            vector[axis] = value;
            return vector;
        }

        /// <summary>
        /// Tries three shaders in turn; with none found, no material is made and every renderer
        /// keeps its default.
        /// </summary>
        private void CreateEffectMaterial(Color color) {
            Shader shader = Shader.Find("Particles/Standard Unlit");
            if (shader == null) {
                shader = Shader.Find("Legacy Shaders/Particles/Alpha Blended");
            }
            if (shader == null) {
                shader = Shader.Find("Sprites/Default");
            }
            if (shader == null) {
                return;
            }

            _effectMaterial = new Material(shader);
            _effectMaterial.name = "OdinRedPower_WeaponEffectMaterial";
            // HideAndDontSave keeps the runtime material out of the hierarchy and scene saves,
            // which is why it has to be destroyed explicitly; queue 3000 is Unity's transparent
            // queue.
            _effectMaterial.hideFlags = HideFlags.HideAndDontSave;
            _effectMaterial.color = color;
            _effectMaterial.renderQueue = 3000;
        }

        /// <summary>
        /// Three stacked lines: a wide faint halo, the body, and a narrow near-white core. Widths
        /// scale with length and are clamped; at length 1 they are 0.092, 0.042 and 0.022. The
        /// alphas set here are replaced by UpdateGlow on the next frame.
        /// </summary>
        private void CreateGlowLine(Color color, float bladeLength) {
            float coreWidth = Mathf.Clamp(bladeLength * 0.022f, 0.009f, 0.03f);
            float lineWidth = Mathf.Clamp(bladeLength * 0.042f, 0.016f, 0.055f);
            float haloWidth = Mathf.Clamp(bladeLength * 0.092f, 0.035f, 0.115f);
            _glowHalo = CreateGlowLayer("OdinRedPower_GlowHalo", color, haloWidth, 0.18f, 0.1f);
            // A GameObject can hold only one renderer, so the body sits on the root and the halo
            // and core each get a child object.
            _glowLine = _effectRoot.AddComponent<LineRenderer>();
            ConfigureGlowLayer(_glowLine, color, lineWidth, 0.42f, 0.36f);
            _glowCore = CreateGlowLayer("OdinRedPower_GlowCore", Color.Lerp(color, Color.white, 0.74f), coreWidth, 0.98f, 0.82f);
        }

        private LineRenderer CreateGlowLayer(string objectName, Color color, float width, float startAlpha, float endAlpha) {
            GameObject layerObject = new GameObject(objectName);
            layerObject.transform.SetParent(_effectRoot.transform, false);
            LineRenderer line = layerObject.AddComponent<LineRenderer>();
            ConfigureGlowLayer(line, color, width, startAlpha, endAlpha);
            return line;
        }

        /// <summary>
        /// Points are local, so the line moves with the weapon, and the end width is 42% of the
        /// start width, so it tapers toward the tip.
        /// </summary>
        private void ConfigureGlowLayer(LineRenderer line, Color color, float width, float startAlpha, float endAlpha) {
            line.useWorldSpace = false;
            line.positionCount = 2;
            line.SetPosition(0, _bladeStart);
            line.SetPosition(1, _bladeEnd);
            line.startWidth = width;
            line.endWidth = width * 0.42f;
            Color startColor = color;
            startColor.a = startAlpha;
            Color endColor = color;
            endColor.a = endAlpha;
            line.startColor = startColor;
            line.endColor = endColor;
            line.shadowCastingMode = ShadowCastingMode.Off;
            line.receiveShadows = false;
            line.textureMode = LineTextureMode.Stretch;
            if (_effectMaterial != null) {
                line.material = _effectMaterial;
            }
        }

        private void CreateBladeLight(Color color, float bladeLength) {
            GameObject lightObject = new GameObject("OdinRedPower_ElementLight");
            lightObject.transform.SetParent(_effectRoot.transform, false);
            lightObject.transform.localPosition = _bladeCenter;
            _bladeLight = lightObject.AddComponent<Light>();
            _bladeLight.type = LightType.Point;
            _bladeLight.color = color;
            // Range is 72% of the length, clamped to 0.45..1.5; intensity is pulsed each frame by
            // UpdateGlow.
            _bladeLight.range = Mathf.Clamp(bladeLength * 0.72f, 0.45f, 1.5f);
            _bladeLight.intensity = 0.85f;
            _bladeLight.shadows = LightShadows.None;
        }

        /// <summary>
        /// Emits particles from a thin box along the blade, with per-element lifetime, speed,
        /// gravity, size and rate.
        /// </summary>
        private void CreateParticleSystem(Color color, int axis, float bladeLength, int element) {
            GameObject particleObject = new GameObject("OdinRedPower_ElementParticles");
            particleObject.transform.SetParent(_effectRoot.transform, false);
            _particles = particleObject.AddComponent<ParticleSystem>();

            ParticleSystem.MainModule main = _particles.main;
            main.loop = true;
            // World simulation leaves emitted particles behind as the sword moves. Play is called
            // explicitly at the end, after every module is set.
            main.playOnAwake = false;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 120;
            main.startLifetime = GetParticleLifetime(element);
            main.startSpeed = GetParticleSpeed(element);
            main.gravityModifier = new ParticleSystem.MinMaxCurve(GetParticleGravity(element));
            main.startSize = GetParticleSize(element, bladeLength);
            main.startColor = new ParticleSystem.MinMaxGradient(color);

            ParticleSystem.EmissionModule emission = _particles.emission;
            emission.rateOverTime = new ParticleSystem.MinMaxCurve(GetParticleRate(element));

            ParticleSystem.ShapeModule shape = _particles.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Box;
            shape.position = _bladeCenter;
            // The box is 22% of each side across the blade, with a minimum of 0.035, and 82% of
            // the line length along it, with a minimum of 0.35. Example: size (0.06, 0.1, 1.2) on
            // axis z gives length 0.936 and scale (0.035, 0.035, 0.77).
            Vector3 scale = new Vector3(Mathf.Max(_bladeSize.x * 0.22f, 0.035f), Mathf.Max(_bladeSize.y * 0.22f, 0.035f), Mathf.Max(_bladeSize.z * 0.22f, 0.035f));
            scale[axis] = Mathf.Max(bladeLength * 0.82f, 0.35f);
            shape.scale = scale;

            ParticleSystem.ColorOverLifetimeModule colorOverLifetime = _particles.colorOverLifetime;
            colorOverLifetime.enabled = true;
            Gradient gradient = new Gradient();
            // Particles start whitened, pass through the base color at 42% of life and end
            // slightly darkened. Alpha fades in to 0.95 by 16%, drops to 0.58 by 65% and reaches 0
            // at death.
            float brightness = element == 0 || element == 2 ? 0.76f : 0.4f;
            Color mid = Color.Lerp(color, Color.white, brightness);
            Color cool = Color.Lerp(color, Color.black, element == 5 || element == 6 ? 0.22f : 0.08f);
            gradient.SetKeys(
                new GradientColorKey[] {
                    new GradientColorKey(mid, 0f),
                    new GradientColorKey(color, 0.42f),
                    new GradientColorKey(cool, 1f)
                },
                new GradientAlphaKey[] {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(0.95f, 0.16f),
                    new GradientAlphaKey(0.58f, 0.65f),
                    new GradientAlphaKey(0f, 1f)
                }
            );
            colorOverLifetime.color = new ParticleSystem.MinMaxGradient(gradient);

            // Adding a ParticleSystem also adds its renderer, so GetComponent finds it here.
            ParticleSystemRenderer renderer = particleObject.GetComponent<ParticleSystemRenderer>();
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            if (_effectMaterial != null) {
                renderer.material = _effectMaterial;
            }
            _particles.Play();
        }

        /// <summary>
        /// The pulse swings 0..1 on a sine, at 10 rad/s for element 2 and 3.1 otherwise. Start and
        /// end get the same color, replacing the taper alpha from ConfigureGlowLayer. Example:
        /// pulse 0.5 gives halo alpha 0.185, body 0.44, core 0.86 and light 0.95.
        /// </summary>
        private void UpdateGlow() {
            float pulse = 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * (_element == 2 ? 10f : 3.1f));
            Color color = GetElementColor(_element);
            if (_glowHalo != null) {
                Color halo = color;
                halo.a = Mathf.Lerp(0.11f, 0.26f, pulse);
                _glowHalo.startColor = halo;
                _glowHalo.endColor = halo;
            }
            if (_glowLine != null) {
                Color body = color;
                body.a = Mathf.Lerp(0.3f, 0.58f, pulse);
                _glowLine.startColor = body;
                _glowLine.endColor = body;
            }
            if (_glowCore != null) {
                Color core = Color.Lerp(color, Color.white, Mathf.Lerp(0.62f, 0.9f, pulse));
                core.a = Mathf.Lerp(0.72f, 1f, pulse);
                _glowCore.startColor = core;
                _glowCore.endColor = core;
            }
            if (_bladeLight != null) {
                _bladeLight.intensity = Mathf.Lerp(0.55f, 1.35f, pulse);
            }
        }

        /// <summary>
        /// Lifetimes are random between two constants per element, in seconds.
        /// </summary>
        private static ParticleSystem.MinMaxCurve GetParticleLifetime(int element) {
            switch (element) {
                case 0: return new ParticleSystem.MinMaxCurve(0.2f, 0.65f);
                case 1: return new ParticleSystem.MinMaxCurve(0.5f, 1.15f);
                case 2: return new ParticleSystem.MinMaxCurve(0.1f, 0.32f);
                case 3: return new ParticleSystem.MinMaxCurve(0.85f, 1.7f);
                case 4: return new ParticleSystem.MinMaxCurve(0.9f, 1.8f);
                case 5: return new ParticleSystem.MinMaxCurve(0.16f, 0.48f);
                default: return new ParticleSystem.MinMaxCurve(0.22f, 0.72f);
            }
        }

        private static ParticleSystem.MinMaxCurve GetParticleSpeed(int element) {
            switch (element) {
                case 0: return new ParticleSystem.MinMaxCurve(0.22f, 0.68f);
                case 1: return new ParticleSystem.MinMaxCurve(0.08f, 0.28f);
                case 2: return new ParticleSystem.MinMaxCurve(0.18f, 0.75f);
                case 3: return new ParticleSystem.MinMaxCurve(0.02f, 0.18f);
                case 4: return new ParticleSystem.MinMaxCurve(0.12f, 0.42f);
                case 5: return new ParticleSystem.MinMaxCurve(0.28f, 0.72f);
                default: return new ParticleSystem.MinMaxCurve(0.34f, 0.82f);
            }
        }

        /// <summary>
        /// A negative modifier makes particles drift upward. Elements 1, 2 and 3 share the zero
        /// default with any other value.
        /// </summary>
        private static float GetParticleGravity(int element) {
            switch (element) {
                case 0: return -0.16f;
                case 5: return 0.42f;
                case 6: return 0.55f;
                case 4: return -0.06f;
                default: return 0f;
            }
        }

        /// <summary>
        /// Per-element factors scale with blade length, then the minimum is clamped to 0.016..0.045
        /// and the maximum to 0.032..0.09. Example: element 0 at length 1 gives 0.025..0.075.
        /// </summary>
        private static ParticleSystem.MinMaxCurve GetParticleSize(int element, float bladeLength) {
            float minimumScale;
            float maximumScale;
            switch (element) {
                case 0: minimumScale = 0.025f; maximumScale = 0.075f; break;
                case 1: minimumScale = 0.022f; maximumScale = 0.065f; break;
                case 2: minimumScale = 0.018f; maximumScale = 0.055f; break;
                case 3: minimumScale = 0.04f; maximumScale = 0.095f; break;
                case 4: minimumScale = 0.04f; maximumScale = 0.09f; break;
                case 5: minimumScale = 0.018f; maximumScale = 0.05f; break;
                default: minimumScale = 0.02f; maximumScale = 0.055f; break;
            }
            return new ParticleSystem.MinMaxCurve(
                Mathf.Clamp(bladeLength * minimumScale, 0.016f, 0.045f),
                Mathf.Clamp(bladeLength * maximumScale, 0.032f, 0.09f));
        }

        private static float GetParticleRate(int element) {
            switch (element) {
                case 0: return 19f;
                case 1: return 13f;
                case 2: return 8f;
                case 3: return 16f;
                case 4: return 12f;
                case 5: return 8f;
                default: return 11f;
            }
        }

        private static float GetTrailLifetime(int element) {
            switch (element) {
                case 0: return 0.32f;
                case 1: return 0.38f;
                case 2: return 0.2f;
                case 3: return 0.45f;
                case 4: return 0.52f;
                case 5: return 0.25f;
                default: return 0.3f;
            }
        }

        /// <summary>
        /// This factor is multiplied by blade length in CreateTrail before clamping.
        /// </summary>
        private static float GetTrailWidthScale(int element) {
            switch (element) {
                case 3: return 0.055f;
                case 4: return 0.06f;
                case 2: return 0.04f;
                default: return 0.048f;
            }
        }

        /// <summary>
        /// The trail sits at the blade end, so it traces the tip. Width is length × factor clamped
        /// to 0.025..0.085, and it fades to the base color at zero alpha.
        /// </summary>
        private void CreateTrail(Color color, float bladeLength) {
            GameObject trailObject = new GameObject("OdinRedPower_WeaponTrail");
            trailObject.transform.SetParent(_effectRoot.transform, false);
            trailObject.transform.localPosition = _bladeEnd;
            _trail = trailObject.AddComponent<TrailRenderer>();
            _trail.time = GetTrailLifetime(_element);
            _trail.minVertexDistance = 0.025f;
            _trail.widthMultiplier = Mathf.Clamp(bladeLength * GetTrailWidthScale(_element), 0.025f, 0.085f);
            _trail.startColor = Color.Lerp(color, Color.white, _element == 2 || _element == 0 ? 0.48f : 0.2f);
            Color clearColor = color;
            clearColor.a = 0f;
            _trail.endColor = clearColor;
            _trail.shadowCastingMode = ShadowCastingMode.Off;
            _trail.receiveShadows = false;
            if (_effectMaterial != null) {
                _trail.material = _effectMaterial;
            }
        }

        /// <summary>
        /// The arc starts hidden, and its first flash is scheduled 0.1–0.45 s after creation.
        /// </summary>
        private void CreateLightningLine(Color color, float bladeLength) {
            if (_effectRoot == null) {
                return;
            }

            GameObject lineObject = new GameObject("OdinRedPower_LightningArc");
            lineObject.transform.SetParent(_effectRoot.transform, false);
            _lightningLine = lineObject.AddComponent<LineRenderer>();
            if (_lightningLine == null) {
                Destroy(lineObject);
                return;
            }
            _lightningLine.useWorldSpace = false;
            _lightningLine.positionCount = LightningPointCount;
            _lightningLine.startWidth = Mathf.Clamp(bladeLength * 0.035f, 0.012f, 0.045f);
            _lightningLine.endWidth = 0.004f;
            Color bright = Color.Lerp(color, Color.white, 0.62f);
            _lightningLine.startColor = bright;
            _lightningLine.endColor = color;
            _lightningLine.shadowCastingMode = ShadowCastingMode.Off;
            _lightningLine.receiveShadows = false;
            if (_effectMaterial != null) {
                _lightningLine.material = _effectMaterial;
            }
            _lightningLine.enabled = false;
            _nextLightningTime = Time.time + UnityEngine.Random.Range(0.1f, 0.45f);
        }

        /// <summary>
        /// A weapon counts as a sword by its shared skill type; a missing weapon or shared data
        /// gives false.
        /// </summary>
        private static bool IsSwordCurrentlyEquipped(Player player) {
            if (player == null) {
                return false;
            }

            ItemDrop.ItemData weapon = player.GetCurrentWeapon();
            return weapon != null && weapon.m_shared != null && weapon.m_shared.m_skillType == Skills.SkillType.Swords;
        }

        /// <summary>
        /// Two-state timer: a flash stays visible for 0.045–0.095 s, then stays hidden for 0.24–0.7
        /// s. Each new flash gets freshly jittered points.
        /// </summary>
        private void UpdateLightning() {
            float now = Time.time;
            if (_lightningLine.enabled && now >= _lightningEndTime) {
                _lightningLine.enabled = false;
                _nextLightningTime = now + UnityEngine.Random.Range(0.24f, 0.7f);
                return;
            }
            if (!_lightningLine.enabled && now >= _nextLightningTime) {
                _lightningLine.enabled = true;
                _lightningEndTime = now + UnityEngine.Random.Range(0.045f, 0.095f);
                RefreshLightningPoints();
            }
        }

        /// <summary>
        /// Places the arc points evenly from blade start to end and offsets the inner ones at
        /// random across the blade.
        /// </summary>
        private void RefreshLightningPoints() {
            if (_lightningLine == null) {
                return;
            }

            Vector3 axis = (_bladeEnd - _bladeStart).normalized;
            Vector3 sideways = Vector3.Cross(axis, Vector3.up);
            // If the blade is almost parallel to up, its cross product with up is nearly zero, so
            // forward is used instead.
            if (sideways.sqrMagnitude < 0.01f) {
                sideways = Vector3.Cross(axis, Vector3.forward);
            }
            sideways.Normalize();
            Vector3 depth = Vector3.Cross(axis, sideways).normalized;
            // Jitter is 35% of the smallest blade side, clamped to 0.015..0.08. With 7 points,
            // progress steps by 1/6.
            float offset = Mathf.Clamp(Mathf.Min(_bladeSize.x, Mathf.Min(_bladeSize.y, _bladeSize.z)) * 0.35f, 0.015f, 0.08f);
            for (int i = 0; i < LightningPointCount; i++) {
                float progress = i / (float)(LightningPointCount - 1);
                Vector3 point = Vector3.Lerp(_bladeStart, _bladeEnd, progress);
                if (i > 0 && i < LightningPointCount - 1) {
                    point += sideways * UnityEngine.Random.Range(-offset, offset);
                    point += depth * UnityEngine.Random.Range(-offset, offset);
                }
                _lightningLine.SetPosition(i, point);
            }
        }

        /// <summary>
        /// Every color is opaque; -1 and 6 both fall to the default.
        /// </summary>
        private static Color GetElementColor(int element) {
            switch (element) {
                case 0: return new Color(1f, 0.24f, 0.025f, 1f);
                case 1: return new Color(0.12f, 0.72f, 1f, 1f);
                case 2: return new Color(0.3f, 0.72f, 1f, 1f);
                case 3: return new Color(0.25f, 0.95f, 0.035f, 1f);
                case 4: return new Color(0.36f, 0.92f, 0.82f, 1f);
                case 5: return new Color(0.9f, 0.035f, 0.12f, 1f);
                default: return new Color(1f, 0.56f, 0.08f, 1f);
            }
        }

        /// <summary>
        /// Destroying the root takes every child with it; the material is not a child and is
        /// destroyed separately. The references are cleared, so Update's null checks skip
        /// animation, and a second call does nothing more.
        /// </summary>
        private void RemoveEffect() {
            if (_effectRoot != null) {
                Destroy(_effectRoot);
                _effectRoot = null;
            }
            _particles = null;
            _glowHalo = null;
            _glowLine = null;
            _glowCore = null;
            _lightningLine = null;
            _trail = null;
            _bladeLight = null;
            if (_effectMaterial != null) {
                Destroy(_effectMaterial);
                _effectMaterial = null;
            }
        }

        /// <summary>
        /// Releases the root and material when the component itself is destroyed.
        /// </summary>
        private void OnDestroy() {
            RemoveEffect();
        }
    }
}
