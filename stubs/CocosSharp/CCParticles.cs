// Stand-in for CocosSharp's particle systems (CCParticleSystem, CCParticleSystemQuad, CCParticleFire,
// CCParticleSmoke): plain nodes that keep their settings and emit nothing; one with a finite
// duration and AutoRemoveOnFinish leaves its parent once its last particles would have died.

namespace CocosSharp
{
    /// <summary>
    /// The scheduled Update adds up each frame's time, so removal comes Duration + Life + LifeVar
    /// seconds of running-scene frames after construction; CocosSharp instead removes the system
    /// once its live particle count falls to zero.
    /// </summary>
    public abstract class CCParticleSystem : CCNode
    {
        float elapsed;

        protected CCParticleSystem(int numberOfParticles, CCEmitterMode emitterMode)
        {
            TotalParticles = numberOfParticles;
            EmitterMode = emitterMode;
            Schedule(Update);
        }

        internal CCEmitterMode EmitterMode { get; }

        public virtual int TotalParticles { get; set; }
        public bool AutoRemoveOnFinish { get; set; }
        public float Duration { get; set; } = -1;
        public float Life { get; set; }
        public float LifeVar { get; set; }
        public float Speed { get; set; }
        public float SpeedVar { get; set; }
        public float AngleVar { get; set; }
        public float StartSize { get; set; }
        public float EndSize { get; set; }
        public float StartRadius { get; set; }
        public float EndRadius { get; set; }
        public CCColor4F StartColor { get; set; }
        public CCColor4F EndColor { get; set; }
        public CCBlendFunc BlendFunc { get; set; } = CCBlendFunc.AlphaBlend;

        void Update(float dt)
        {
            elapsed += dt;
            if (AutoRemoveOnFinish && Duration >= 0 && elapsed > Duration + Life + LifeVar)
                RemoveFromParent();
        }
    }

    public class CCParticleSystemQuad : CCParticleSystem
    {
        public CCParticleSystemQuad(int numberOfParticles, CCEmitterMode emitterMode = CCEmitterMode.Gravity)
            : base(numberOfParticles, emitterMode)
        {
        }
    }

    public class CCParticleFire : CCParticleSystemQuad
    {
        public CCParticleFire(CCPoint position, CCEmitterMode emitterMode = CCEmitterMode.Gravity) : base(250, emitterMode)
        {
            Position = position;
            Life = 3;
            LifeVar = 0.25f;
        }
    }

    public class CCParticleSmoke : CCParticleSystemQuad
    {
        public CCParticleSmoke(CCPoint position, CCEmitterMode emitterMode = CCEmitterMode.Gravity) : base(200, emitterMode)
        {
            Position = position;
            Life = 4;
            LifeVar = 1;
        }
    }
}
