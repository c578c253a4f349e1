/*
 * Short-lived particle whose animation is looked up by its texture name. A scheduled Activity ages
 * it each frame, periodically tints the sprite from the world light when ApplyLight is set, and
 * sets HP to 0 once CurrentLife exceeds Life.
 */
using Fenvivel.ContentRuntime;
using Fenvivel.ContentRuntime.Animations;
using Fenvivel.Entities;
using Fenvivel.Entities.GameEntities;
using Fenvivel.Utils;
using System;
using CocosSharp;

namespace Fenvivel.Shared.Entities {
   public class Particle : PhysicsEntity {
      [NonSerialized]
      public CCColor3B StartColor;
      [NonSerialized]
      public CCColor3B EndColor;
      [NonSerialized]
      public CCColor3B Color;

      public float Life;
      public float InitialLife;
      public float Strength;
      public bool ApplyLight;
      public float CurrentLife;
      /// <summary>
      /// Counts frames so that the light lookup runs only on every 17th call.
      /// </summary>
      int lightApplyFrameskip;

      public Particle(string texture) : base(texture) {
      }

      public override float HeadPositionY {
         get {
            return base.HeadPositionY + 10;
         }
      }

      /// <summary>
      /// Fixed width of 4, independent of the sprite.
      /// </summary>
      public override float Width {
         get {
            return 4;
         }
      }
      public override bool Initialize() {
         if (base.Initialize()) {
            this.Caption = "微粒";
            LoadAnimations("Content/Animations/entitiesanimations.achx");
            // The animation is found by name, using the texture string passed to the constructor.
            Animation animation = animations.Find(item => item.Name == this.Texture);
            CurrentAnimation = animation;
            IsTakeable = false;
            this.Node.ZOrder = 266;
            this.Node.Schedule(Activity);
            return true;
         }
         return false;
      }

      void Activity(float seconds) {
         try {
            this.CurrentLife += seconds;
            lightApplyFrameskip++;
            if (lightApplyFrameskip > 16) {
               lightApplyFrameskip = 0;
               Light light = MC.Curr.World.GetLightAt(this.LocationX, this.LocationY);
               if (light != null && ApplyLight) Sprite.Color = light.GetColorForParticle(this);
            }

            // Setting HP to 0 marks the particle as spent; CurrentLife is never reset here.
            if (this.CurrentLife > Life) this.HP = 0;
         } catch (Exception e) {
            MC.Curr.ShowException(e);
         }
      }

      public override void PerformActivity(float seconds) {
         base.PerformActivity(seconds);
      }
   }
}
