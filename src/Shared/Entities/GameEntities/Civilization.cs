/*
 * Keeps one civilization's side of the game: its units and cities, a fog-of-war grid, its
 * diplomatic relations and dialogue text, and the AI that plays it. Each turn, StartTurn refreshes
 * units and ProcessTurn runs every city; for AI civilizations, ProcessTurn also rolls for war and
 * trade. While an AI civilization holds the turn, PerformActivity starts ProcessAI about once a
 * second. ProcessAI asks DecideAIForUnit about each unit and finishes the turn once no unit needs
 * more attention. Diplomatic changes go through per-civilization DiplomaticRelation objects, which
 * the callers here update on both sides, and a human player is told through overlay notifications.
 */
using CocosSharp;
using Microsoft.Xna.Framework;
using Fenvivel.Entities;
using Fenvivel.Entities.GameEntities;
using Fenvivel.Shared.Entities.GameEntities.Civilizations;
using Fenvivel.Shared.Entities.UI;
using Fenvivel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Fenvivel.Shared.Entities.GameEntities
{
    [Serializable]
    public class Civilization : MunicipalUnit
    {
        /// <summary>
        /// Template entities this civilization can build. The id-taking constructor fills it with
        /// eight entries, and Reload initializes each one again after loading.
        /// </summary>
        public List<GameEntity> AvailableProduction;
        /// <summary>
        /// One relation per other civilization met, found by that civilization's ID. Relations are
        /// added only through AddDiplomaticRelation, which never adds a second relation for the
        /// same ID.
        /// </summary>
        public List<DiplomaticRelation> DiplomaticRelations;
    
        /// <summary>
        /// Names still free for new cities. FoundCity removes each name it uses, so a name is used
        /// once at most.
        /// </summary>
        public List<string> CityNames;
        /// <summary>
        /// Threshold for ShouldDeclareWar: a roll below it declares war. At the default of 0, no
        /// roll can be below it, so this civilization never starts a war on its own.
        /// </summary>
        public int Aggresiveness = 0;
        /// <summary>
        /// Scratch list that the Cities getter builds again on every read. It holds no state
        /// between reads.
        /// </summary>
        private List<City> cities;
        /// <summary>
        /// Selects which branch of DecideAIForUnit runs. UpdateAIState sets it, and Experimenting
        /// stays set until a war overrides it.
        /// </summary>
        public AICivState AICivState;
        /// <summary>
        /// Indexed [column, row] over the whole world grid. A cell of 0 counts as unseen, and
        /// CheckForNewDiploContacts treats any other value as seen.
        /// </summary>
        public int[,] FogOfWar;
        public List<UnitEntity> Units;
        public UnitEntity SelectedUnit;
        public UnitEntity NextUnit;
        /// <summary>
        /// Working index for GetNextUnit. It is set again at the start of every call.
        /// </summary>
        private int indexOfNextUnit;
        /// <summary>
        /// Seconds gathered during this AI civilization's turn. PerformActivity resets it to 0 each
        /// time it starts a pass.
        /// </summary>
        private float activityTimer;
        /// <summary>
        /// The unit the current AI pass is deciding on. DecideAIForUnit reads its moves and path in
        /// the Peace and War branches, and RemoveUnit clears it when that unit leaves.
        /// </summary>
        public UnitEntity CurrAIUnit;
        [NonSerialized]
        public CCSprite LeaderHead;
        public string LeaderHeadSpriteFileName;
        /// <summary>
        /// Per-city refresh flag. ProcessCity clears it before each city runs and checks it
        /// afterwards.
        /// </summary>
        public bool UpdateUI = false;

        /// <summary>
        /// Message templates keyed by DiplomaticMessageType. GetCivMessage fills in the
        /// %LEADER_NAME% and %CIV_NAME% placeholders. Both constructors build identical copies of
        /// this list, so any edit must be made in both.
        /// </summary>
        private List<DiploMessage> DiploMessages;

        /// <summary>
        /// Reply choices offered for each message type, returned by GetAnswers in list order. Like
        /// DiploMessages, this list is built in both constructors.
        /// </summary>
        private List<DiplomacyAnswer> DiploAnswers;

        public virtual CCColor4B CivColor => CCColor4B.Red;
        public virtual CCColor4B BorderColor => CCColor4B.Blue;

        /// <summary>
        /// Builds a new list on each read from the relations that have a signed trading agreement.
        /// Changes made to the returned list do not reach DiplomaticRelations.
        /// </summary>
        public List<DiplomaticRelation> TradingRelations
        {
            get
            {
                var res = new List<DiplomaticRelation>();
                foreach (var relation in DiplomaticRelations)
                    if (relation.IsTradingAggrementSigned)
                        res.Add(relation);
                return res;
            }
        }

        /// <summary>
        /// The civilization-level gold total, cast from the base class storage lookup.
        /// CalculateStorageResources sets it as the sum over all cities.
        /// </summary>
        public GoldResource Gold
        {
            get
            {
                return (GoldResource)GetStorageResource(typeof(GoldResource));
            }
        }

        public string Name { get; set; }
        public PlayerType PlayerType { get; set; }
        public int ID { get; set; }

        /// <summary>
        /// Derived from Units on every read, keeping Units order. A city therefore appears here as
        /// soon as AddUnit adds it and disappears once RemoveUnit removes it.
        /// </summary>
        public IEnumerable<City> Cities
        {
            get
            {
                cities = new List<City>();
                foreach (var item in Units)
                    if (item is City)
                        cities.Add((City)item);
                return cities;
            }
        }

        /// <summary>
        /// Set for the length of a ProcessAI pass. The delayed follow-up pass checks it so that it
        /// does not start while another pass is running.
        /// </summary>
        public bool IsAIDeciding { get; private set; }

        /// <summary>
        /// Parameterless constructor, used when the object is created without an ID. Unlike the
        /// id-taking constructor, it adds no production templates and sets no ID. It also hides the
        /// node.
        /// </summary>
        public Civilization()
        {
            AvailableProduction = new List<GameEntity>();
            DiplomaticRelations = new List<DiplomaticRelation>();
            CityNames = new List<string>();
            Units = new List<UnitEntity>();

            DiploMessages = new List<DiploMessage>
            {
                new DiploMessage{ Type = DiplomaticMessageType.FirstContact, Text="你好你好~我是%LEADER_NAME%，以国王之位统治着%CIV_NAME%。你先起个话头？" },
                new DiploMessage{ Type = DiplomaticMessageType.Greetings, Text="您好~那么您想和谁谈谈呢？" },
                new DiploMessage{ Type = DiplomaticMessageType.GreetingsWar, Text="我才不要和你说话呢，垃圾。" },
                new DiploMessage{ Type = DiplomaticMessageType.MadePeace, Text="我可是很愿意听一听的哦。" },
                new DiploMessage{ Type = DiplomaticMessageType.DeclaredWarOn, Text="这就是你的目的了？你肯定会后悔的。我们的雄兵会把你打趴的！哼！" },
                new DiploMessage{ Type = DiplomaticMessageType.TradeAggrementSigned, Text="能和你交易真是让人感到开心呢。" },
                new DiploMessage{ Type = DiplomaticMessageType.TradeAggrementRejected, Text="抱歉，现在没有和你交易的意愿。" },
                new DiploMessage{ Type = DiplomaticMessageType.TradeAggrement, Text="我们有的是货。怎么样，来把贸易合同签了吧。" },
                new DiploMessage{ Type = DiplomaticMessageType.NotContentWithAnswer, Text="成。是该如此。" },
                new DiploMessage{ Type = DiplomaticMessageType.ContentWithAnswer, Text="我可是很愿意听一听的哦。" },
                new DiploMessage{ Type = DiplomaticMessageType.DeclaresWar, Text="你这个渣渣看面相就像是我的手下败将。我的军队会向你验证这一点。（宣战）" }
            };

            DiploAnswers = new List<DiplomacyAnswer>
            {
                // First Contact
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.FirstContact, AnswerType = DiplomacyAnswerType.MakePeace, Text="让我们共享和平岁月。" },
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.FirstContact, AnswerType = DiplomacyAnswerType.DeclareWar, Text="这小山又怎容得两只虎王？（宣战）" },

                // Greetings
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.Greetings, AnswerType = DiplomacyAnswerType.GoodBye, Text="没什么。再见挥挥。" },
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.Greetings, AnswerType = DiplomacyAnswerType.AskForTradeAgreement, Text="我们有的是货。怎么样，来把贸易合同签了吧。" },
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.Greetings, AnswerType = DiplomacyAnswerType.DeclareWar, Text="这小山又怎容得两只虎王？（宣战）" },

                // GreetingsWar
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.GreetingsWar, AnswerType = DiplomacyAnswerType.GoodBye, Text="就该如此！" },
                
                // MadePeace
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.MadePeace, AnswerType = DiplomacyAnswerType.GoodBye, Text="再见咯~" },
                
                // DeclaresWar
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.DeclaresWar, AnswerType = DiplomacyAnswerType.GoodBye, Text="就该如此！" },
                
                // DeclaredWarOn
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.DeclaredWarOn, AnswerType = DiplomacyAnswerType.GoodBye, Text="就该如此！" },
                
                // TradeAggrementRejected
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.TradeAggrementRejected, AnswerType = DiplomacyAnswerType.GoodBye, Text="成吧，给我们更多的货。" },
                
                // TradeAggrement
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.TradeAggrement, AnswerType = DiplomacyAnswerType.SignTradeAggrement, Text="我很同意。让我们共同振兴国家。" },
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.TradeAggrement, AnswerType = DiplomacyAnswerType.GoodBye, Text="才不要和你交易呢。" }
            };

            // Keeps the node hidden until UpdateVisibility first runs.
            Node.Visible = false;
            CreateFogOfWar();
        }

        /// <summary>
        /// Creates the fog grid only when none exists yet, so calling it from both constructors
        /// never replaces an existing grid. New cells all start at 0 (unseen).
        /// </summary>
        private void CreateFogOfWar()
        {
            if (FogOfWar == null)
            {
                FogOfWar = new int[World.Columns, World.Rows];

                for (int x = 0; x < World.Columns; x++)
                {
                    for (int y = 0; y < World.Rows; y++)
                    {
                        FogOfWar[x, y] = 0;
                    }
                }
            }
        }

        
        /// <summary>
        /// Adds a Peace modifier to this side's relation only, so SendMessage calls it once from
        /// each civilization. A relation with otherCiv must already exist, because the lookup
        /// result is used directly.
        /// </summary>
        public void MakePeaceWith(Civilization otherCiv)
        {
            GetDiplomaticRelationWith(otherCiv).AddModifier(DiplomaticState.Peace);

            if (PlayerType == PlayerType.AI) UpdateAIState();
            if (otherCiv.PlayerType == PlayerType.AI) otherCiv.UpdateAIState();
        }

        /// <summary>
        /// Clears every modifier first, which drops any peace or trade agreement, then adds War.
        /// Callers that mirror a declaration pass sendFromPlayer = true on the second call, so a
        /// human player gets one notification, not two.
        /// </summary>
        public void DeclareWarOn(Civilization otherCiv, bool sendFromPlayer = false)
        {
            var dr = GetDiplomaticRelationWith(otherCiv);
            dr.RemoveAllModifiers();
            dr.AddModifier(DiplomaticState.War);

            if (PlayerType == PlayerType.AI) UpdateAIState();
            if (otherCiv.PlayerType == PlayerType.AI) otherCiv.UpdateAIState();

            // The notification is built on the human's own relation toward this civilization. That
            // way the contact screen opens on the declaring leader.
            if (!sendFromPlayer)
                if (otherCiv.PlayerType == PlayerType.Human)
                {                    
                    Notification notif = new Notification();
                    notif.DiplomaticRelation = otherCiv.GetDiplomaticRelationWith(this);
                    notif.DiploMessage = DiplomaticMessageType.DeclaresWar;
                    notif.CivTab = CivMenuTabs.ContactLeader;
                    notif.InstantShow = true;
                    MC.Curr.World.Overlay.AddNotification(notif);
                }
        }

        /// <summary>
        /// Any relation at war switches the AI to War, even while it is Experimenting. Without a
        /// war, every state except Experimenting returns to Peace.
        /// </summary>
        public void UpdateAIState()
        {
            if (IsAtWar)
            {
                AICivState = AICivState.War;
                return;
            }

            if (AICivState != AICivState.Experimenting)
            {
                AICivState = AICivState.Peace;
            }
        }

        /// <summary>
        /// Returns null when no relation with that ID exists. IsAtWarWith checks for that null,
        /// while most other callers use the result directly.
        /// </summary>
        private DiplomaticRelation GetDiplomaticRelationWith(int otherCivId)
        {
            return DiplomaticRelations.FirstOrDefault(d => d.Civilization.ID == otherCivId);
        }

        private DiplomaticRelation GetDiplomaticRelationWith(Civilization otherCiv)
        {
            return GetDiplomaticRelationWith(otherCiv.ID);
        }

        /// <summary>
        /// A civilization counts as related to itself. AddDiplomaticRelation therefore never
        /// creates a relation with itself.
        /// </summary>
        public bool HasDiplomaticRelationsWith(Civilization otherCiv)
        {
            if (otherCiv.ID == ID) return true;
            return DiplomaticRelations.Any(dr => dr.Civilization.ID == otherCiv.ID);
        }

        /// <summary>
        /// Adding a relation twice is harmless: the second call returns the existing relation. For
        /// this civilization itself, nothing is added, and the result is whatever the lookup finds,
        /// usually null. Only a newly made relation raises the first-contact notification, and only
        /// for a human civilization.
        /// </summary>
        public DiplomaticRelation AddDiplomaticRelation(Civilization otherCiv)
        {
            DiplomaticRelation res = null;
            if (HasDiplomaticRelationsWith(otherCiv))
                res = GetDiplomaticRelationWith(otherCiv);
            else
            {
                res = new DiplomaticRelation();
                res.Civilization = otherCiv;
                DiplomaticRelations.Add(res);

                if (PlayerType == PlayerType.Human)
                {
                    Notification notif = new Notification();
                    notif.DiplomaticRelation = res;
                    notif.DiploMessage = DiplomaticMessageType.FirstContact;
                    notif.CivTab = CivMenuTabs.ContactLeader;
                    notif.InstantShow = true;
                    MC.Curr.World.Overlay.AddNotification(notif);
                }
            }

            return res;
        }

        /// <summary>
        /// Main constructor for a new civilization. It builds the same dialogue tables as the
        /// parameterless one, seeds the production list, and sets the ID that every relation lookup
        /// uses.
        /// </summary>
        public Civilization(int id, PlayerType playerType)
        {
            AvailableProduction = new List<GameEntity>();
            DiplomaticRelations = new List<DiplomaticRelation>();
            CityNames = new List<string>();
            Units = new List<UnitEntity>();

            DiploMessages = new List<DiploMessage>
            {
                new DiploMessage{ Type = DiplomaticMessageType.FirstContact, Text="你好你好~我是%LEADER_NAME%，以国王之位统治着%CIV_NAME%。你先起个话头？" },
                new DiploMessage{ Type = DiplomaticMessageType.Greetings, Text="您好~那么您想和谁谈谈呢？" },
                new DiploMessage{ Type = DiplomaticMessageType.GreetingsWar, Text="我才不要和你说话呢，垃圾。" },
                new DiploMessage{ Type = DiplomaticMessageType.MadePeace, Text="我可是很愿意听一听的哦。" },
                new DiploMessage{ Type = DiplomaticMessageType.DeclaredWarOn, Text="这就是你的目的了？你肯定会后悔的。我们的雄兵会把你打趴的！哼！" },
                new DiploMessage{ Type = DiplomaticMessageType.TradeAggrementSigned, Text="能和你交易真是让人感到开心呢。" },
                new DiploMessage{ Type = DiplomaticMessageType.TradeAggrementRejected, Text="抱歉，现在没有和你交易的意愿。" },
                new DiploMessage{ Type = DiplomaticMessageType.TradeAggrement, Text="我们有的是货。怎么样，来把贸易合同签了吧。" },
                new DiploMessage{ Type = DiplomaticMessageType.NotContentWithAnswer, Text="成。是该如此。" },
                new DiploMessage{ Type = DiplomaticMessageType.ContentWithAnswer, Text="我可是很愿意听一听的哦。" },
                new DiploMessage{ Type = DiplomaticMessageType.DeclaresWar, Text="你这个渣渣看面相就像是我的手下败将。我的军队会向你验证这一点。（宣战）" }
            };

            DiploAnswers = new List<DiplomacyAnswer>
            {
                // First Contact
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.FirstContact, AnswerType = DiplomacyAnswerType.MakePeace, Text="让我们共享和平岁月。" },
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.FirstContact, AnswerType = DiplomacyAnswerType.DeclareWar, Text="这小山又怎容得两只虎王？（宣战）" },

                // Greetings
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.Greetings, AnswerType = DiplomacyAnswerType.GoodBye, Text="没什么。再见挥挥。" },
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.Greetings, AnswerType = DiplomacyAnswerType.AskForTradeAgreement, Text="我们有的是货。怎么样，来把贸易合同签了吧。" },
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.Greetings, AnswerType = DiplomacyAnswerType.DeclareWar, Text="这小山又怎容得两只虎王？（宣战）" },

                // GreetingsWar
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.GreetingsWar, AnswerType = DiplomacyAnswerType.GoodBye, Text="就该如此！" },
                
                // MadePeace
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.MadePeace, AnswerType = DiplomacyAnswerType.GoodBye, Text="再见咯~" },
                
                // DeclaresWar
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.DeclaresWar, AnswerType = DiplomacyAnswerType.GoodBye, Text="就该如此！" },
                
                // DeclaredWarOn
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.DeclaredWarOn, AnswerType = DiplomacyAnswerType.GoodBye, Text="就该如此！" },
                
                // TradeAggrementRejected
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.TradeAggrementRejected, AnswerType = DiplomacyAnswerType.GoodBye, Text="成吧，给我们更多的货。" },
                
                // TradeAggrement
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.TradeAggrement, AnswerType = DiplomacyAnswerType.SignTradeAggrement, Text="我很同意。让我们共同振兴国家。" },
                new DiplomacyAnswer{ AnswerToMessage = DiplomaticMessageType.TradeAggrement, AnswerType = DiplomacyAnswerType.GoodBye, Text="才不要和你交易呢。" }
            };

            AvailableProduction.Add(new Settler());
            AvailableProduction.Add(new Explorer());
            AvailableProduction.Add(new Worker());
            AvailableProduction.Add(new Knight());
            AvailableProduction.Add(new FishingBoat());
            AvailableProduction.Add(new Cog());
            AvailableProduction.Add(new Granary());
            AvailableProduction.Add(new Harbor());

            ID = id;
            this.PlayerType = playerType;
            CreateFogOfWar();
        }

        /// <summary>
        /// Run at the start of this civilization's turn. AI cities are marked unprocessed. Each
        /// unit gets its full moves back and wakes unless it is sleeping.
        /// </summary>
        internal void StartTurn()
        {
            if (PlayerType == PlayerType.AI)
                foreach (City city in Cities)
                    city.AIProcessed = false;

            foreach (var unit in Units)
            {
                unit.IsSkippingTurn = false;
                unit.MovesLeft = unit.InitialMoves;
                if (!unit.IsSleeping)
                    unit.Enable();
                // Healing adds up: 1 for friendly borders, 1 for a city tile and 1 always. For
                // example, a unit in its own city inside its borders gets 3 HP per turn, and one
                // outside the borders gets 1.
                if (unit.IsInsideFriendlyBorders) unit.RestoreHP(1);
                if (unit.IsOnCityTile) unit.RestoreHP(1);
                unit.RestoreHP(1);
            }
         
            if (PlayerType == PlayerType.Human)
            {
                MC.Curr.World.Overlay.Cycle();
                MC.Curr.World.Overlay.Update();

                // Shows only the first waiting notification. The overlay decides when the rest
                // appear.
                if (MC.Curr.World.Overlay.Notifications.Count > 0)
                    MC.Curr.World.Overlay.ShowNextNotification();
            }
        }

        /// <summary>
        /// Finds the next unit that needs attention, starting just after the current NextUnit. For
        /// example, with 4 units and NextUnit at index 2, it checks indices 3, 0, 1, 2 and so on
        /// until i reaches 8. If NextUnit is no longer in Units, IndexOf gives -1, so the search
        /// starts at 0. An empty Units list skips the loop and so never takes a modulo by zero.
        /// </summary>
        public void GetNextUnit()
        {
            if (NextUnit != null) indexOfNextUnit = Units.IndexOf(NextUnit) + 1; else indexOfNextUnit = 0;
            bool foundUnitToAdvance = false;
            for (int i = indexOfNextUnit; i < Units.Count * 2; i++)
            {
                var u = Units[i % Units.Count];
                // && binds tighter than ||, so a unit qualifies in either of two cases. The first
                // is a unit of the civilization whose turn it is, not skipping, with moves left,
                // not carried and awake. The second is any city with nothing in production,
                // whatever the turn.
                if (u.AssignedCivilization.ID == MC.Curr.World.CurrentCivTurn.ID && !u.IsSkippingTurn &&
                    u.MovesLeft > 0 && u.CarriedOn == null && !u.IsSleeping ||
                    u is City && (u as City).CurrentlyProducing == null)
                {
                    foundUnitToAdvance = true;
                    NextUnit = u;
                    break;
                }
            }
            if (!foundUnitToAdvance) NextUnit = null;

            // Glow marks the end-turn button when no unit is left to handle. Cycle marks it when
            // there is one to step to.
            if (NextUnit == null)
            {
                MC.Curr.World.Overlay.SetEndTurnButtonStatus(TurnButtonStates.Glow);
            }
            else
            {
                MC.Curr.World.Overlay.SetEndTurnButtonStatus(TurnButtonStates.Cycle);
            }
        }

        /// <summary>
        /// A civilization node is shown whatever view bounds are passed in.
        /// </summary>
        internal override void UpdateVisibility(float minX, float maxX, float minY, float maxY)
        {
            Node.Visible = true;
        }

        /// <summary>
        /// Only the AI civilization whose turn it is advances its timer. Any time beyond the second
        /// is dropped: for example, frames of 0.6 s and 0.6 s reach 1.2 s, which starts a pass and
        /// resets the timer to 0, not 0.2.
        /// </summary>
        public override void PerformActivity(float seconds)
        {
            base.PerformActivity(seconds);
            if (PlayerType == PlayerType.AI && MC.Curr.World.CurrentCivTurn.ID == ID)
            {
                activityTimer += seconds;
                // A pass about once a second of the AI turn: the timer starts again at each one.
                if (activityTimer > 1.0f)
                {
                    activityTimer = 0;
                    ProcessAI(null);
                }
            }
        }

        

        /// <summary>
        /// With no unit given, it decides for every unit. Going backwards means that a settler
        /// removing itself (for example, after founding a city) shifts only entries that were
        /// already visited. With a unit given, that unit's result is ignored and allDone stays
        /// true.
        /// </summary>
        public void ProcessAI(UnitEntity unit = null)
        {
            IsAIDeciding = true;
            bool allDone = true;

            
            if (unit == null)
            {
                // CurrAIUnit is set before each decision because DecideAIForUnit checks
                // CurrAIUnit, not u, in its Peace and War branches.
                for (int i = Units.Count - 1; i >= 0; i--)
                {
                    var u = Units[i];
                    CurrAIUnit = u;
                    if (DecideAIForUnit(u, true)) allDone = false;
                }
            }
            else
            {
                DecideAIForUnit(unit, true);
            }

            // A unit acting in this pass may already have finished this civilization's turn
            // through a nested pass; the turn that runs now is then not finished a second time.
            if (allDone && MC.Curr.World.CurrentCivTurn == this)
                MC.Curr.World.FinishTurn();
            else
                Execute(() =>
                {
                    if (MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.AI && !MC.Curr.World.CurrentCivTurn.IsAIDeciding)
                        MC.Curr.World.CurrentCivTurn.ProcessAI(null);
                }, 1000
            );
            IsAIDeciding = false;
        }

        /// <summary>
        /// Removes every unit, working backwards because RemoveUnit shrinks Units. It then marks
        /// the civilization conquered, and a human player sees the game-over screen naming the
        /// conqueror.
        /// </summary>
        internal void CivilizationConqueredBy(Civilization otherCiv)
        {
            for (int i = Units.Count - 1; i >= 0; i--)
                RemoveUnit(Units[i]);

            Conquered = true;

            if (PlayerType == PlayerType.Human)
                MC.Curr.World.Overlay.ShowGameOverScreen(otherCiv);
        }

        /// <summary>
        /// Fire-and-forget delay: the caller cannot await the action or catch exceptions it throws.
        /// </summary>
        public async void Execute(Action action, int timeoutInMilliseconds)
        {
            await Task.Delay(timeoutInMilliseconds);
            action();
        }

        /// <summary>
        /// Assigns an AI state to one unit according to the civilization's AICivState, and may run
        /// that state right away. Returns true only when the unit has orders and is either a city
        /// or a unit with moves left. ProcessAI counts a true result as the turn not yet being
        /// finished.
        /// </summary>
        public bool DecideAIForUnit(UnitEntity u, bool runFromCiv)
        {
            bool foundActions = false;

            // Experimenting only gives orders to uncarried units that have moves and no current
            // orders. A settler moves on from FindNearestLandToSettle to FoundCity. A cog with
            // cargo goes to FindNearestLand and then to CarryOffUnit. Every other unit stands
            // sentry with no orders.
            if (AICivState == AICivState.Experimenting)
            {
                if (u.CarriedOn == null && u.MovesLeft > 0 && !u.HasOrders)
                    if (u is Settler && u.AIUnitState == AIUnitState.FindNearestLandToSettle)
                    {
                        u.HasOrders = true;
                        u.AIUnitState = AIUnitState.FoundCity;
                    }
                    else if (u is Settler)
                    {
                        u.HasOrders = true;
                        u.AIUnitState = AIUnitState.FindNearestLandToSettle;
                    }
                    else if (u is Cog && u.AIUnitState == AIUnitState.FindNearestLand)
                    {
                        u.HasOrders = true;
                        u.AIUnitState = AIUnitState.CarryOffUnit;
                    }
                    else if (u is Cog && u.Inventory.Items.Count > 0)
                    {
                        u.HasOrders = true;
                        u.AIUnitState = AIUnitState.FindNearestLand;
                    }
                    else
                    {
                        u.HasOrders = false;
                        u.AIUnitState = AIUnitState.Sentry;
                    }
            }
            else if (AICivState == AICivState.Peace)
            {
                // Orders change only when the current AI unit still has moves and no pending path,
                // or when it is a city. A unit that is still walking a path keeps its state.
                if ((u.CarriedOn == null && CurrAIUnit != null && CurrAIUnit.MovesLeft > 0 && !CurrAIUnit.HasPath) || CurrAIUnit is City)
                    if (u is City && (u as City).CurrentlyProducing == null)
                    {
                        u.HasOrders = true;
                        u.AIUnitState = AIUnitState.ChooseProduction;
                    }
                    else if (u is Settler && u.AIUnitState == AIUnitState.FindNearestLandToSettle)
                    {
                        u.HasOrders = true;
                        u.AIUnitState = AIUnitState.FoundCity;
                    }
                    else if (u is Settler)
                    {
                        u.HasOrders = true;
                        u.AIUnitState = AIUnitState.FindNearestLandToSettle;
                    }
                    else if (u is Cog && AIUnitState != AIUnitState.GoToNearestCity)
                    {
                        u.HasOrders = true;
                        u.AIUnitState = AIUnitState.Explore;
                    }
                    else if (u is Knight && AIUnitState != AIUnitState.GoToNearestCity)
                    {
                        u.HasOrders = true;
                        u.AIUnitState = AIUnitState.Explore;
                    }
                    else if (u is Explorer && AIUnitState != AIUnitState.GoToNearestCity)
                    {
                        u.HasOrders = true;
                        u.AIUnitState = AIUnitState.Explore;
                    }
                    else if ((u is Worker || u is FishingBoat) && u.AIUnitState == AIUnitState.GoToWorkableTile)
                    {
                        u.HasOrders = true;
                        u.AIUnitState = AIUnitState.WorkTile;
                    }
                    else if (u is Worker || u is FishingBoat)
                    {
                        u.HasOrders = true;
                        u.AIUnitState = AIUnitState.GoToWorkableTile;
                    }
                    else
                    {
                        // A unit that fits no other case stands sentry and runs that state at
                        // once, without orders.
                        u.HasOrders = false;
                        u.AIUnitState = AIUnitState.Sentry;
                        u.ProcessAIState();
                    }

                // A pending path with moves left counts as work in progress. The unit is kept
                // ordered, and the ProcessAIState call below is skipped for it this pass.
                if (CurrAIUnit != null && CurrAIUnit.HasPath && CurrAIUnit.MovesLeft > 0)
                {
                    foundActions = true;
                    u.HasOrders = true;
                }
            }
            else if (AICivState == AICivState.War)
            {
                // Same gating and settler, worker and city cases as Peace. The difference is that
                // cogs and knights switch to AttackNearestEnemy while explorers keep exploring.
                if ((u.CarriedOn == null && CurrAIUnit != null && CurrAIUnit.MovesLeft > 0 && !CurrAIUnit.HasPath) || CurrAIUnit is City)
                    if (u is City && (u as City).CurrentlyProducing == null)
                    {
                        u.HasOrders = true;
                        u.AIUnitState = AIUnitState.ChooseProduction;
                    }
                    else if (u is Settler && u.AIUnitState == AIUnitState.FindNearestLandToSettle)
                    {
                        u.HasOrders = true;
                        u.AIUnitState = AIUnitState.FoundCity;
                    }
                    else if (u is Settler)
                    {
                        u.HasOrders = true;
                        u.AIUnitState = AIUnitState.FindNearestLandToSettle;
                    }
                    else if (u is Cog && AIUnitState != AIUnitState.GoToNearestCity)
                    {
                        u.HasOrders = true;
                        u.AIUnitState = AIUnitState.AttackNearestEnemy;
                    }
                    else if (u is Knight && AIUnitState != AIUnitState.GoToNearestCity)
                    {
                        u.HasOrders = true;
                        u.AIUnitState = AIUnitState.AttackNearestEnemy;
                    }
                    else if (u is Explorer && AIUnitState != AIUnitState.GoToNearestCity)
                    {
                        u.HasOrders = true;
                        u.AIUnitState = AIUnitState.Explore;
                    }
                    else if ((u is Worker || u is FishingBoat) && u.AIUnitState == AIUnitState.GoToWorkableTile)
                    {
                        u.HasOrders = true;
                        u.AIUnitState = AIUnitState.WorkTile;
                    }
                    else if (u is Worker || u is FishingBoat)
                    {
                        u.HasOrders = true;
                        u.AIUnitState = AIUnitState.GoToWorkableTile;
                    }
                    else
                    {
                        u.HasOrders = false;
                        u.AIUnitState = AIUnitState.Sentry;
                        u.ProcessAIState();
                    }

                if (CurrAIUnit != null && CurrAIUnit.HasPath && CurrAIUnit.MovesLeft > 0)
                {
                    foundActions = true;
                    u.HasOrders = true;
                }
            }

            // Runs the chosen state for units with orders, except those just counted as following
            // a path.
            if (u.HasOrders && !foundActions)
            {
                u.ProcessAIState();
            }

            // HasOrders here is this civilization's own member, not the unit's. The full pass
            // starts only when this method was called from outside ProcessAI.
            if (!runFromCiv && !HasOrders && !foundActions)
                ProcessAI(null);

            // The else belongs to the inner if: an ordered non-city unit with no moves left
            // returns false.
            if (u.HasOrders) if (u is City || (!(u is City) && u.MovesLeft > 0)) return u.HasOrders;
            else return false;

            return false;
        }

        public bool IsAtWar
        {
            get
            {
                return DiplomaticRelations.Any(dr => dr.PresentState == DiplomaticState.War);
            }
        }

        public string LeaderName { get; set; }
        public bool IsSpawned { get; internal set; }
        public Tile SpawnedTile { get; internal set; }
        public bool Conquered { get; private set; }

        /// <summary>
        /// A civilization with no relation to civId is never counted as at war with it.
        /// </summary>
        internal override bool IsAtWarWith(int civId)
        {
            var relation = GetDiplomaticRelationWith(civId);

            if (relation == null) return false;

            return (relation.PresentState == DiplomaticState.War);
        }

        /// <summary>
        /// Moves to a new unit only when there is none or the current one has run out of moves.
        /// GetNextUnit picks the new one.
        /// </summary>
        private void SetCurrentAIUnit()
        {
            if (CurrAIUnit == null || CurrAIUnit.MovesLeft == 0)
            {
                GetNextUnit();
                CurrAIUnit = NextUnit;
            }
        }

        /// <summary>
        /// Turns a settler into a city on its tile and returns the city. Returns null when the
        /// settler cannot found one.
        /// </summary>
        internal City FoundCity(UnitEntity settler)
        {
            City city = null;
            if (settler.CanFoundCity)
            {
                // For AI turns, every land, passable tile on the path from the settler to each
                // existing city is marked for road building. The paths are found before the new
                // city exists.
                if (MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.AI)
                {
                    Point unitLocation = new Point(settler.LocationX, settler.LocationY);
                    foreach (var c in Cities)
                    {
                        Point cLocation = new Point(c.LocationX, c.LocationY);
                        var path = MC.Curr.GetPathTo(unitLocation, cLocation, true, true, settler);

                        if (path != null && path.Count > 0)
                        {
                            foreach (Point p in path)
                            {
                                Tile tile = MC.Curr.World.GetTileAt(p.X, p.Y);
                                if (tile != null && tile.IsLand && tile.IsPassable)
                                    tile.AIBuildRoadHere = true;
                            }
                        }
                    }
                }

                city = new City();
                city.AssignedCivilization = this;

                city.Population = 1;

                // The first city always takes the first name, because the new city is not yet in
                // Units when Cities.Count() is checked. Later cities take a random entry from
                // index 0 to CityNames.Count - 1. When no names are left, the city keeps whatever
                // name City gives it by default.
                if (CityNames.Count > 0)
                {
                    int cityNameIndex = CCRandom.GetRandomInt(0, CityNames.Count - 1);
                    string cityName = CityNames[cityNameIndex];
                    if (Cities.Count() == 0) cityName = CityNames[0];
                    city.ChangeName(cityName);
                    city.UpdateCityBar();
                    CityNames.Remove(cityName);
                }

                //Remove resources and add them to the storage. 
                foreach (TerrainFeature resource in settler.AttachedToTile.Entities.Where(e => e is TerrainFeature).ToList())
                {
                    resource.Detatch(settler.AttachedToTile);


                    for(int c = 0; c < 10; c++)
                        city.AddResource(resource.Yield);

                    if (!(resource is Hills) && !(resource is River))
                        MC.Curr.World.RemoveEntity(resource);
                }

                var cityTile = settler.AttachedToTile;

                // Raises the city tile to 2 food.
                if (cityTile.Yield.Food.Count < 2) //Standard
                    cityTile.yield.Food.Count += 2 - settler.AttachedToTile.Yield.Food.Count;

                //Make sure that city has atleast 1 productivity.
                if (cityTile.Yield.Tools.Count == 0) cityTile.yield.Tools.Count = 1;

                // The city is attached to the settler's tile before the settler is removed, so
                // AttachedToTile is still set when it is read here.
                AddUnit(city, settler.AttachedToTile);
                RemoveUnit(settler);

                city.Select();

                if (MC.Curr.World.CurrentCivTurn.PlayerType == PlayerType.Human)
                    MC.Curr.World.Overlay.Update();

                //Claim tiles for city
                ClaimTilesForNewCity(city);

                city.CurrentCityFocus = RearrangeTilesFocus.Default;
                if (city.ClaimedTiles.Count > 0)
                    city.RearrangeWorkedTiles();
                MC.Curr.World.CurrentChunk.DrawCivBorders();
            }

            if (city != null)
                city.BuildRoad();

            return city;
        }

        /// <summary>
        /// Processes cities backwards over Units, then runs the AI diplomacy rolls.
        /// </summary>
        internal void ProcessTurn()
        {
            for (int i = Units.Count - 1; i >= 0; i--)
            {
                var u = Units[i];
                if (u is City)
                    ProcessCity((City)u);
            }

            ProcessDiplomacyRelations();
        }

        private void ProcessDiplomacyRelations()
        {
            // Only AI civilizations roll for war and trade. Human players act through SendMessage.
            if (PlayerType == PlayerType.AI)
            {
                foreach (var diploRelation in DiplomaticRelations)
                {
                    diploRelation.RecalculateModifiers();
                    if (ShouldDeclareWar(diploRelation))
                    {
                        // Declares from this side first, which notifies a human target. The
                        // mirrored call passes true so that no second notification follows.
                        DeclareWarOn(diploRelation.Civilization);
                        diploRelation.Civilization.DeclareWarOn(this, true);
                    }

                    // The second check runs only if this AI is willing. With a human partner, that
                    // check sends a proposal notification and returns false, so an AI–human
                    // agreement is never signed here; the human answers through SendMessage
                    // instead.
                    if (!diploRelation.IsTradingAggrementSigned 
                        && ShouldTradeAggreementWith(diploRelation.Civilization, false) 
                        && ShouldTradeAggreementWith(diploRelation.Civilization, true))
                        MakeTradeAggreement(diploRelation);

                    
                }
            }
        }

        /// <summary>
        /// Signs on both relations, the partner's first, so both civilizations update their AI
        /// state.
        /// </summary>
        private void MakeTradeAggreement(DiplomaticRelation dr)
        {
            dr.Civilization.MakeTradeAggreementWith(this);
            MakeTradeAggreementWith(dr.Civilization);
        }

        /// <summary>
        /// Lower attitudes roll over smaller ranges, which makes war more likely. For example, with
        /// Aggresiveness 10, a Hostile roll of 0–50 declares war about one time in five, and a
        /// Friendly roll of 0–50000 almost never does. Ally makes the roll Aggresiveness + 1, so it
        /// never declares war. An attitude not listed leaves the roll at 0, which declares war
        /// whenever Aggresiveness is above 0.
        /// </summary>
        private bool ShouldDeclareWar(DiplomaticRelation dr)
        {
            int rand = 0;

            switch (dr.CurrentAttitude)
            {
                case AttitudeStatus.Hostile:
                    rand = CCRandom.GetRandomInt(0, 50); break;
                case AttitudeStatus.Cautious:
                    rand = CCRandom.GetRandomInt(0, 500); break;
                case AttitudeStatus.Neutral:
                    rand = CCRandom.GetRandomInt(0, 5000); break;
                case AttitudeStatus.Friendly:
                    rand = CCRandom.GetRandomInt(0, 50000); break;
                case AttitudeStatus.Ally:
                    rand = Aggresiveness + 1; break;
            }

            if (rand < Aggresiveness) return true;

            return false;
        }

        /// <summary>
        /// Clearing UpdateUI first makes the flag reflect only what happens while this city is
        /// processed. The overlay and city bar are refreshed only for a human player.
        /// </summary>
        private void ProcessCity(City city)
        {
            UpdateUI = false;
            city.ProcessCity();
            
            if (PlayerType == PlayerType.Human)
            {
                if (UpdateUI)
                {
                    MC.Curr.World.Overlay.Update();
                    city.UpdateCityBar();
                }
            }
        }

        /// <summary>
        /// Takes the sold amount from the cities in Cities order, each giving at most what it
        /// holds. For example, with TradingAmount 10 and stocks of 4 and 8, the first city gives 4
        /// and the second 6, leaving it 2. The price goes to the first city's gold, so at least one
        /// city must exist.
        /// </summary>
        internal void SellResource(StorageResource resource)
        {
            float amountToRemove = resource.TradingAmount;
            foreach (var item in Cities)
            {
                var resItem = item.GetStorageResource(resource.GetType());
                if (resItem.Count > 0)
                {
                    float resToRemove = amountToRemove;
                    if (resToRemove > resItem.Count) resToRemove = resItem.Count;

                    resItem.Count -= resToRemove;
                    amountToRemove -= resToRemove;
                }
                if (amountToRemove <= 0)
                {
                    break;
                }
            }

            Cities.First().GetStorageResource(typeof(GoldResource)).Count += resource.TradingPrice;
        }

        /// <summary>
        /// Pays the price from the cities' gold in Cities order, in the same capped way. For
        /// example, a price of 15 against gold of 10 and 20 takes 10 and then 5. The goods all go
        /// to toCity.
        /// </summary>
        internal void BuyResource(StorageResource resource, City toCity)
        {
            float amountToRemove = resource.TradingPrice;
            foreach (var item in Cities)
            {
                var resItem = item.GetStorageResource(typeof(GoldResource));
                if (resItem.Count > 0)
                {
                    float resToRemove = amountToRemove;
                    if (resToRemove > resItem.Count) resToRemove = resItem.Count;

                    resItem.Count -= resToRemove;
                    amountToRemove -= resToRemove;
                }
                if (amountToRemove <= 0)
                {
                    break;
                }
            }

            toCity.GetStorageResource(resource.GetType()).Count += resource.TradingAmount;
        }

        /// <summary>
        /// Claims the 3x3 block around the city, clamped to columns 0–63 and rows 0–41. A city at
        /// (0,5) claims x 0–1 and y 4–6, six tiles; a city at (63,41) claims four.
        /// </summary>
        private void ClaimTilesForNewCity(City c)
        {
            int minX = Math.Max(0, c.LocationX - 1);
            int maxX = Math.Min(63, c.LocationX + 1);

            int minY = Math.Max(0, c.LocationY - 1);
            int maxY = Math.Min(41, c.LocationY + 1);
            
            for (int x = minX; x <= maxX; x++)
            {
                for (int y = minY; y <= maxY; y++)
                {
                    Tile curr = MC.Curr.World.GetTileAt(x, y);

                    curr.AddCultureInfluence(this, 1);
                    curr.ClaimTile(this, c);
                }
            }
        }

        /// <summary>
        /// Registers the unit with the world, attaches it unless told not to, and assigns it to
        /// this civilization before it joins Units. Inserting at index 0 makes it the first unit
        /// GetNextUnit checks when NextUnit is null.
        /// </summary>
        public void AddUnit(UnitEntity unit, Tile tile, bool attachToTile = true, bool makeFirstInQueue = false)
        {
            MC.Curr.World.AddEntity(unit, tile.LocalX, tile.LocalY);
            if (attachToTile)
                unit.Attach(tile, false);

            unit.AssignCivilization(this);

            if (makeFirstInQueue)
            {
                Units.Insert(0, unit);
                return;
            }

            Units.Add(unit);
        }

        /// <summary>
        /// Undoes AddUnit: detaches the unit, drops it from Units and removes it from the world. An
        /// AI first clears CurrAIUnit if it points at this unit, so later decisions do not read a
        /// removed unit.
        /// </summary>
        public void RemoveUnit(UnitEntity unit)
        {
            if (PlayerType == PlayerType.AI)
            {
                if (CurrAIUnit == unit)
                    CurrAIUnit = null;
            }
            if (unit.AttachedToTile != null)
                unit.Detatch(unit.AttachedToTile);
            Units.Remove(unit);
            MC.Curr.World.RemoveEntity(unit);
        }

        /// <summary>
        /// Each newly seen foreign civilization gets a relation on both sides, and each side
        /// notifies if it is human. The HasDiplomaticRelationsWith check stops a second unit of the
        /// same civilization from repeating the contact.
        /// </summary>
        internal void CheckForNewDiploContacts()
        {
            // The scan covers the whole 64x42 fog grid. Any non-zero fog cell counts as seen.
            for (int x = 0; x < World.Columns; x++)
                for (int y = 0; y < World.Rows; y++)
                    if (MC.Curr.World != null && FogOfWar != null && FogOfWar[x, y] != 0)
                    {

                        var tile = MC.Curr.World.GetTileAt(x, y);

                        if (tile != null)
                        {
                            var unitsOnTile = tile.Entities.Where(e => e is UnitEntity).ToList();

                            if (unitsOnTile.Count > 0)
                            {
                                foreach (UnitEntity unit in unitsOnTile)
                                {
                                    if (unit.CivilizationID == ID) continue;
                                    if (HasDiplomaticRelationsWith(unit.AssignedCivilization)) continue;
                                    var unitCiv = unit.AssignedCivilization;
                                    AddDiplomaticRelation(unitCiv);
                                    unitCiv.AddDiplomaticRelation(this);
                                }

                            }
                        }
                    }
            // Shows the first queued notification after the scan, including any first-contact
            // notices it just raised.
            if (MC.Curr.World.Overlay.Notifications.Count > 0)
                MC.Curr.World.Overlay.ShowNextNotification();
        }

        /// <summary>
        /// Resets each civilization-level resource and sums the matching resource from every city.
        /// For example, two cities with 3 and 5 gold give the civilization 8 gold.
        /// </summary>
        public override void CalculateStorageResources()
        {
            //Calculate the resource estimates of all cities and civilizations. 

            base.CalculateStorageResources();

            foreach (var item in StorageResources)
                item.Count = 0;


            foreach (var city in Cities)
            {
                foreach (StorageResource item in StorageResources)
                {
                    item.Count += city.GetStorageResource(item.GetType()).Count;
                }
            }
        }

        internal void Reload()
        {
            // The civilization's own nodes are not serialized: they are made again as a new
            // civilization's are, so its activity runs as in a new game.
            Initialize();

            // Units are drawn on top, and on a shared tile only the first unit entity stays
            // visible. City unit bars are left to City.Reload.
            foreach (var u in Units)
            {
                u.Node.ZOrder = 999999995;
                if (u.AttachedToTile != null && u.AttachedToTile.Entities.Count > 0)
                {
                    var otherU = u.AttachedToTile.Entities.FirstOrDefault(u2 => u2 is UnitEntity) as UnitEntity;
                    if (otherU != null)
                        u.AttachedToTile.HideAllUnitsExcept(otherU);
                    if (!(u is City))
                        u.UpdateUnitBar();
                }
            }

            foreach (var city in Cities)
                city.Reload();

            // Resources and production templates come back from loading with their saved
            // IsInitialized flag. The flag is reset so that Initialize sets them up as fresh
            // objects.
            foreach (var item in StorageResources)
            {
                item.IsInitialized = false;
                item.Initialize();
            }

            foreach (var item in AvailableProduction)
            {
                item.IsInitialized = false;
                item.Initialize();
            }

            InitLeaderHead();
        }

        /// <summary>
        /// Builds the leader portrait from the shared sprite sheet frame whose texture file name
        /// matches LeaderHeadSpriteFileName. The anchor is its bottom-left corner.
        /// </summary>
        public void InitLeaderHead()
        {
            var frame = GameController.SpriteSheet.Frames.Find(i => i.TextureFilename == LeaderHeadSpriteFileName);
            LeaderHead = new CCSprite(frame);
            LeaderHead.AnchorPoint = new CCPoint(0f, 0f);

            LeaderHead.BlendFunc = CCBlendFunc.AlphaBlend;
        }

        /// <summary>
        /// The type must be one that DiploMessages lists, because the first match is used directly.
        /// Both placeholders are replaced in every message that has them.
        /// </summary>
        internal string GetCivMessage(DiplomaticMessageType type)
        {
            return DiploMessages.FirstOrDefault(dm => dm.Type == type).Text.Replace("%LEADER_NAME%", LeaderName).Replace("%CIV_NAME%", Name);
        }

        internal IEnumerable<DiplomacyAnswer> GetAnswers(DiplomaticMessageType messageType)
        {
            return DiploAnswers.Where(da => da.AnswerToMessage == messageType);
        }

        /// <summary>
        /// Applies a chosen answer between messageFrom and the civilization in relation, and
        /// returns the next message type in the conversation. War and peace are set on both sides;
        /// war passes true so that no notification pops up during the dialogue.
        /// </summary>
        internal DiplomaticMessageType SendMessage(Civilization messageFrom, DiplomacyAnswer diplomaticAnswer, DiplomaticRelation relation)
        {
            switch (diplomaticAnswer.AnswerType)
            {
                case DiplomacyAnswerType.DeclareWar:
                    relation.Civilization.DeclareWarOn(messageFrom, true);
                    messageFrom.DeclareWarOn(relation.Civilization, true);
                    return DiplomaticMessageType.DeclaredWarOn;
                case DiplomacyAnswerType.MakePeace:
                    relation.Civilization.MakePeaceWith(messageFrom);
                    messageFrom.MakePeaceWith(relation.Civilization);
                    return DiplomaticMessageType.MadePeace;
                // The other civilization decides with a plain roll, without sending a proposal,
                // and signing on success updates both relations.
                case DiplomacyAnswerType.AskForTradeAgreement:
                    if (relation.Civilization.ShouldTradeAggreementWith(messageFrom, false))
                    {
                        messageFrom.MakeTradeAggreement(relation);
                        return DiplomaticMessageType.TradeAggrementSigned;
                    }
                    else return DiplomaticMessageType.TradeAggrementRejected;
                // Accepting an AI proposal signs it and returns to Greetings, so the conversation
                // goes on.
                case DiplomacyAnswerType.SignTradeAggrement:
                    messageFrom.MakeTradeAggreement(relation);
                    return DiplomaticMessageType.Greetings;
                case DiplomacyAnswerType.GoodBye:
                    return DiplomaticMessageType.EndConversation;
            }

            return DiplomaticMessageType.EndConversation;
        }

        /// <summary>
        /// Adds the trade modifier to this side only. MakeTradeAggreement calls it for each
        /// partner.
        /// </summary>
        private void MakeTradeAggreementWith(Civilization otherCiv)
        {
            GetDiplomaticRelationWith(otherCiv).AddModifier(DiplomaticState.TradeAggrement);

            if (PlayerType == PlayerType.AI) UpdateAIState();
            if (otherCiv.PlayerType == PlayerType.AI) otherCiv.UpdateAIState();
        }

        /// <summary>
        /// Rolls against this side's CurrentRelations, and friendlier attitudes use smaller ranges.
        /// For example, Friendly rolls 0–50, so with CurrentRelations 20 it agrees when the roll is
        /// under 20. Ally and unlisted attitudes roll 0, so they agree whenever CurrentRelations is
        /// above 0.
        /// </summary>
        private bool ShouldTradeAggreementWith(Civilization otherCiv, bool sendToPlayer)
        {
            var dr = GetDiplomaticRelationWith(otherCiv.ID);

            // For a human partner, no roll is made: the proposal is queued on the human's
            // relation, and false stops the AI from signing alone.
            if (sendToPlayer && otherCiv.PlayerType == PlayerType.Human)
            {
                dr = otherCiv.GetDiplomaticRelationWith(this);
                Notification notif = new Notification();
                notif.DiplomaticRelation = dr;
                notif.DiploMessage = DiplomaticMessageType.TradeAggrement;
                notif.CivTab = CivMenuTabs.ContactLeader;
                notif.InstantShow = true;
                MC.Curr.World.Overlay.AddNotification(notif);
                return false;
            }

            int rand = 0;

            switch (dr.CurrentAttitude)
            {
                case AttitudeStatus.Hostile:
                    rand = CCRandom.GetRandomInt(0, 600); break;
                case AttitudeStatus.Cautious:
                    rand = CCRandom.GetRandomInt(0, 300); break;
                case AttitudeStatus.Neutral:
                    rand = CCRandom.GetRandomInt(0, 150); break;
                case AttitudeStatus.Friendly:
                    rand = CCRandom.GetRandomInt(0, 50); break;
                case AttitudeStatus.Ally:
                    rand = 0; break;
            }

            if (rand < dr.CurrentRelations) return true;

            return false;
        }

        /// <summary>
        /// Opens with the war greeting when a relation at war exists, and with the normal greeting
        /// otherwise, including when no relation exists.
        /// </summary>
        internal DiplomaticMessageType GetGreetings(Civilization otherCiv)
        {
            if (this.IsAtWarWith(otherCiv.ID))
                return DiplomaticMessageType.GreetingsWar;

            return DiplomaticMessageType.Greetings;
        }
    }
}
