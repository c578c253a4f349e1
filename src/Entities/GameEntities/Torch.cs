/*
 * Defines placeable world objects built on PhysicsEntity: a torch, a ladder, a lumberjack frame, a
 * stove, a chest and three flowers. Each Initialize runs the base first and only then sets flags,
 * the caption, animations from the shared animation file, draw order and scale, returning false
 * when the base fails. Attach overrides check the target tile and its neighbours before handing
 * placement to the base class, and they return false when placement is refused. Ongoing behaviour
 * runs either through PerformActivity overrides or through an Activity callback scheduled on the
 * Node, and each uses its own timer field to throttle the work.
 */
using System;
using System.Collections.Generic;
using Fenvivel.Entities;
using CocosSharp;
using Fenvivel.ContentRuntime;
using Fenvivel.ContentRuntime.Animations;
using System.Linq;
using Fenvivel.Utils;
using System.Reflection;

namespace Fenvivel.Entities.GameEntities {
   [Serializable]
   public class Torch : PhysicsEntity {
      Animation torchBurning;
      Animation torchNotLit;
      /// <summary>
      /// Seconds since the last water check; PerformActivity resets it once it passes 1, so the
      /// check runs about once per second.
      /// </summary>
      float checkUnderWaterTimer;

      public Torch() {
         InitialHP = 1;
         HP = InitialHP;
      }
      public override bool Initialize() {
         if (base.Initialize()) {
            // If either energy value is zero, both are reset to 5, so saved energy is kept only
            // when InitialEnergy is also non-zero.
            if (this.Energy == 0 || this.InitialEnergy == 0) {
               this.InitialEnergy = 5;
               this.Energy = InitialEnergy;
            }
            this.IdleSoundProbability = 100; // 100%
            this.IdleSoundFrequency = 5;
            // The idle sound timer starts at the full frequency value of 5.
            this.IdleSoundTimer = IdleSoundFrequency;
            this.IdleSound.Add("fire");
            IsAttachable = true;
            Caption = "火把";
            LoadAnimations("Content/Animations/entitiesanimations.achx");
            torchBurning = animations.Find(item => item.Name == "Torch");
            torchNotLit = animations.Find(item => item.Name == "TorchNotLit");
            // A newly initialised torch is lit and gets a full-intensity orange light.
            CurrentAnimation = torchBurning;
            this.Node.ZOrder = 999999998;
            this.LightEmitting = new Light(new CCColor3B(255, 190, 0), 255);
            Node.Scale = 0.7f;
            return true;
         }
         return false;
      }
      /// <summary>
      /// The lit animation and full light are restored on every call, before any placement check,
      /// so a torch taken back from detachment is relit; a tile that already holds another Torch
      /// refuses it.
      /// </summary>
      internal override bool Attach(Tile tile, Direction direction, bool playSound = true) {
         CurrentAnimation = torchBurning;
         this.LightEmitting = new Light(new CCColor3B(255, 190, 0), 255);
         bool anotherEntityExists = false;
         if (tile != null) {
            // Only an exact Torch type match blocks placement; other entities on the tile do not.
            anotherEntityExists = tile.Entities.Any(e => e.GetType() == this.GetType());
         }
         if (tile != null && !anotherEntityExists) {
            // check is sanding between two tiles. this prevents placing torch on stones chain
            bool canAttach = false;
            int locWorldX = tile.worldX;
            int locWorldY = tile.worldY;
            // A solid attachable tile is refused when both horizontal neighbours exist and are
            // passable, e.g. a block at x=10 with open tiles at x=9 and x=11; a missing neighbour
            // or one solid side allows it.
            if (!tile.IsBackground && tile.IsAttachable) {
               Tile lt = MC.Curr.World.GetTileAt(locWorldX - 1, locWorldY);
               Tile rt = MC.Curr.World.GetTileAt(locWorldX + 1, locWorldY);
               if (lt != null && rt != null && lt.IsPassable && rt.IsPassable) canAttach = false;
               else canAttach = true;
            } else if (tile.IsBackground) {
               canAttach = true;
               direction = Direction.Center;
            }

            if (canAttach) {
               // The torch joins the tile's entity list before the base attach, so a later Attach
               // on the same tile sees it through anotherEntityExists.
               tile.Entities.Add(this);
               return base.Attach(tile, direction, playSound);
            }
         }

         return false;
      }

