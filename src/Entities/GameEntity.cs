/*
 * Defines the base game-world object: a lazily built scene node and sprite, tile placement,
 * frame-by-frame animation, lighting, idle sounds, burning and hit-point handling, with subclasses
 * changing behaviour through virtual members and type checks. Initialize adds the sprite to the
 * node and schedules PerformActivity on it as a per-frame tick, which drives animation, idle
 * sound, the drop lockout and fire damage. Attach puts the entity on a tile and positions its
 * sprite, while Detatch takes it off. Hit lowers HP, and UpdateHP then either hands a city to its
 * attacker or removes and disposes a dead unit. Dispose hands the node back to the world through
 * PutCCNode and disposes the sprite, the lights and the job item.
 */
namespace Fenvivel.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ContentLoading.Animations;
    using ContentRuntime.Animations;
    using Fenvivel.ContentLoading;
    using Fenvivel.Entities.GameEntities;
    using Fenvivel.Entities.GameEntities.Tools;
    using Fenvivel.Shared.Entities.GameEntities.TerrainFeatures;
    using Fenvivel.Utils;
    using Fenvivel.Shared.Entities;
    using CocosSharp;

    [Serializable()]
    public class GameEntity : IDisposable
    {

        #region serialized enities
        /// <summary>
        /// Not serialized, so a deserialized entity comes back with this false and with no node or
        /// sprite, and must pass through Initialize again before it is shown.
        /// </summary>
        [NonSerialized]
        public bool IsInitialized;
        /// <summary>
        /// Node position shifted by (16, 32) pixels; a node at (100, 200) gives a centre of (116,
        /// 232).
        /// </summary>
        public CCPoint Center { get { return this.Node.Position + new CCPoint(16, 32); } }
        /// <summary>
        /// Filled with an empty ResourceYield by Initialize when it is still null.
        /// </summary>
        public ResourceYield RequiredProduction;
        protected List<string> IdleSound;
        public float Energy;
        /// <summary>
        /// Disposed along with this entity in Dispose, so an entity whose JobItem this is has it
        /// released with it.
        /// </summary>
        public GameEntity JobItem;
        public Chunk CurrentChunk;
        public float HP;
        public float InitialHP;
        public int Capacity = 4;
        public bool CanUse = false;
        public int UsageRestoresHP;
        public bool IsInventoryItem = false;
        public bool ToRemove;
        public string Caption;
        public float Count = 0;
        public Direction Direction;
        protected Direction directionFacing = Direction.Left;
        /// <summary>
        /// Radius passed to RevealFogOfWar when a unit is attached to a tile.
        /// </summary>
        public int VisibilityRange = 2;
        public bool IsOccupied;
        public Settler OccupiedBy;

        public bool ApplyPhysics { get; set; }
        public float FallingAcceleration { get; set; }

        public Blocks PlacedBlockType { get; set; }

        public bool IsAttachable;
        public bool IsPlaceable;
        public bool IsAttached { get; set; }

        public bool IsSolid { get; set; }

        public bool IsInWater { get; set; }

        public bool IsInLava { get; set; }

        public bool IsOnFire { get; set; }

        public bool IsFullyInWater { get; set; }

        public bool IsFullyInLava { get; set; }

        public bool IsFloating { get; set; }

        [NonSerialized]
        public CCLayer GameplayLayer;
        [NonSerialized]
        private CCNode node = null;

        /// <summary>
        /// Created on first read: taken from the world through GetCCNode when a world exists,
        /// otherwise a plain CCNode; Dispose hands it back through PutCCNode.
        /// </summary>
        public CCNode Node
        {
            get
            {
                if (this.node == null)
                {
                   
                    if (MC.Curr.World == null)
                        this.node = new CCNode();
                    else
                        this.node = MC.Curr.World.GetCCNode();
                }
                return this.node;
            }
        }

        public Tile AttachedToTile;

        protected string hitSound;
        public string AttachingSound;
        public float SpritePositionX = 0;
        public float SpritePositionY = 0;
        [NonSerialized]
        protected CCSprite sprite = null;

        /// <summary>
        /// Created on first read from the shared GameController sprite texture;
        /// PerformSpriteAnimation then picks the frame region through TextureRectInPixels.
        /// </summary>
        public CCSprite Sprite
        {
            get
            {
                if (this.sprite == null)
                    this.sprite = new CCSprite(GameController.Sprite.Texture);
                return this.sprite;
            }
        }

        public bool IsLoopingAnimation { get; set; }
        /// <summary>
        /// Offset into the current animation; reset to zero whenever a different animation is
        /// assigned.
        /// </summary>
        private TimeSpan timeIntoAnimation = TimeSpan.Zero;
        protected List<Animation> animations;
        /// <summary>
        /// Shared by every entity for the program's lifetime, keyed by animation file name, so
        /// entities loading the same file hold the same Animation list.
        /// </summary>
        private static Dictionary<string, List<Animation>> animationCache = new Dictionary<string, List<Animation>>();
        /// <summary>
        /// Light the entity had before it caught fire; set on the first burn tick and restored by
        /// PerformActivity once IsOnFire turns false.
        /// </summary>
        private Light originalLightEmitting;
        public Light LightEmitting;



        private Animation currentAnimation;

        public Animation CurrentAnimation
        {
            get
            {
                return this.currentAnimation;
            }

            // Assigning the animation already playing does nothing, so it does not restart; a new
            // one starts at time zero and its first frame is drawn at once.
            set
            {
                if (currentAnimation != value)
                {
                    this.currentAnimation = value;
                    this.timeIntoAnimation = TimeSpan.Zero;
                    this.PerformSpriteAnimation(0);
                }
            }
        }

        /// <summary>
        /// Backing values that the LocationX and LocationY getters overwrite from the node
        /// position, so a value set here lasts only until the next read.
        /// </summary>
        public int locationX;
        public int locationY;

        public int LocationX
        {
            // Tile column worked out from the node's X position on every read.
            get
            {
                if (this.Node != null)
                    this.locationX = Location.GetLocX(this.Node.PositionX);
                return this.locationX;
            }
            set { this.locationX = value; }
        }

        public int LocationY
        {
            // A node still at Y 0 is read as never placed, so the stored tile values are pushed
            // into the node through SetLoc instead of being read back from it.
            get
            {
                if (this.Node != null && this.Node.PositionY != 0)
                    this.locationY = Location.GetLocY(this.Node.PositionY);
                else
                    this.SetLoc(this.locationX, this.locationY);
                return this.locationY;
            }
            set { this.locationY = value; }
        }

        /// <summary>
        /// Hit box in world pixels around the node position, sized by entity kind; the first
        /// matching type check wins, so order matters. The default case for a node at (100, 200) is
        /// the rect (89, 189, 22, 22).
        /// </summary>
        public virtual CCRect BoundingBoxWorld
        {
            get
            {
                if (this.Node != null)
                {
                    if (this is GameCursor)
                        return new CCRect(this.Node.PositionX - 14, this.Node.PositionY - 30, 28, 48);
                    else if (this is Settler || this is Skeleton)
                        return new CCRect(this.Node.PositionX - 14, this.Node.PositionY - 30, 28, 48);
                    else if (this is Enemy)
                        return new CCRect(this.Node.PositionX - 12, this.Node.PositionY - 22, 24, 48);
                    else if (this is Chicken)
                        return new CCRect(this.Node.PositionX - 12, this.Node.PositionY - 22, 24, 22);
                    else if (this is Particle)
                        return new CCRect(this.Node.PositionX - 2, this.Node.PositionY - 2, 4, 4);
                    else
                        return new CCRect(this.Node.PositionX - 11, this.Node.PositionY - 11, 22, 22);
                }
                else
                    return new CCRect(0, 0, 0, 0);
            }
        }

        public bool IsTakeable { get; set; }
        public bool IsDropped { get; internal set; }
        public float TransformEnergyLevel { get; internal set; }
        public float InitialEnergy { get; internal set; }
        [NonSerialized]
        public float IdleSoundTimer;
        public float IdleSoundFrequency { get; set; }
        public int IdleSoundProbability { get; set; }

        /// <summary>
        /// Right edge in pixels of the sprite's current frame rectangle; 28.8 is only returned when
        /// there is no sprite.
        /// </summary>
        public virtual float Width
        {
            get
            {
                if (this.Sprite != null)
                    return this.Sprite.SpriteFrame.TextureRectInPixels.MaxX;
                else
                    return 28.8f;
            }
        }

        public bool IsSelected { get; internal set; }

        #endregion

        #region transient objects

        /// <summary>
        /// True once a single-frame animation has been drawn, so it is not drawn again every tick;
        /// it is cleared when the node is hidden or when a multi-frame animation plays.
        /// </summary>
        [NonSerialized]
        public bool SingleAnimationPerformed;

        [NonSerialized]
        public Light CurrentLight;
        protected string deathSound;
        [NonSerialized]
        protected CCColor3B SpriteColor;
        /// <summary>
        /// Makes sure the sprite gets an explicit color on the first lit tick, even when that color
        /// equals the default SpriteColor.
        /// </summary>
        [NonSerialized]
        protected bool colorSet;
        /// <summary>
        /// Particles are lit only once; ApplyLight returns early for them after this is set.
        /// </summary>
        [NonSerialized]
        protected bool lightAppliedAtLeastOnce;

   


        #endregion

        #region serialized object references

        public int VisibilityBonus;
        public int MovementCost;

        public string TransformedEntityType;        
        
        #endregion

        #region bonuses

        public bool IsJobItem;

        #endregion

        public string Texture;

        public float MovesLeft;
        public int InitialMoves;
        public bool IgnoresTerrainCost;
        private float detatchTimer;
        /// <summary>
        /// Seconds since Drop; after 5 s the entity can be picked up again.
        /// </summary>
        private float dropTimer;
        /// <summary>
        /// Seconds of burning since the last fire tick; PerformOnFire runs once it passes 1 s.
        /// </summary>
        private float onFireDamageTimer;

        /// <summary>
        /// Emitter from the latest fire tick; its presence tells PerformActivity that fire
        /// particles must be cleared once burning stops.
        /// </summary>
        [NonSerialized]
        private CCParticleFire fireEmiter;

        #region constructor & initialization

        /// <summary>
        /// The runtime type is already known in a base constructor, so a StorageResource skips
        /// Init, with none of its defaults, and is only marked attached; every other type gets Init
        /// with an empty texture name.
        /// </summary>
        public GameEntity()
        {
            if (this is StorageResource)
            {
                this.IsAttached = true;
            }
            else
            {
                this.Init("");
            }
        }

        public GameEntity(string texture)
        {
            this.Init(texture);
        }

        /// <summary>
        /// Sets the default stats, a 5 HP start, no moves, takeable, no placed block and a looping
        /// animation, then runs Initialize, so subclasses that call Init get a scheduled node as
        /// well.
        /// </summary>
        public void Init(string texture)
        {
            this.Texture = texture;
            this.IdleSound = new List<string>();
            this.IsDropped = false;
            this.hitSound = "134934__ztrees1__punch";
            this.InitialHP = 5;
            this.HP = this.InitialHP;
            this.InitialMoves = 0;
            this.MovesLeft = this.InitialMoves;
            this.Caption = this.GetType().ToString();
            this.IsAttached = false;
            this.ApplyPhysics = false;
            this.FallingAcceleration = 0f;
            this.IsTakeable = true;
            this.PlacedBlockType = Blocks.Void;
            this.IsLoopingAnimation = true;
            this.LightEmitting = new Light();
            this.Initialize();
        }

        #endregion

        /// <summary>
        /// Only marks the entity as held and records by whom; no method shown here frees it again.
        /// </summary>
        internal void Occupy(Settler citizen)
        {
            this.IsOccupied = true;
            this.OccupiedBy = citizen;
        }

        /// <summary>
        /// Damage is 1 unless the weapon is a Tool, which decides its own strength against this
        /// entity. The attacker may be null, as with fire damage, and is passed on to UpdateHP.
        /// </summary>
        internal virtual void Hit(UnitEntity enemy, GameEntity weapon = null, bool playHitSound = true)
        {
            if (playHitSound && !string.IsNullOrEmpty(this.hitSound))
                MC.Curr.PlaySound(this.hitSound, MC.Curr.GetVolumeRelatedToPlayer(this.Node.Position));

            int damage = 1;
            if (weapon != null && weapon is Tool)
                damage = ((Tool)weapon).GetStengthAgainst(this);

            this.HP -= damage;
            
            this.UpdateHP(enemy);
        }

        /// <summary>
        /// Only acts once HP reaches zero or below, clamping it to 0. Cities are captured, and
        /// units are detached, removed from their civilization and, unless they are the game cursor
        /// or no world exists, removed from the world and disposed. Other entities just stay at 0
        /// HP.
        /// </summary>
        public virtual void UpdateHP(UnitEntity attacker, bool explodeOnDeath = true)
        {
            if (this.HP <= 0)
            {
                this.HP = 0;
                if (this is City)
                {
                    this.CityCapture(attacker);
                }
                else if (this is UnitEntity)
                {
                    this.Detatch(this.AttachedToTile);
                    ((UnitEntity)this).AssignedCivilization.RemoveUnit((UnitEntity)this);

                    if (!(this is GameCursor) && MC.Curr.World != null)
                    {
                        MC.Curr.World.RemoveEntity(this);
                        this.Dispose();
                    }
                }

               
            }
        }

        private void CityCapture(UnitEntity attacker)
        {
            var city = this as City;
            // A city burnt to no HP by fire has no attacker to take it, so it stays with its owner.
            if (attacker == null)
                return;
            var loser = city.AssignedCivilization;
            // The city passes from the loser's units to the attacker's, and the loser is conquered
            // when it was its last city.
            loser.Units.Remove(city);
            attacker.AssignedCivilization.Units.Add(city);
            city.ChangeOwner(attacker.AssignedCivilization);

            if (loser.Cities.Count() == 0)
            {
                loser.CivilizationConqueredBy(attacker.AssignedCivilization);
            }

            // The captured city restarts at a quarter of its initial HP; with the default 5 that
            // is 1.25.
            this.HP = this.InitialHP / 4;
        }

        /// <summary>
        /// Runs once per life of the object, returning true whenever it was not yet initialized,
        /// even if an exception was logged. In that case IsInitialized stays false, so a later call
        /// tries again; once it is initialized the method returns false.
        /// </summary>
        public virtual bool Initialize()
        {
            if (!this.IsInitialized)
            {
                try
                {
                    if (this.RequiredProduction == null)
                        this.RequiredProduction = new ResourceYield();

                    if (this.IdleSound == null)
                        this.IdleSound = new List<string>();


                    if (this.Sprite != null)
                    {
                        this.AttachingSound = "attaching";
                        this.Node.AddChild(this.Sprite);

                        // Storage resources and terrain features get no per-frame tick, so they
                        // neither animate nor burn through PerformActivity.
                        if (!(this is StorageResource) && !(this is TerrainFeature))
                            this.Node.Schedule(this.PerformActivity);

                        if (!this.IsInventoryItem)
                            this.UpdatePosition();


                        this.IsInitialized = true;
                    }
                }
                catch (Exception ex)
                {
                    MC.Curr.LogException(ex);

                }
                return true;
                
            }

            return false;
        }


        /// <summary>
        /// Per-frame tick scheduled on the node. Hidden entities and a paused game skip all of it,
        /// including fire damage and the drop lockout.
        /// </summary>
        public virtual void PerformActivity(float seconds)
        {

            try
            {
                if (!GameController.Scene.GamePlaying || !this.Node.Visible)
                    return;

                if (this.Node.Visible && this.Sprite != null)
                    this.PerformSpriteAnimation(seconds);

                this.PlayIdleSound(seconds);

                // Keeps counting after the lockout ends; Drop resets it to 0.
                this.dropTimer += seconds;
                if (this.dropTimer > 5)
                {
                    this.IsDropped = false;
                    this.IsTakeable = true;
                }

                if (this.IsOnFire)
                {
                    this.onFireDamageTimer += seconds;

                    if (this.onFireDamageTimer > 1)
                    {
                        this.PerformOnFire();
                        this.onFireDamageTimer = 0;
                    }

                }
                else if (this.originalLightEmitting != null)
                {
                    // Burning has stopped: the pre-fire light comes back and the fire particles
                    // are cleared.
                    this.LightEmitting = this.originalLightEmitting;
                    this.originalLightEmitting = null;

                    if (this.fireEmiter != null)
                        this.StopAllFire();
                }

                this.detatchTimer += seconds;
                // Wraps back to zero once past 100 seconds.
                if (this.detatchTimer > 100)
                    this.detatchTimer = 0;
            }
            catch (Exception ex)
            {
                MC.Curr.ShowException(ex);
            }
        }

        /// <summary>
        /// Walks the children backwards so RemoveAt does not shift an unvisited child into an index
        /// already passed; both fire and smoke particles are removed.
        /// </summary>
        protected void StopAllFire()
        {
            this.IsOnFire = false;
            if (this.Node != null && this.Node.Children != null)
            {
                for (int i = this.Node.Children.Count - 1; i >= 0; i--)
                {
                    if (this.Node.Children[i] is CCParticleFire || this.Node.Children[i] is CCParticleSmoke)
                        this.Node.Children.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Each fire tick deals two unarmed hits of 1 damage: units hear the first hit, other
        /// entities take both silently, and Fire itself takes none. A fresh emitter is added each
        /// tick.
        /// </summary>
        protected virtual void PerformOnFire()
        {
            if (this is UnitEntity)
            {
                this.Hit(null, null);
                this.Hit(null, null, false);
            }
            else if (!(this is Fire))
            {
                this.Hit(null, null, false);
                this.Hit(null, null, false);
            }

            this.fireEmiter = new CCParticleFire(new CCPoint(), CCEmitterMode.Gravity);
            this.fireEmiter.TotalParticles = 7;
            // Cancels the node's own scale so the flames keep one size; a node ScaleX of 2 gives
            // 0.5 × 0.5 = 0.25.
            this.fireEmiter.Scale = (1 / this.Node.ScaleX) * 0.5f;
            this.fireEmiter.AngleVar = 10;
            this.fireEmiter.LifeVar = 3;
            this.fireEmiter.SpeedVar = 5;
            this.fireEmiter.AutoRemoveOnFinish = true;
            // Z order 256 draws the flames above the entity's sprite child.
            this.Node.AddChild(this.fireEmiter, 256);
            // This saves the pre-fire light on the first burn tick, so PerformActivity can restore
            // it; later ticks keep it rather than save the fire light.
            if (this.originalLightEmitting == null)
                this.originalLightEmitting = this.LightEmitting;
            this.LightEmitting = new Light(new CCColor3B(255, 190, 0), 255);
        }

        /// <summary>
        /// Random pick from the idle sound list, or an empty string when there is none.
        /// </summary>
        public string GetIdleSound()
        {
            if (this.IdleSound != null && this.IdleSound.Count > 0)
            {
                int i = CocosSharp.CCRandom.GetRandomInt(0, this.IdleSound.Count - 1);
                return this.IdleSound[i];
            }

            return "";
        }

        /// <summary>
        /// Runs every tick. After more than IdleSoundFrequency seconds it rolls once: the sound
        /// plays only within 1024 pixels of the cursor and when a 0–100 random number falls below
        /// IdleSoundProbability.
        /// </summary>
        private void PlayIdleSound(float seconds)
        {
            var sound = this.GetIdleSound();
            if (!string.IsNullOrEmpty(sound))
                this.IdleSoundTimer += seconds;
            if (!string.IsNullOrEmpty(sound) && this.IdleSoundTimer > this.IdleSoundFrequency)
            {
                this.IdleSoundTimer = 0;
                if (CCPoint.Distance(MC.Curr.World.GameCursor.Node.Position, this.Node.Position) < 32 * 32 && !string.IsNullOrEmpty(sound) && CCRandom.GetRandomInt(0, 100) < this.IdleSoundProbability)
                {
                    var distance = CCPoint.Distance(this.Node.Position, MC.Curr.World.GameCursor.Center);
                    // Volume falls off linearly to the cursor centre: 200 px gives 1 − 200/400 =
                    // 0.5, and 400 px or more gives 0.
                    float volume = 1 - (distance / 400);
                    if (volume < 0)
                        volume = 0;

                    MC.Curr.PlaySound(sound, volume);
                }
            }
        }

        /// <summary>
        /// Starts a 5-second window in which the entity cannot be taken; PerformActivity lifts it.
        /// </summary>
        public void Drop()
        {
            this.dropTimer = 0;
            this.IsDropped = true;
            this.IsTakeable = false;
        }

        /// <summary>
        /// The XML animation chain file is read only the first time a file name is seen; later
        /// calls reuse the cached list. The entity then starts on the first animation in it.
        /// </summary>
        protected void LoadAnimations(string fileName)
        {
            if (animationCache.ContainsKey(fileName))
            {
                this.animations = animationCache[fileName];
            }
            else
            {
                this.animations = new List<Animation>();
                var chainSave = XmlDeserializer.Self.XmlDeserialize<AnimationChainListSave>(fileName);
                foreach (var anim in chainSave.AnimationChains)
                {
                    this.animations.Add(Animation.FromAnimationSave(anim));
                }

                if (!animationCache.ContainsKey(fileName))
                    animationCache.Add(fileName, this.animations);
            }

            if (this.animations != null && this.animations.Count > 0)
                this.CurrentAnimation = this.animations[0];
        }

        /// <summary>
        /// Restores the user's HP only when the item is set to restore a positive amount.
        /// </summary>
        internal void Use(UnitEntity entity)
        {
            if (this.UsageRestoresHP > 0)
                entity.RestoreHP(this.UsageRestoresHP);
        }

        /// <summary>
        /// Reads CurrentAnimation's frames, so it needs a current animation to be set.
        /// </summary>
        public bool IsSingleAnimation
        {
            get { return this.CurrentAnimation.Frames.Count() == 1; }
        }

        public float TerrainCultureModifier { get; set; }

        /// <summary>
        /// Advances the current animation by the given seconds and sets the sprite's frame
        /// rectangle, size and horizontal flip. Hidden nodes are skipped unless forced. An
        /// animation named Torch is never advanced here.
        /// </summary>
        public void PerformSpriteAnimation(float time, bool force = false)
        {
            try
            {
                if (this.CurrentAnimation == null)
                    return;

                if (this.Node != null && !this.Node.Visible && !force)
                {
                    if (this.CurrentAnimation.Frames.Count() == 1)
                    {
                        this.SingleAnimationPerformed = false;
                    }

                    return;
                }

                if (this.CurrentAnimation.Name == "Torch")
                {
                    return;
                }


                if (this.CurrentAnimation.Frames.Count() > 1)
                    this.SingleAnimationPerformed = false;

                if (this.CurrentAnimation != null && !this.SingleAnimationPerformed && this.Sprite != null)
                {
                    double totSeconds = this.timeIntoAnimation.TotalSeconds + time;
                    // Wraps the time into one cycle. With a 1 s animation, 0.9 s in and 0.2 s
                    // elapsed, the total is 1.1 and the cycle time 0.1. A looping animation plays
                    // on from 0.1; a non-looping one that has wrapped is set to the duration minus
                    // half the last frame, for example 1 − 0.1 = 0.9 with a 0.2 s last frame, so
                    // it holds on its last frame.
                    double timeInCycle = totSeconds % this.CurrentAnimation.Duration.TotalSeconds;
                    if (timeInCycle < totSeconds && !this.IsLoopingAnimation)
                        timeInCycle = this.CurrentAnimation.Duration.TotalSeconds - (this.CurrentAnimation.Frames.Last().Duration.TotalSeconds * 0.5);

                    this.timeIntoAnimation = TimeSpan.FromSeconds(timeInCycle);
                    var currentFrame = this.CurrentAnimation.GetAnimationFrameAtTime(this.timeIntoAnimation);
                    var newFrameRect = this.CurrentAnimation.GetRectangleAtTime(currentFrame);
                    var flippedHorz = this.CurrentAnimation.GetIfFlippedHorizontallyAtTime(currentFrame);

                    this.Sprite.FlipX = flippedHorz;

                    this.Sprite.TextureRectInPixels = newFrameRect;
                    this.Sprite.ContentSize = newFrameRect.Size;

                    if (!this.SingleAnimationPerformed && this.CurrentAnimation.Frames.Count() == 1)
                        this.SingleAnimationPerformed = true;


                }
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }

        }

        /// <summary>
        /// Tiles are 32 pixels: tile (3, 4) puts the node at (96, 128). Inventory items are not
        /// positioned.
        /// </summary>
        public void SetLoc(int x, int y)
        {
            if (!this.IsInventoryItem)
            {
                this.Node.PositionX = (x * 32);
                this.Node.PositionY = (y * 32);
            }
        }

        /// <summary>
        /// Places the entity on a side of the tile by sprite offset: 19 px left or right, or 32 − 6
        /// × scale up or down (26 at scale 1). It takes the tile's chunk, joins the tile's entity
        /// list and, when sound is wanted, relights the chunk for light emitters. It always returns
        /// true, and exceptions are shown rather than thrown.
        /// </summary>
        internal virtual bool Attach(Tile tile, Direction direction, bool playSound = true)
        {
            try
            {
                this.CurrentChunk = tile.CurrentChunk;
                this.AttachedToTile = tile;
                this.SpritePositionY = 0;
                this.Direction = direction;
                if (direction == Direction.Left)
                    this.SpritePositionX = -19;
                else if (direction == Direction.Right)
                    this.SpritePositionX = 19;
                else if (direction == Direction.Center)
                    this.SpritePositionX = 0;
                else if (direction == Direction.Top)
                {
                    this.SpritePositionX = 0;
                    this.SpritePositionY = 32 - (6 * this.Node.ScaleX);
                }
                else if (direction == Direction.Bottom)
                {
                    this.SpritePositionX = 0;
                    this.SpritePositionY = -32 + (6 * this.Node.ScaleX);
                }

                this.Sprite.PositionX = this.SpritePositionX;
                this.Sprite.PositionY = this.SpritePositionY;

                this.IsAttached = true;
                this.IsTakeable = false;
                tile.Entities.Add(this);

                if (playSound)
                {
                    MC.Curr.PlaySound(this.AttachingSound, 0.7f);

                    if (this.LightEmitting != null && this.LightEmitting.LightValue > 0 && this.CurrentChunk != null)
                        this.CurrentChunk.UpdateLightmap(true);
                }
                this.UpdatePosition();
            }
            catch (Exception ex)
            {
                MC.Curr.ShowException(ex);
            }
            return true;
        }

        /// <summary>
        /// Compares tile locations: Right or Top means this entity lies at a larger X or Y than the
        /// given point, and Center means equal on that axis.
        /// </summary>
        public Tuple<Direction, Direction> GetDirectionRelativeTo(int worldX, int worldY)
        {
            var horizontalDirection = Direction.Left;
            if (this.LocationX > worldX)
                horizontalDirection = Direction.Right;
            else if (this.LocationX < worldX)
                horizontalDirection = Direction.Left;
            else
                horizontalDirection = Direction.Center;

            var verticalDirection = Direction.Left;
            if (this.LocationY > worldY)
                verticalDirection = Direction.Top;
            else if (this.LocationY < worldY)
                verticalDirection = Direction.Bottom;
            else
                verticalDirection = Direction.Center;


            return new Tuple<Direction, Direction>(horizontalDirection, verticalDirection);

        }

        /// <summary>
        /// Unlike the directional overload, this one does not set CurrentChunk, so it must already
        /// be set for fog reveal and for the coastal layout of non-units. Units other than the
        /// cursor reveal fog around them and check for new diplomatic contacts.
        /// </summary>
        internal virtual bool Attach(Tile tile, bool playSound = true)
        {
            if (this is UnitEntity && !(this is GameCursor))
            {
                if (this.CurrentChunk != null)
                {
                    var unit = (UnitEntity)this;
                    if (unit.AssignedCivilization != null)
                    {
                        this.CurrentChunk.RevealFogOfWar(this.LocationX, this.LocationY, this.VisibilityRange, unit.AssignedCivilization);
                        unit.AssignedCivilization.CheckForNewDiploContacts();
                    }
                }
            }
            this.AttachedToTile = tile;
            this.IsAttached = true;
            this.IsTakeable = false;
            tile.Entities.Add(this);

            if (playSound)
            {
                MC.Curr.PlaySound(this.AttachingSound, 0.7f);

                if (this.LightEmitting != null && this.LightEmitting.LightValue > 0 && this.CurrentChunk != null)
                    this.CurrentChunk.UpdateLightmap(true);
            }

            if (!(this is UnitEntity))
            {
                this.UpdateCoastalScaleAndPosition();
            }

            return true;
        }

        /// <summary>
        /// Looks at the chunk map entries beside the attached tile: index ± 1 and index ±
        /// World.Columns. Any coast or water neighbour shrinks the sprite to 0.8; otherwise the
        /// node scale is reset to 1. Each side that is not coastal pushes the sprite 6 px away from
        /// it. With coast only below, X ends at 0 and Y at −6.
        /// </summary>
        protected void UpdateCoastalScaleAndPosition()
        {
            int tileIndex = this.CurrentChunk.GetIndex(this.AttachedToTile.LocalX, this.AttachedToTile.LocalY);

            var applyCoastalBelow = tileIndex + World.Columns <  this.CurrentChunk.Map.Length && this.IsCoastal(this.CurrentChunk.Map[tileIndex + World.Columns]);
            var applyCoastalLeft = tileIndex - 1 > 0 && this.IsCoastal(this.CurrentChunk.Map[tileIndex - 1]);
            var applyCoastalAbove = tileIndex - World.Columns > 0 && this.IsCoastal(this.CurrentChunk.Map[tileIndex - World.Columns]);
            var applyCoastalRight = tileIndex + 1 < this.CurrentChunk.Map.Length && this.IsCoastal(this.CurrentChunk.Map[tileIndex + 1]);

            if (applyCoastalBelow || applyCoastalLeft || applyCoastalAbove || applyCoastalRight)
            {
                this.Sprite.Scale = 0.8f;
            }
            else
            {
                this.Node.Scale = 1;
            }

            this.SpritePositionX = 0;
            this.SpritePositionY = 0;

            if (!applyCoastalBelow)
                this.SpritePositionY += 6;
            if (!applyCoastalAbove)
                this.SpritePositionY -= 6;
            if (!applyCoastalLeft)
                this.SpritePositionX -= 6;
            if (!applyCoastalRight)
                this.SpritePositionX += 6;

            this.Sprite.PositionX = this.SpritePositionX;
            this.Sprite.PositionY = this.SpritePositionY;
        }

        private bool IsCoastal(byte tileTypeId)
        {
            var blockType = (Blocks)tileTypeId;
            return blockType == Blocks.Coast || blockType == Blocks.Water;
        }

        /// <summary>
        /// Snaps the node to the attached tile's pixel position and tile coordinates, then
        /// reapplies the sprite offset; inventory items are left alone.
        /// </summary>
        public virtual void UpdatePosition()
        {
            if (this.Sprite != null && this.Node != null && !this.IsInventoryItem)
            {
                if (this.AttachedToTile != null)
                {
                    this.LocationX = this.AttachedToTile.worldX;
                    this.LocationY = this.AttachedToTile.worldY;
                    this.Node.PositionX = this.AttachedToTile.PositionX;
                    this.Node.PositionY = this.AttachedToTile.PositionY;
                }

                this.Sprite.PositionX = this.SpritePositionX;
                this.Sprite.PositionY = this.SpritePositionY;
            }
        }

        /// <summary>
        /// A null tile only clears the attached flags.
        /// </summary>
        public virtual void Detatch(Tile tileToDetatch)
        {
            this.IsAttached = false;
            this.IsTakeable = true;
            if (tileToDetatch != null)
                tileToDetatch.Entities.Remove(this);
        }

        /// <summary>
        /// True when any of the three channels differs.
        /// </summary>
        protected bool ColorChanged(CCColor3B newSpriteColor)
        {
            if (Math.Abs(this.SpriteColor.R - newSpriteColor.R) > 0 ||
               Math.Abs(this.SpriteColor.G - newSpriteColor.G) > 0 ||
               Math.Abs(this.SpriteColor.B - newSpriteColor.B) > 0)
            {
               

                return true;
            }

            return false;
        }

        protected object lockObj = new object();

        /// <summary>
        /// Tints the sprite from the light, with particles lit only once. It also moves the
        /// cursor's player node to Z 202 in water or lava, and to 999999 otherwise when
        /// zOrderBeforeInWater is nonzero.
        /// </summary>
        public virtual void ApplyLight(Light light)
        {
            try
            {
                if (!GameController.Scene.GamePlaying)
                    return;
                

                if (this is Particle && this.lightAppliedAtLeastOnce)
                    return;

                if (this.Node.Visible && light != null)
                {
                    this.CurrentLight = light;
                    CCColor3B color = CCColor3B.Black;
                    if (this.Sprite != null && light != null)
                    {
                        if (this is Particle)
                            color = light.GetColorForParticle((Particle)this);
                        else
                            color = light.GetColorForEntity();
                    }
                    

                    if (this.IsInWater || this.IsInLava)
                    {
                        if (this is GameCursor)
                        {
                            MC.Curr.World.PlayerNode.ZOrder = 202;

                        }
                    }
                    else if (this.zOrderBeforeInWater != 0 && this is GameCursor)
                    {
                        MC.Curr.World.PlayerNode.ZOrder = 999999;

                    }

                    if (this.ColorChanged(color))
                    {
                        this.SpriteColor = color;
                        this.Sprite.Color = this.SpriteColor;
                        this.colorSet = true;
                    }

                    // SpriteColor starts as (0, 0, 0), so a black light never counts as a change;
                    // this pushes black to the sprite on the first lit tick.
                    if (!this.colorSet)
                    {
                        this.colorSet = true;
                        this.SpriteColor = new CCColor3B(0, 0, 0);
                        this.Sprite.Color = this.SpriteColor;
                    }

                    this.lightAppliedAtLeastOnce = true;
                }
            }
            catch (Exception ex)
            {
                MC.Curr.LogException(ex);
            }
        }

        /// <summary>
        /// Compares sprite world boxes, not BoundingBoxWorld.
        /// </summary>
        public bool Intersects(UnitEntity other)
        {
            if (this.Sprite != null)
                return this.Sprite.BoundingBoxTransformedToWorld.IntersectsRect(other.Sprite.BoundingBoxTransformedToWorld);

            return false;
        }

        /// <summary>
        /// Fog values 0 and 1 hide the entity. Otherwise visibility follows whether the game
        /// cursor's node position lies inside the given bounds, widened horizontally by half this
        /// entity's width.
        /// </summary>
        internal virtual void UpdateVisibility(float minX, float maxX, float minY, float maxY)
        {
            if (MC.Curr.World.PlayerCiv.FogOfWar[this.LocationX, this.LocationY] == 0 ||
                MC.Curr.World.PlayerCiv.FogOfWar[this.LocationX, this.LocationY] == 1)
            {
                Node.Visible = false;
                return;
            }

            if (MC.Curr.World.GameCursor.Node.PositionX + this.Width * 0.5f > minX && MC.Curr.World.GameCursor.Node.PositionX - this.Width * 0.5f < maxX &&
                MC.Curr.World.GameCursor.Node.PositionY > minY && MC.Curr.World.GameCursor.Node.PositionY < maxY)
            {
                Node.Visible = true;
            }
            else
            {
                Node.Visible = false;
            }
        }

        internal bool IsTool()
        {
            return this is Tool;
        }

        #region IDisposable Support
       
        protected int zOrderBeforeInWater;

        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Runs once: the node is hidden and handed back to the world, the sprite and every light
        /// are disposed, the job item is disposed with this entity, and the chunk and tile
        /// references are dropped.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    if (this.Node != null)
                    {
                        this.node.Visible = false;
                        MC.Curr.World.PutCCNode(this.Node);
                    }

                    if (this.Sprite != null)
                    {
                        this.sprite.Visible = false;
                        this.Sprite.Dispose();
                    }
                    if (this.LightEmitting != null)
                    {
                        this.LightEmitting.Dispose();
                        this.LightEmitting = null;
                    }

                    if (this.CurrentLight != null)
                    {
                        this.CurrentLight.Dispose();
                        this.CurrentLight = null;
                    }

                    if (this.CurrentChunk != null)
                        this.CurrentChunk = null;

                    if (this.JobItem != null)
                    {
                        this.JobItem.Dispose();
                        this.JobItem = null;
                    }

                    if (this.AttachedToTile != null)
                        this.AttachedToTile = null;

                    if (this.originalLightEmitting != null)
                    {
                        this.originalLightEmitting.Dispose();
                        this.originalLightEmitting = null;
                    }
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
