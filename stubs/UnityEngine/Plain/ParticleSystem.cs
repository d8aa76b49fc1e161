// Stand-in for UnityEngine.ParticleSystem and its modules (Unity engine): module values and play state kept, no particles.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 7, Circle = 10, SingleSidedEdge = 12, MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16, Donut = 17, Rectangle = 18, Sprite = 19, SpriteRenderer = 20 }
    public enum ParticleSystemMeshShapeType { Vertex = 0, Edge = 1, Triangle = 2 }
    public enum ParticleSystemShapeMultiModeValue { Random = 0, Loop = 1, PingPong = 2, BurstSpread = 3 }

    public sealed class ParticleSystem : Component
    {
        // Module values live on the component, so Instantiate copies them; the module structs read and write them here.
        float m_Duration = 5f, m_SimulationSpeed = 1f;
        bool m_Looping = true, m_PlayOnAwake = true;
        MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        MinMaxCurve m_StartSize = 1f, m_StartSpeed = 5f, m_StartLifetime = 5f;
        bool m_EmissionEnabled = true;
        MinMaxCurve m_RateOverTime = 10f, m_RateOverDistance = 0f;
        Burst[] m_Bursts = new Burst[0];
        ParticleSystemShapeType m_ShapeType = ParticleSystemShapeType.Cone;
        ParticleSystemMeshShapeType m_MeshShapeType;
        ParticleSystemShapeMultiModeValue m_MeshSpawnMode;
        Mesh m_ShapeMesh;
        MeshRenderer m_ShapeMeshRenderer;
        SkinnedMeshRenderer m_ShapeSkinnedMeshRenderer;
        Vector3 m_ShapeScale = Vector3.one;
        bool m_ColorOverLifetimeEnabled;
        MinMaxGradient m_ColorOverLifetime = new MinMaxGradient(Color.white);
        bool m_TrailsEnabled;
        MinMaxGradient m_TrailColorOverLifetime = new MinMaxGradient(Color.white), m_TrailColorOverTrail = new MinMaxGradient(Color.white);
        [NonSerialized] bool playing;
        [NonSerialized] float startTime;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public TrailModule trails => new TrailModule(this);

        [Obsolete("startColor property is deprecated. Use main.startColor instead.", false)]
        public Color startColor { get => m_StartColor.color; set => m_StartColor = value; }

        // Playing from Play until Stop, or until main.duration has passed (scaled by simulationSpeed) when not looping.
        public bool isPlaying => playing && (m_Looping || (Time.time - startTime) * m_SimulationSpeed < m_Duration);

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (var ps in Family(withChildren)) { if (!ps.isPlaying) ps.startTime = Time.time; ps.playing = true; }
        }
        public void Stop() => Stop(true);
        /// <summary>
        /// stopBehavior is ignored because no particles exist; in Unity StopEmittingAndClear also
        /// removes living particles, while StopEmitting lets them expire.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var ps in Family(withChildren)) ps.playing = false;
        }
        /// <summary>
        /// Does nothing here, whereas Unity fast-forwards the system by t seconds and then pauses
        /// it; playing and startTime are left unchanged.
        /// </summary>
        public void Simulate(float t) { }
        /// <summary>
        /// Ignores both arguments and creates no particles, whereas Unity emits count particles
        /// with the given overrides.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) { }

        ParticleSystem[] Family(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.m_Duration; set => ps.m_Duration = value; }
            public bool loop { get => ps.m_Looping; set => ps.m_Looping = value; }
            public bool playOnAwake { get => ps.m_PlayOnAwake; set => ps.m_PlayOnAwake = value; }
            public float simulationSpeed { get => ps.m_SimulationSpeed; set => ps.m_SimulationSpeed = value; }
            public MinMaxGradient startColor { get => ps.m_StartColor; set => ps.m_StartColor = value; }
            public MinMaxCurve startSize { get => ps.m_StartSize; set => ps.m_StartSize = value; }
            public MinMaxCurve startSpeed { get => ps.m_StartSpeed; set => ps.m_StartSpeed = value; }
            public MinMaxCurve startLifetime { get => ps.m_StartLifetime; set => ps.m_StartLifetime = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.m_EmissionEnabled; set => ps.m_EmissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => ps.m_RateOverTime; set => ps.m_RateOverTime = value; }
            public MinMaxCurve rateOverDistance { get => ps.m_RateOverDistance; set => ps.m_RateOverDistance = value; }
            public int burstCount => ps.m_Bursts.Length;
            public void SetBursts(Burst[] bursts, int size)
            {
                var b = new Burst[size];
                Array.Copy(bursts, b, Math.Min(size, bursts.Length));
                ps.m_Bursts = b;
            }
            public Burst GetBurst(int index) => ps.m_Bursts[index];
            public void SetBurst(int index, Burst burst) => ps.m_Bursts[index] = burst;
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public ParticleSystemShapeType shapeType { get => ps.m_ShapeType; set => ps.m_ShapeType = value; }
            public ParticleSystemMeshShapeType meshShapeType { get => ps.m_MeshShapeType; set => ps.m_MeshShapeType = value; }
            public ParticleSystemShapeMultiModeValue meshSpawnMode { get => ps.m_MeshSpawnMode; set => ps.m_MeshSpawnMode = value; }
            public Mesh mesh { get => ps.m_ShapeMesh; set => ps.m_ShapeMesh = value; }
            public MeshRenderer meshRenderer { get => ps.m_ShapeMeshRenderer; set => ps.m_ShapeMeshRenderer = value; }
            public SkinnedMeshRenderer skinnedMeshRenderer { get => ps.m_ShapeSkinnedMeshRenderer; set => ps.m_ShapeSkinnedMeshRenderer = value; }
            public Vector3 scale { get => ps.m_ShapeScale; set => ps.m_ShapeScale = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal ColorOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.m_ColorOverLifetimeEnabled; set => ps.m_ColorOverLifetimeEnabled = value; }
            public MinMaxGradient color { get => ps.m_ColorOverLifetime; set => ps.m_ColorOverLifetime = value; }
        }

        public struct TrailModule
        {
            readonly ParticleSystem ps;
            internal TrailModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.m_TrailsEnabled; set => ps.m_TrailsEnabled = value; }
            public MinMaxGradient colorOverLifetime { get => ps.m_TrailColorOverLifetime; set => ps.m_TrailColorOverLifetime = value; }
            public MinMaxGradient colorOverTrail { get => ps.m_TrailColorOverTrail; set => ps.m_TrailColorOverTrail = value; }
        }

        public struct MinMaxCurve
        {
            ParticleSystemCurveMode m_Mode;
            float m_ConstantMin, m_ConstantMax;

            public MinMaxCurve(float constant) { m_Mode = ParticleSystemCurveMode.Constant; m_ConstantMin = 0f; m_ConstantMax = constant; }
            public MinMaxCurve(float min, float max) { m_Mode = ParticleSystemCurveMode.TwoConstants; m_ConstantMin = min; m_ConstantMax = max; }

            public ParticleSystemCurveMode mode { get => m_Mode; set => m_Mode = value; }
            public float constant { get => m_ConstantMax; set => m_ConstantMax = value; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            ParticleSystemGradientMode m_Mode;
            Color m_ColorMin, m_ColorMax;
            Gradient m_Gradient;

            public MinMaxGradient(Color color) : this() { m_Mode = ParticleSystemGradientMode.Color; m_ColorMax = color; }
            public MinMaxGradient(Gradient gradient) : this() { m_Mode = ParticleSystemGradientMode.Gradient; m_Gradient = gradient; }
            public MinMaxGradient(Color min, Color max) : this() { m_Mode = ParticleSystemGradientMode.TwoColors; m_ColorMin = min; m_ColorMax = max; }

            public ParticleSystemGradientMode mode { get => m_Mode; set => m_Mode = value; }
            public Color color { get => m_ColorMax; set => m_ColorMax = value; }
            public Color colorMin { get => m_ColorMin; set => m_ColorMin = value; }
            public Color colorMax { get => m_ColorMax; set => m_ColorMax = value; }
            public Gradient gradient { get => m_Gradient; set => m_Gradient = value; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        public struct Burst
        {
            public Burst(float time, MinMaxCurve count, int cycleCount, float repeatInterval) : this()
            {
                this.time = time; this.count = count; this.cycleCount = cycleCount; this.repeatInterval = repeatInterval;
            }
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
            public int cycleCount { get; set; }
            public float repeatInterval { get; set; }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
        }
    }
}