      /// <summary>
      /// Detaching unlights the torch: the base detach runs first, then the unlit animation, a
      /// zero-intensity light and no idle sound are set, and the chunk lightmap is rebuilt so the
      /// removed light stops showing.
      /// </summary>
      public override void Detatch(Tile tileToDetatch) {
         base.Detatch(tileToDetatch);
         CurrentAnimation = torchNotLit;
         this.LightEmitting = new Light(new CCColor3B(255, 190, 0), 0);
         this.IdleSound.Clear();
         // The chunk is looked up by LocationX alone; when no chunk is found the lightmap is left
         // as it is.
         Chunk c = MC.Curr.World.GetChunkAt(LocationX);
         if (c != null) c.UpdateLightmap(true);
      }

      public override void PerformActivity(float seconds) {
         base.PerformActivity(seconds);
         // The timer is checked before it is increased, so with 0.4 s frames it reads 0, 0.4, 0.8
         // and 1.2, and the check runs on the fourth call, after which the timer restarts at 0.4.
         if (this.checkUnderWaterTimer > 1) {
            this.checkUnderWaterTimer = 0;
            CheckIfIsUnderWater();
         }
         checkUnderWaterTimer += seconds;
      }

      /// <summary>
      /// CheckIsInWater refreshes IsInWater for a centred torch; a side-mounted torch instead looks
      /// at the neighbouring tile on its side.
      /// </summary>
      void CheckIfIsUnderWater() {
         CheckIsInWater();

         if (this.Direction == Entities.Direction.Center && IsInWater) {
            // A centred torch in water goes out and detaches in place.
            this.Detatch(this.AttachedToTile);
         } else if (this.Direction == Entities.Direction.Left) {
            Tile t = MC.Curr.World.GetTileAt(this.LocationX - 1, this.LocationY);
            // A missing or non-water tile on the left leaves the torch burning.
            if (t == null || t.TileType != Blocks.Water) return;
            // The torch moves one tile into the water before detaching, so the unlit torch ends up
            // in the water cell; SetLoc then applies the changed LocationX.
            LocationX--;
            SetLoc(this.LocationX, this.LocationY); // update loc
            this.Detatch(this.AttachedToTile);
         } else if (this.Direction == Entities.Direction.Right) {
            // The right side mirrors the left, moving the torch one tile right before it detaches.
            Tile t = MC.Curr.World.GetTileAt(this.LocationX + 1, this.LocationY);
            if (t != null && t.TileType == Blocks.Water) {
               LocationX++;
               SetLoc(this.LocationX, this.LocationY); // update loc
               this.Detatch(this.AttachedToTile);
            }
         }
      }
   }

   [Serializable]
   public class Ladder : PhysicsEntity {
      /// <summary>
      /// Side animation used when the ladder hangs to the left or right.
      /// </summary>
      Animation ladderSide;
      public Ladder() {
         InitialHP = 1;
         HP = InitialHP;
      }

      public override bool Initialize() {
         if (base.Initialize()) {
            IsAttachable = true;
            Caption = "梯子";
            PlacedBlockType = Blocks.Void;
            IsSolid = false;
            LoadAnimations("Content/Animations/entitiesanimations.achx");
            Animation ladder = animations.Find(item => item.Name == "Ladder");
            ladderSide = animations.Find(item => item.Name == "LadderSide");
            CurrentAnimation = ladder;
            Node.ZOrder = 99999999;
            Node.Scale = 1;
            return true;
         }
         return false;
      }

