// Stand-in for UnityEngine.ParticleSystem, its modules, EmitParams and ParticleCollisionEvent.
// The renderer is not rebuilt: a system keeps what is set on it (playing or not, its modules'
// values, the number of particles emitted since the last Clear) and draws nothing. Its particles
// touch nothing, so GetCollisionEvents finds no collision.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps only the state that each setter writes: the module structs read and write fields on
    /// their system, and Emit just adds its count, ignoring the given position and velocity.
    /// </summary>
    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
        Custom = 2
    }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection { get; set; }
        public Vector3 normal { get; set; }
        public Vector3 velocity { get; set; }
        public Component colliderComponent { get; set; }
    }

    public static class ParticlePhysicsExtensions
    {
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            return 0;
        }
    }

    public class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                colorMin = colorMax = color;
            }

            public MinMaxGradient(Color min, Color max)
            {
                colorMin = min;
                colorMax = max;
            }

            public Color colorMin { get; set; }
            public Color colorMax { get; set; }

            public Color color
            {
                get { return colorMax; }
                set { colorMin = colorMax = value; }
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        // The modules are views onto their system, as in the engine: a copy writes through.
        public struct MainModule
        {
            readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            public MinMaxGradient startColor
            {
                get { return system.startColor; }
                set { system.startColor = value; }
            }

            public ParticleSystemSimulationSpace simulationSpace
            {
                get { return system.simulationSpace; }
                set { system.simulationSpace = value; }
            }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.emissionEnabled = value; }
            }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
        }

        MinMaxGradient startColor = new MinMaxGradient(Color.white);
        ParticleSystemSimulationSpace simulationSpace;
        bool emissionEnabled = true;
        bool playing = true;
        int particleCount;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        /// <summary>
        /// These only flip a flag, so they neither start nor end any emission.
        /// </summary>
        public void Play() => playing = true;
        public void Stop() => playing = false;
        public void Clear() => particleCount = 0;
        public void Emit(EmitParams emitParams, int count) => particleCount += count;
    }
}
