/*
 * Defines a particle emitter entity. Start schedules Activity on its node and adds the node to the
 * world's ParticleNode. Each time more than 0.005 seconds have built up, Activity spawns a random
 * batch of Particle entities at the emitter's position and subtracts each spawned particle from
 * TotalCount. HP is set to 0 once the budget runs out.
 */
using CocosSharp;
using Fenvivel.Entities;
using Fenvivel.Utils;

namespace Fenvivel.Shared.Entities
{
    public class Particles : GameEntity
    {
        public CCColor3B StartColor;
        public CCColor3B EndColor;
        public int TotalCount;
        public CCPoint InitialVelocity;
        public float Life;
        public float Scale;
        public float PosXVar;
        public float VelocityXVar;
        public float Strength;

        public bool ApplyLight;
        public string Texture;

        /// <summary>
        /// Not a constructor argument, so it stays 0 unless set before particles spawn.
        /// </summary>
        public int ZOrder;

        public Particles(CCPoint position, CCColor3B startColor, CCColor3B endColor, int totalCount, CCPoint initialVelocity, float life, float scale, float velocityXVar = 50, float strength = 0.2f, bool applyLight = true, float posXVar = 0, string texture = "Particle")
        {
            PosXVar = posXVar;
            ApplyLight = applyLight;

            Strength = strength;
            VelocityXVar = velocityXVar;

            this.Node.Position = position;
            StartColor = startColor;
            EndColor = endColor;
            TotalCount = totalCount;
            InitialVelocity = initialVelocity;
            Life = life;
            Scale = scale;
            Texture = texture;

            // Children are cleared so that the node itself acts only as the emitter.
            Node.RemoveAllChildren(false);
        }

        private float timeSinceLastParticle = 0;

        private void Activity(float seconds)
        {
            timeSinceLastParticle += seconds;
            if (timeSinceLastParticle > 0.005f)
            {
                timeSinceLastParticle = 0;

                // The batch size is random between 0 and the remaining budget, so some ticks spawn
                // nothing. For example, with 20 left and 7 spawned, 13 remain.
                int count = CCRandom.GetRandomInt(0, TotalCount);
                for (int i = 0; i < count; i++)
                {
                    Particle particle = new Particle(Texture);
                    particle.Node.Position = Node.Position;

                    particle.ApplyLight = ApplyLight;

                    // Horizontal spread is ±PosXVar/2, so 10 gives ±5. Horizontal speed varies by
                    // ±VelocityXVar, while vertical speed is fixed.
                    particle.Node.PositionX += CCRandom.GetRandomFloat(-PosXVar / 2, PosXVar / 2);

                    particle.VelocityX = InitialVelocity.X + CCRandom.GetRandomFloat(-VelocityXVar, VelocityXVar);
                    particle.VelocityY = InitialVelocity.Y;
                    particle.Life = Life;
                    particle.InitialLife = Life;

                    particle.Node.Scale = Scale;
                    particle.Initialize();

                    particle.StartColor = StartColor;
                    particle.EndColor = EndColor;
                    particle.Strength = Strength;

                    particle.Node.ZOrder = ZOrder;

                    MC.Curr.World.AddEntity(particle, 0, 0, false, false);

                    TotalCount--;
                }
            }
            // Checked on every scheduled call, so the emitter's HP drops to 0 as soon as the
            // budget is spent.
            if (TotalCount <= 0)
                HP = 0;
        }

        public void Start()
        {
            // Schedule without an interval runs Activity every frame, and the 0.005-second timer
            // throttles it.
            Node.Schedule(Activity);
            MC.Curr.World.ParticleNode.AddChild(Node, 0);
        }
    }
}