      /// <summary>
      /// Any entity on the tile blocks a ladder, unlike the torch, which is only blocked by another
      /// Torch; the tile must also be attachable.
      /// </summary>
      internal override bool Attach(Tile tile, Direction direction, bool playSound = true) {
         bool anotherEntityExists = false;
         if (tile != null) {
            anotherEntityExists = tile.Entities.Count > 0;
         }
         if (tile != null && !anotherEntityExists && tile.IsAttachable) {
            if (tile.IsBackground) {
               // The background overload of base.Attach takes no direction, so Center is set on
               // the ladder first.
               this.Direction = Direction.Center;
               return base.Attach(tile, playSound);
            } else if (tile.IsPassable && direction != Direction.Center) {
               return base.Attach(tile, direction, playSound);
            }
         }
         return false;
      }

      /// <summary>
      /// The base positioning is not called; a ladder to the left is shifted by -22 and one to the
      /// right by +22, both with the side animation, while a centred ladder keeps its current
      /// SpritePositionX.
      /// </summary>
      public override void UpdatePosition() {
         if (IsInventoryItem || Sprite == null) return;

         if (Direction == Direction.Left) {
            CurrentAnimation = ladderSide;
            this.SpritePositionX = -22;
         } else if (this.Direction == Direction.Right) {
            CurrentAnimation = ladderSide;
            this.SpritePositionX = 22;
         }
         Sprite.PositionX = this.SpritePositionX;
      }
   }

   [Serializable]
   public class LumberjackFrame : PhysicsEntity {
      float checkOccupiedCitizenTimer;

      /// <summary>
      /// Animations load in the constructor, so the frame animation is set before Initialize runs.
      /// </summary>
      public LumberjackFrame() {
         InitialHP = 1;
         HP = InitialHP;
         LoadAnimations("Content/Animations/entitiesanimations.achx");
         Animation frame = animations.Find(item => item.Name == "LumberjackFrame");
         CurrentAnimation = frame;
      }

      public override bool Initialize() {
         if (base.Initialize()) {
            IsAttachable = true;
            IsJobItem = true;
            Caption = "伐木工框架";
            Node.ZOrder = 9999999;
            Node.Scale = 1;
            // The schedule calls Activity each frame for as long as the node lives.
            Node.Schedule(Activity);
            return true;
         }
         return false;
      }
      /// <summary>
      /// Every 5 seconds of accumulated time, an occupant whose HP has dropped to 0 or below is
      /// released so the frame counts as free again; exceptions are shown through
      /// MC.Curr.ShowException and do not propagate.
      /// </summary>
      void Activity(float seconds) {
         try {
            this.checkOccupiedCitizenTimer += seconds;
            if (this.checkOccupiedCitizenTimer > 5) {
               this.checkOccupiedCitizenTimer = 0;
               if (this.IsOccupied && this.OccupiedBy != null) {
                  if (this.OccupiedBy.HP <= 0) {
                     this.IsOccupied = false;
                     this.OccupiedBy = null;
                  }
               }
            }
         } catch (Exception e) {
            MC.Curr.ShowException(e);
         }
      }
   }

   [Serializable]
   public class Stove : PhysicsEntity {
      /// <summary>
      /// Cleared to null when the stove runs out of energy.
      /// </summary>
      public InventoryItem FuelItem;
      /// <summary>
      /// Ingredient slots; two empty slots are created on first Initialize, and a slot becomes null
      /// once its count reaches zero.
      /// </summary>
      public List<InventoryItem> Ingridients;
      /// <summary>
      /// Single output slot; it holds one product type at a time, with Count stacking identical
      /// results.
      /// </summary>
      public InventoryItem Product;

      Animation StoveAnimation;
      Animation StoveWithFireAnimation;
      Light lightEmmitingWithFire;
      Light lightEmmitingWithoutFire;
      float activityTimer;
      public float MaxEnergy;

      public Stove() {
         InitialHP = 1;
         HP = InitialHP;
      }

      public override bool Initialize() {
         if (base.Initialize()) {
            // The null check keeps ingredients that were already loaded and only builds the two
            // empty slots for a new stove.
            if (this.Ingridients == null) {
               Ingridients = new List<InventoryItem>();
               Ingridients.Add(new InventoryItem());
               Ingridients.Add(new InventoryItem());
            }
            IdleSoundProbability = 100; // 100%
            IdleSoundFrequency = 5;
            IdleSoundTimer = IdleSoundFrequency;
            IsAttachable = true;
            lightEmmitingWithFire = new Light(new CCColor3B(255, 190, 0), 255);
            lightEmmitingWithoutFire = new Light();
            Caption = "火炉";
            LoadAnimations("Content/Animations/entitiesanimations.achx");
            StoveAnimation = animations.Find(item => item.Name == "Stove");
            StoveWithFireAnimation = animations.Find(item => item.Name == "StoveWithFire");
            CurrentAnimation = StoveAnimation;
            // Running the state update here makes the animation and light match the current Energy
            // as soon as the stove appears.
            UpdateStoveState();
            Node.ZOrder = 99999999;
            Node.Schedule(Activity);
            Node.Scale = 1.1f;
            return true;
         }
         return false;
      }

      void Activity(float seconds) {
         try {
            if (this.activityTimer > 1) {
               this.activityTimer = 0;
            }
            activityTimer += seconds;

            // The stove state is updated on every scheduled call, so fuel use and cooking progress
            // scale with the frame count, not with elapsed seconds.
            UpdateStoveState();
         } catch (Exception e) {
            MC.Curr.ShowException(e);
         }
      }

      void UpdateStoveState() {
         // While Energy is positive, each update burns 0.01, so an Energy of 3 lasts about 300
         // updates.
         if (Energy > 0) {
            this.IdleSound.Add("fire");
            Energy -= 0.01f;
            this.CurrentAnimation = StoveWithFireAnimation;
            for (int i = Ingridients.Count - 1; i >= 0; i--) {
               InventoryItem iItem = Ingridients[i];
               // Only ingredients that name a TransformedEntityType are heated; empty or null
               // slots are skipped.
               if (iItem != null && iItem.Entity != null && !String.IsNullOrEmpty(iItem.Entity.TransformedEntityType)) {
                  // Each heated ingredient gains 0.01 per update, so with a TransformEnergyLevel
                  // of 2 it converts after just over 200 updates.
                  iItem.Entity.Energy += 0.01f;
                  // Once an ingredient passes its transform level, its energy resets and one unit
                  // becomes a product; it waits while the product slot holds another type.
                  if (iItem.Entity.Energy > iItem.Entity.TransformEnergyLevel && (Product == null || Product.Entity == null || iItem.Entity.TransformedEntityType == Product.ItemType)) {
                     iItem.Entity.Energy = 0;

                     if (Product == null || Product.Entity == null) {
                        Product = new InventoryItem();
                        // The product is created by reflection from the type name in the running
                        // assembly; ItemType is then taken from the instance's full type name,
                        // which later ingredients are compared against.
                        GameEntity p = (GameEntity)System.Activator.CreateInstance(Assembly.GetExecutingAssembly().GetName().Name, iItem.Entity.TransformedEntityType).Unwrap();
                        Product.Count = 1;
                        Product.ItemType = p.GetType().ToString();
                        Product.Entity = p;
                     } else if (iItem.Entity.TransformedEntityType == Product.ItemType) Product.Count++;

                     // Each conversion uses one unit of the ingredient, so a stack of 3 gives
                     // three products, after which the slot is set to null.
                     iItem.Count--;
                     if (iItem.Count == 0) Ingridients[i] = null;
                  }
               }
            }
         } else {
            // With no energy left, the sound stops, the fuel reference is dropped and the unlit
            // animation is shown.
            IdleSound.Clear();
            FuelItem = null;
            CurrentAnimation = StoveAnimation;
         }
         // The light follows the animation, so a burning stove emits orange light and an unlit one
         // gets a default Light.
         if (this.CurrentAnimation == this.StoveWithFireAnimation) {
            this.LightEmitting = lightEmmitingWithFire;
         } else {
            this.LightEmitting = lightEmmitingWithoutFire;
         }
      }

      /// <summary>
      /// Placement needs an empty tile, an existing passable tile at worldY - 1, and a target that
      /// is either background or air; the stove is always centred.
      /// </summary>
      internal override bool Attach(Tile tile, Direction direction, bool playSound = true) {

         if (tile != null && tile.Entities.Count == 0) {
            // check has wall above
            Tile ft = MC.Curr.World.GetTileAt(tile.worldX, tile.worldY - 1);
            if (ft != null && ft.IsPassable && (tile.IsBackground || tile.TileType == Blocks.Air)) {
               this.Direction = Direction.Center;
               return base.Attach(tile, playSound);
            }
         }
         return false;
      }

      /// <summary>
      /// Only the game cursor opens the inventory together with this stove's menu; any other entity
      /// is ignored.
      /// </summary>
      internal void Use(GameEntity entity) {
         if (entity is GameCursor) {
            MC.Curr.World.Inventory.ShowInventory();
            MC.Curr.World.Inventory.ShowStoveMenu(this);
         }
      }
   }

   [Serializable]
   public class Chest : PhysicsEntity {
      /// <summary>
      /// A chest is golden when any of its stacks has the GoldResource type name; a null Items list
      /// makes it non-golden.
      /// </summary>
      public bool IsGoldenChest {
         get {
            if (Items == null) return false;
            foreach (InventoryItem i in Items) if (i.ItemType == typeof(GoldResource).ToString()) return true;
            return false;
         }
      }
      public ChestStates State;
      public List<InventoryItem> Items;
      Animation ChestClosedAnimation;
      Animation ChestOpenedAnimation;
      Animation GoldenChestOpenedAnimation;
      /// <summary>
      /// Initialised at construction, so a toggle within the first second after the chest is
      /// created is ignored.
      /// </summary>
      DateTime lastTimeToggled = DateTime.Now;

      public Chest() {
         InitialHP = 1;
         HP = InitialHP;
      }

      /// <summary>
      /// Adds a separate gold stack, with its count taken from CCRandom.GetRandomInt(1, 5), even if
      /// the chest already holds gold; nothing happens while Items is null, which is the case
      /// before Initialize.
      /// </summary>
      public void AddGoldenCoins() {
         if (Items != null) {
            InventoryItem p = new InventoryItem();
            GameEntity pr = (GameEntity)System.Activator.CreateInstance(Assembly.GetExecutingAssembly().GetName().Name, typeof(GoldResource).ToString()).Unwrap();
            p.Count = CCRandom.GetRandomInt(1, 5);
            p.ItemType = pr.GetType().ToString();
            p.Entity = pr;
            Items.Add(p);
         }
      }

      public override bool Initialize() {
         if (base.Initialize()) {
            // Items that were already loaded are kept; only a null list is replaced with an empty
            // one.
            if (Items == null) Items = new List<InventoryItem>();
            IsAttachable = true;
            Caption = "箱子";
            LoadAnimations("Content/Animations/entitiesanimations.achx");
            ChestClosedAnimation = animations.Find(item => item.Name == "ChestClosed");
            ChestOpenedAnimation = animations.Find(item => item.Name == "ChestOpened");
            GoldenChestOpenedAnimation = animations.Find(item => item.Name == "GoldenChestOpened");
            CurrentAnimation = ChestClosedAnimation;
            Node.ZOrder = 99999999;
            Node.Scale = 1.1f;
            return true;
         }
         return false;
      }

      /// <summary>
      /// Same placement rule as the stove: an empty tile, a passable tile at worldY - 1, and a
      /// background or air target, always centred.
      /// </summary>
      internal override bool Attach(Tile tile, Direction direction, bool playSound = true) {
         if (tile != null && tile.Entities.Count == 0) {
            // check has wall above
            Tile ft = MC.Curr.World.GetTileAt(tile.worldX, tile.worldY - 1);
            if (ft != null && ft.IsPassable && (tile.IsBackground || tile.TileType == Blocks.Air)) {
               this.Direction = Direction.Center;
               return base.Attach(tile, playSound);
            }
         }
         return false;
      }

      /// <summary>
      /// Without a world the chest neither changes state nor plays a sound; golden chests open with
      /// their own animation.
      /// </summary>
      public void Open() {
         if (MC.Curr.World != null) {
            if (IsGoldenChest) CurrentAnimation = GoldenChestOpenedAnimation;
            else CurrentAnimation = ChestOpenedAnimation;
            MC.Curr.PlaySound("door-open", 0.7f);
            this.SingleAnimationPerformed = false;
            State = ChestStates.Opened;
         }
      }
      public void Close() {
         if (MC.Curr.World != null) {
            CurrentAnimation = ChestClosedAnimation;
            MC.Curr.PlaySound("door-close", 0.7f);
            this.SingleAnimationPerformed = false;
            State = ChestStates.Closed;
         }
      }

      internal void Toggle() {
         // Toggles are spaced more than one second apart, and calls inside that window do nothing.
         if ((DateTime.Now - lastTimeToggled).TotalSeconds > 1) {
            lastTimeToggled = DateTime.Now;
            if (State == ChestStates.Closed) {
               Open();
            } else if (State == ChestStates.Opened) {
               // Closing a golden chest spills only the first gold stack, adding one GoldResource
               // per unit at LocationY + 1; for example, a stack of 3 drops three entities, and
               // any further gold stacks remain for the next close.
               if (IsGoldenChest) {
                  InventoryItem g = this.Items.FirstOrDefault(i => i.ItemType == typeof(GoldResource).ToString());
                  // A gold entity is added for each coin, and then the gold stack leaves the chest.
                  for (int i = 0; i < g.Count; i++) MC.Curr.World.AddEntity(new GoldResource(), LocationX, LocationY + 1, false, true);
                  Items.Remove(g);
               }
               Close();
            }
         }
      }

      /// <summary>
      /// Any entity that uses the chest toggles it; the entity itself is not examined.
      /// </summary>
      internal void Use(GameEntity entity) {
         Toggle();
      }
   }

   [Serializable]
   public class RedFlower : PhysicsEntity {
      float checkLifeTimer;

      public RedFlower() {
         InitialHP = 1;
         HP = InitialHP;
      }

      public override bool Initialize() {
         if (base.Initialize()) {
            IsAttachable = true;
            Caption = "红花";
            PlacedBlockType = Blocks.Void;
            IsSolid = false;
            LoadAnimations("Content/Animations/entitiesanimations.achx");
            Animation flower = animations.Find(item => item.Name == "RedFlower");
            CurrentAnimation = flower;
            Node.ZOrder = 9999999;
            Node.Scale = 1.5f;
            return true;
         }
         return false;
      }

      /// <summary>
      /// Flowers can only be placed on grassland or mountain tiles, and the requested direction is
      /// passed on unchanged.
      /// </summary>
      internal override bool Attach(Tile tile, Direction direction, bool playSound = true) {
         if (tile != null) {
            if (tile.TileType == Blocks.GrassLand || tile.TileType == Blocks.Mountain)
               return base.Attach(tile, direction, playSound);
         }
         return false;
      }

      public override void PerformActivity(float seconds) {
         // Nothing runs, not even the base activity, unless the scene reports the game as playing.
         if (GameController.Scene.GamePlaying) {
            base.PerformActivity(seconds);
            this.checkLifeTimer += seconds;
            if (this.checkLifeTimer > 1) {
               this.checkLifeTimer = 0;

               // Once a second, an attached flower whose tile is missing or is no longer grassland
               // or mountain is disposed.
               if (IsAttached) {
                  Tile t = MC.Curr.World.GetTileAt(this.LocationX, this.LocationY);
                  if (t == null || (t.TileType != Blocks.GrassLand && t.TileType != Blocks.Mountain)) this.Dispose();
               }
            }
         }
      }
   }

   [Serializable]
   public class YellowFlower : PhysicsEntity {
      float checkLifeTimer;

      public YellowFlower() {
         InitialHP = 1;
         HP = InitialHP;
      }

      public override bool Initialize() {
         if (base.Initialize()) {
            IsAttachable = true;
            Caption = "黄花";
            PlacedBlockType = Blocks.Void;
            IsSolid = false;
            LoadAnimations("Content/Animations/entitiesanimations.achx");
            Animation flower = animations.Find(item => item.Name == "YellowFlower");
            CurrentAnimation = flower;
            Node.ZOrder = 9999999;
            Node.Scale = 1.5f;
            return true;
         }
         return false;
      }

      /// <summary>
      /// Same placement rule as the red flower: grassland or mountain tiles only.
      /// </summary>
      internal override bool Attach(Tile tile, Direction direction, bool playSound = true) {
         if (tile != null) {
            if (tile.TileType == Blocks.GrassLand || tile.TileType == Blocks.Mountain)
               return base.Attach(tile, direction, playSound);
         }
         return false;
      }

      /// <summary>
      /// As with the red flower, the flower is disposed once a second if its tile is missing or no
      /// longer grassland or mountain, and only while the game is playing.
      /// </summary>
      public override void PerformActivity(float seconds) {
         if (GameController.Scene.GamePlaying) {
            base.PerformActivity(seconds);
            this.checkLifeTimer += seconds;
            if (this.checkLifeTimer > 1) {
               this.checkLifeTimer = 0;

               if (IsAttached) {
                  Tile t = MC.Curr.World.GetTileAt(this.LocationX, this.LocationY);
                  if (t == null || (t.TileType != Blocks.GrassLand && t.TileType != Blocks.Mountain)) this.Dispose();
               }
            }
         }
      }
   }

   [Serializable]
   public class BlueFlower : PhysicsEntity {
      float checkLifeTimer;

      public BlueFlower() {
         InitialHP = 1;
         HP = InitialHP;
      }

      public override bool Initialize() {
         if (base.Initialize()) {
            IsAttachable = true;
            Caption = "蓝花";
            PlacedBlockType = Blocks.Void;
            IsSolid = false;
            LoadAnimations("Content/Animations/entitiesanimations.achx");
            Animation flower = animations.Find(item => item.Name == "BlueFlower");
            CurrentAnimation = flower;
            Node.ZOrder = 9999999;
            Node.Scale = 1.5f;
            return true;
         }
         return false;
      }

      /// <summary>
      /// Grassland or mountain tiles only, as with the other flowers.
      /// </summary>
      internal override bool Attach(Tile tile, Direction direction, bool playSound = true) {
         if (tile != null) {
            if (tile.TileType == Blocks.GrassLand || tile.TileType == Blocks.Mountain)
               return base.Attach(tile, direction, playSound);
         }
         return false;
      }

      /// <summary>
      /// While the game is playing, an attached flower is disposed when the check finds its tile
      /// missing or changed.
      /// </summary>
      public override void PerformActivity(float seconds) {
         if (GameController.Scene.GamePlaying) {
            base.PerformActivity(seconds);
            this.checkLifeTimer += seconds;
            if (this.checkLifeTimer > 1) {
               this.checkLifeTimer = 0;

               if (IsAttached) {
                  Tile t = MC.Curr.World.GetTileAt(this.LocationX, this.LocationY);
                  if (t == null || (t.TileType != Blocks.GrassLand && t.TileType != Blocks.Mountain)) this.Dispose();
               }
            }
         }
      }
   }
}
