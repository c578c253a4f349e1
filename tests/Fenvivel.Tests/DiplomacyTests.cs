/*
 * Drives the game's diplomacy screens through a Harness, reading the game's state from the static
 * MC.Curr.World and GameController. Each test starts a game with the player's settler on land,
 * meets AI civilizations by placing their explorers on tiles the player has seen and stepping the
 * settler, then answers dialogs by tapping buttons found in the text dump from h.Game.Screen(). An
 * open diplomatic message holds the AI turns, so RunAITurns stops as soon as one opens, and
 * CloseMessage or WaitFor answer it before the turns go on. MakePeaceWithAll expects a first
 * contact to be open, so it follows Meet or a city founding that reveals a foreign unit.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Fenvivel.Entities;
using Fenvivel.Entities.GameEntities;
using Fenvivel.Shared.Entities.GameEntities;
using Fenvivel.Shared.Entities.GameEntities.Civilizations;
using Fenvivel.Shared.Entities.UI;
using Fenvivel.Utils;
using Xunit;

namespace Fenvivel.Tests
{
    /// <summary>
    /// Runs in the non-parallel "game" collection defined beside Harness, because every test here
    /// changes the same static game state.
    /// </summary>
    [Collection("game")]
    public class DiplomacyTests
    {
        /// <summary>
        /// These captions are matched exactly by TapButtonOf and in the screen asserts, so they
        /// must match the game's own text character for character.
        /// </summary>
        const string Peace = "让我们共享和平岁月。";
        const string War = "这小山又怎容得两只虎王？（宣战）";
        const string AskTrade = "我们有的是货。怎么样，来把贸易合同签了吧。";

        /// <summary>
        /// Checks that meeting two civilizations queues one contact dialog each and pauses play. It
        /// also checks that answering peace or war sets both sides of the relation, and that
        /// closing the last dialog resumes the game.
        /// </summary>
        [Fact]
        public void FirstContactShowsTheLeaderPausesAndGoodbyeShowsTheNextContact()
        {
            // Disposing the harness puts back the console writers it replaced.
            using (var h = NewGameOnLand())
            {
                var w = MC.Curr.World;
                var player = w.PlayerCiv;
                Meet(h, w.Civilizations[1], w.Civilizations[2]);

                Assert.All(new[] { w.Civilizations[1], w.Civilizations[2] }, c =>
                {
                    Assert.True(player.HasDiplomaticRelationsWith(c));
                    Assert.True(c.HasDiplomaticRelationsWith(player));
                });
                // An open contact dialog shows the leader tab and stops GamePlaying until it is
                // answered.
                Assert.Equal(CivMenuTabs.ContactLeader, w.Overlay.CurrentCivTab);
                Assert.False(GameController.Scene.GamePlaying);
                // Each contact is queued, the first one shows (the step may meet a third civilization too).
                Assert.Equal(player.DiplomaticRelations.Count - 1, w.Overlay.Notifications.Count);
                // The relation shown first is taken from the overlay, not assumed to be either
                // civilization passed to Meet.
                var first = w.Overlay.CurrentDiplomaticRelation.Civilization;
                string screen = h.Game.Screen();
                // The greeting interpolates the leader's and the civilization's names, so it
                // proves which relation is on screen.
                Assert.Contains("label \"你好你好~我是" + first.LeaderName + "，以国王之位统治着" + first.Name + "。你先起个话头？\"", screen);
                Assert.Contains("sprite " + first.LeaderHeadSpriteFileName, screen);
                Assert.Contains("label \"" + Peace + "\"", screen);
                Assert.Contains("label \"" + War + "\"", screen);

                // Peace is set on both sides of the relation, and the +1 peace modifier is listed
                // in the dialog.
                TapButtonOf(h, Peace);
                Assert.Contains("label \"我可是很愿意听一听的哦。\"", h.Game.Screen());
                Assert.Contains("label \"+1 我们在和平中\"", h.Game.Screen());
                Assert.Equal(DiplomaticState.Peace, Relation(player, first).PresentState);
                Assert.Equal(DiplomaticState.Peace, Relation(first, player).PresentState);

                // The goodbye button pops the next queued contact, so the queue is now one shorter
                // than before.
                TapButtonOf(h, "再见咯~");
                var second = w.Overlay.CurrentDiplomaticRelation.Civilization;
                Assert.NotSame(first, second);
                Assert.Equal(player.DiplomaticRelations.Count - 2, w.Overlay.Notifications.Count);
                Assert.Contains("label \"你好你好~我是" + second.LeaderName + "，以国王之位统治着" + second.Name + "。你先起个话头？\"", h.Game.Screen());

                // The last contact stays open while the player founds a city, whose own look
                // around finds no one new.
                while (w.Overlay.Notifications.Count > 0)
                    CloseMessage(h);
                var last = w.Overlay.CurrentDiplomaticRelation;
                // (498, 31) is the HUD button that founds a city with the selected settler.
                // MapTests taps it the same way.
                h.Game.Tap(498, 31);
                Assert.Single(player.Cities);
                Assert.Equal(CivMenuTabs.ContactLeader, w.Overlay.CurrentCivTab);
                Assert.Same(last, w.Overlay.CurrentDiplomaticRelation);
                Assert.Equal(DiplomaticMessageType.FirstContact, w.Overlay.CurrentDiploMessage);

                // A declaration sets war on both sides and switches the AI's own state to war,
                // with the -5 modifier shown at once.
                TapButtonOf(h, War);
                Assert.Contains("label \"这就是你的目的了？你肯定会后悔的。我们的雄兵会把你打趴的！哼！\"", h.Game.Screen());
                Assert.Contains("label \"-5 与吾等开战\"", h.Game.Screen());
                Assert.Equal(DiplomaticState.War, last.PresentState);
                Assert.Equal(DiplomaticState.War, Relation(last.Civilization, player).PresentState);
                Assert.Equal(AICivState.War, last.Civilization.AICivState);

                // Closing the war answer clears the civ tab, which lets play run again and removes
                // the dialog from the dump.
                TapButtonOf(h, "就该如此！");
                Assert.Equal(CivMenuTabs.None, w.Overlay.CurrentCivTab);
                Assert.True(GameController.Scene.GamePlaying);
                Assert.DoesNotContain("就该如此！", h.Game.Screen());
            }
        }

        /// <summary>
        /// Walks one relation from no contact, through a refused and then an accepted trade
        /// request, to war, where the leader refuses to talk.
        /// </summary>
        [Fact]
        public void TalkToALeaderAsksForTradeThenDeclaresWar()
        {
            using (var h = NewGameOnLand())
            {
                var w = MC.Curr.World;
                var player = w.PlayerCiv;
                var ai = w.Civilizations[1];

                // (324, 344) is the diplomacy button. With no relations it shows a notice, and the
                // second tap closes it.
                h.Game.Tap(324, 344);
                Assert.Contains("label \"我们完全没有外交关系呢。\"", h.Game.Screen());
                h.Game.Tap(324, 344);

                Meet(h, ai);
                MakePeaceWithAll(h);

                h.Game.Tap(324, 344);
                Assert.Contains("label \"你想和谁谈谈呀？\"", h.Game.Screen());
                // The after argument ties the 选择 button to the row of this leader, so another
                // row's button of the same caption is not tapped.
                TapButtonOf(h, "选择", "label \"" + ai.LeaderName + " " + ai.Name + "\"");
                string screen = h.Game.Screen();
                Assert.Contains("label \"您好~那么您想和谁谈谈呢？\"", screen);
                Assert.Contains("label \"一般\"", screen);
                Assert.Contains("label \"+1 我们在和平中\"", screen);

                // The AI has not yet counted any turn of peace: a neutral attitude at 0 never trades.
                TapButtonOf(h, AskTrade);
                Assert.Contains("label \"抱歉，现在没有和你交易的意愿。\"", h.Game.Screen());
                TapButtonOf(h, "成吧，给我们更多的货。");
                Assert.Equal(CivMenuTabs.None, w.Overlay.CurrentCivTab);

                // A friendly AI (50 or more) always agrees.
                AddStanding(ai, player, 50);
                // Talk reopens the dialog, so the leader answers from the relation as it stands
                // after AddStanding.
                Talk(h, ai);
                TapButtonOf(h, AskTrade);
                Assert.Contains("label \"能和你交易真是让人感到开心呢。\"", h.Game.Screen());
                // A signed agreement is set on both relations.
                Assert.True(Relation(player, ai).IsTradingAggrementSigned);
                Assert.True(Relation(ai, player).IsTradingAggrementSigned);

                // With an agreement in place, the +2 trading modifier is listed and the trade
                // request is no longer offered.
                Talk(h, ai);
                screen = h.Game.Screen();
                Assert.Contains("label \"+2 我们与他们交易\"", screen);
                Assert.DoesNotContain("label \"" + AskTrade + "\"", screen);

                TapButtonOf(h, War);
                Assert.Contains("label \"这就是你的目的了？你肯定会后悔的。我们的雄兵会把你打趴的！哼！\"", h.Game.Screen());
                // War ends the agreement, so the player keeps no trading relation.
                Assert.Equal(DiplomaticState.War, Relation(player, ai).PresentState);
                Assert.Equal(DiplomaticState.War, Relation(ai, player).PresentState);
                Assert.Empty(player.TradingRelations);
                TapButtonOf(h, "就该如此！");

                // At war the leader refuses to talk, still lists the -5 modifier, and offers no
                // declaration.
                Talk(h, ai);
                screen = h.Game.Screen();
                Assert.Contains("label \"我才不要和你说话呢，垃圾。\"", screen);
                Assert.Contains("label \"-5 与吾等开战\"", screen);
                Assert.DoesNotContain("label \"" + War + "\"", screen);
            }
        }

        /// <summary>
        /// Sets one AI friendly and peaceful and another hostile and aggressive, then checks that a
        /// single end of turn brings the friend's trade offer and the foe's declaration of war.
        /// </summary>
        [Fact]
        public void AITurnsRecalculateRelationsDeclareWarAndOfferTrade()
        {
            using (var h = NewGameOnLand())
            {
                var w = MC.Curr.World;
                var player = w.PlayerCiv;
                var friend = w.Civilizations[1];
                var foe = w.Civilizations[2];
                Meet(h, friend, foe);
                MakePeaceWithAll(h);

                AddStanding(friend, player, 50);
                friend.Aggresiveness = 0;
                AddStanding(foe, player, -50);
                foe.Aggresiveness = 50;
                var friendly = Relation(friend, player);
                // Snapshot of the counted turns, so the end of turn can be shown to add exactly
                // one.
                int turnsCounted = friendly.AccumulatedRelations.Count;

                EndTurn(h);
                // The friend's turn comes first: its offer, then the foe's declaration.
                WaitFor(h, DiplomaticMessageType.TradeAggrement, friend);
                Assert.Equal(turnsCounted + 1, friendly.AccumulatedRelations.Count);
                // Each counted value is 51, the +50 test modifier plus the +1 peace modifier: one
                // was counted by AddStanding and one by the end of turn, giving 102.
                Assert.Equal(51 + 51, friendly.CurrentRelations);
                // Accepting the offer signs the agreement on both sides.
                TapButtonOf(h, "我很同意。让我们共同振兴国家。");
                Assert.True(Relation(player, friend).IsTradingAggrementSigned);
                Assert.True(Relation(friend, player).IsTradingAggrementSigned);
                TapButtonOf(h, "没什么。再见挥挥。");

                WaitFor(h, DiplomaticMessageType.DeclaresWar, foe);
                Assert.Contains("label \"你这个渣渣看面相就像是我的手下败将。我的军队会向你验证这一点。（宣战）\"", h.Game.Screen());
                Assert.Equal(DiplomaticState.War, Relation(foe, player).PresentState);
                Assert.Equal(DiplomaticState.War, Relation(player, foe).PresentState);
                Assert.Contains("label \"-5 与吾等开战\"", h.Game.Screen());
                TapButtonOf(h, "就该如此！");
            }
        }

        /// <summary>
        /// Buys goods from a trade partner on the trade screen and checks that stock and gold move
        /// between the partner, the player and the player's city.
        /// </summary>
        [Fact]
        public void TradeMarketBuysThePartnersGoodsIntoACity()
        {
            using (var h = NewGameOnLand())
            {
                var w = MC.Curr.World;
                var player = w.PlayerCiv;
                // A partner whose settler starts on land founds its city (and so has goods) soonest.
                var partner = w.Civilizations.First(c => c != player && c.Units.Any(u => u is Settler && u.CarriedOn == null));

                // (297, 344) is the trade button. With no agreement it shows a notice, and the
                // second tap closes it.
                h.Game.Tap(297, 344);
                Assert.Contains("label \"我们没有任何贸易合同。\"", h.Game.Screen());
                h.Game.Tap(297, 344);

                // Founding the city opens the fog around it, where the partner's explorer stands.
                partner.AddUnit(new Explorer(), SeenFreeTile(player, null));
                // Founding the city reveals the partner's explorer, which opens a first contact
                // that MakePeaceWithAll answers.
                h.Game.Tap(498, 31);
                var city = player.Cities.Single();
                MakePeaceWithAll(h);
                // Opens the city's screen and taps 建造; the assert then requires a production order
                // before any turn runs.
                h.Game.Tap(579, 231);
                TapButtonOf(h, "建造");
                Assert.NotNull(city.CurrentlyProducing);

                // Standing 50 and no aggressiveness make the partner accept the trade request, as
                // in the earlier trade test.
                AddStanding(partner, player, 50);
                partner.Aggresiveness = 0;
                Talk(h, partner);
                TapButtonOf(h, AskTrade);
                h.Game.Tap(324, 344);
                h.Game.Tap(324, 344);

                StorageResource goods = null;
                // Ends turns until the partner holds a non-gold good the player can afford one
                // unit of. This gives up after 15 turns, and the assert after the loop then fails.
                for (int turn = 0; turn < 15 && goods == null; turn++)
                {
                    EndTurn(h);
                    // Any message that opens holds the AI turns, so each is answered and the turns
                    // are run on until the player's turn comes back.
                    while (w.Overlay.CurrentCivTab == CivMenuTabs.ContactLeader)
                    {
                        CloseMessage(h);
                        RunAITurns(h);
                    }
                    // Prices and storage are recomputed here so the search and the later totals
                    // use current values.
                    w.TradeMarket.CalculateResourcesMarketPrices();
                    player.CalculateStorageResources();
                    partner.CalculateStorageResources();
                    // The cheapest affordable good is picked, which leaves the most room for
                    // amounts the player can pay for.
                    goods = partner.StorageResources.Cast<StorageResource>()
                        .Where(r => !(r is GoldResource) && r.Count > 0 && Price(r) <= player.Gold.Count)
                        .OrderBy(r => Price(r)).FirstOrDefault();
                }
                Assert.NotNull(goods);
                Type type = goods.GetType();
                // The amounts before the purchase are kept so the transfer can be checked against
                // them.
                float price = Price(goods), gold = player.Gold.Count, stock = goods.Count;
                float partnerGold = partner.Gold.Count, cityStock = city.GetStorageResource(type).Count;
                // The good's row sets the table position: each row is 22 points below the one
                // above it, so row 2 puts its labels at y 225.5.
                int row = partner.StorageResources.IndexOf(goods);

                h.Game.Tap(297, 344);
                TapButtonOf(h, "选择", "label \"" + partner.Name + "\"");
                string screen = h.Game.Screen();
                Assert.Contains("label \"" + stock + "\" (185, " + (269.5f - 22 * row).ToString(CultureInfo.InvariantCulture) + ",", screen);
                Assert.Contains("label \"" + price.ToString(CultureInfo.InvariantCulture) + " GP\" (135, " + (269.5f - 22 * row).ToString(CultureInfo.InvariantCulture) + ",", screen);

                // An amount beyond the player's gold disables 买; after 取消, the next dialog (its
                // slider at 0) has it enabled again.
                player.Gold.Count = 0;
                // The row's 买 button sits 11 points above the row's labels, at 280.5 - 22 * row.
                h.Game.Tap(297, 280.5f - 22 * row);
                var slider = Harness.DesignPoint(w.Overlay.alertScreenCustomNode.Children[0]);
                // The slider is taken to be 150 points wide, covering 0 to stock. For a stock of
                // 10, half a unit is 7.5 points from its left end, and with no gold even that
                // amount cannot be paid.
                h.Game.Drag(slider.X + 145, slider.Y, slider.X + 150 * 0.5f / stock, slider.Y);
                Assert.False(w.Overlay.alertScreenConfirmButton.Enabled);
                TapButtonOf(h, "取消");
                Assert.False(w.Overlay.alertScreenSprite.Visible);
                player.Gold.Count = gold;

                h.Game.Tap(297, 280.5f - 22 * row);
                Assert.Contains("label \"多少钱" + goods.Caption + "你想买吗?\"", h.Game.Screen());
                Assert.True(w.Overlay.alertScreenConfirmButton.Enabled);
                slider = Harness.DesignPoint(w.Overlay.alertScreenCustomNode.Children[0]);
                // The knob is dragged from its right end: a tap on the slider's left part would
                // also land on a 买 button of the table below.
                int most = (int)Math.Floor(gold / price);
                int amount = Math.Min(most + 1, (int)Math.Ceiling(stock));
                // The knob is aimed half a unit below amount, and the next assert checks that the
                // dialog shows exactly amount.
                h.Game.Drag(slider.X + 145, slider.Y, slider.X + 150 * (amount - 0.5f) / stock, slider.Y);
                Assert.Contains("label \"Amount: " + amount + "\\n价格" + (amount * price).ToString(CultureInfo.InvariantCulture) + " GP\"", h.Game.Screen());
                Assert.Equal(amount * price <= gold, w.Overlay.alertScreenConfirmButton.Enabled);
                // Clamping to most makes the cost fit the player's gold, so 买 is enabled again.
                amount = Math.Min(most, amount);
                h.Game.Drag(slider.X + 145, slider.Y, slider.X + 150 * (amount - 0.5f) / stock, slider.Y);
                Assert.True(w.Overlay.alertScreenConfirmButton.Enabled);

                TapButtonOf(h, "买");
                Assert.Contains("label \"选择贸易路线的目的地\"", h.Game.Screen());
                // Chooses the destination of the purchase, which the city-stock check below
                // expects to be the player's city.
                TapButtonOf(h, "Buy");

                partner.CalculateStorageResources();
                player.CalculateStorageResources();
                // Float totals are compared to three decimal places.
                Assert.Equal(cityStock + amount, city.GetStorageResource(type).Count, 3);
                Assert.Equal(gold - amount * price, player.Gold.Count, 3);
                Assert.Equal(stock - amount, partner.GetStorageResource(type).Count, 3);
                Assert.Equal(partnerGold + amount * price, partner.Gold.Count, 3);
                Assert.Equal(CivMenuTabs.Trade, w.Overlay.CurrentCivTab);
                Assert.False(w.Overlay.alertScreenSprite.Visible);
            }
        }

        /// <summary>
        /// The price comes from the world's trade market for the resource type, not from the
        /// civilization's own storage entry.
        /// </summary>
        static float Price(StorageResource r) => MC.Curr.World.TradeMarket.GetStorageResource(r.GetType()).MarketPrice;

        /// <summary>
        /// Single throws unless exactly one relation with that civilization exists, so this is only
        /// used after contact.
        /// </summary>
        static DiplomaticRelation Relation(Civilization of, Civilization with) =>
            of.DiplomaticRelations.Single(r => r.Civilization == with);

        /// <summary>Gives the AI's relation to the player a standing modifier and counts a turn with it.</summary>
        static void AddStanding(Civilization ai, Civilization player, float modifier)
        {
            var relation = Relation(ai, player);
            relation.Modifiers.Add(new DiplomaticModifier { Modifier = modifier, Text = "test" });
            relation.RecalculateModifiers();
        }

        /// <summary>
        /// A new game whose player starts on land with a settler (a coast start puts it on a ship).
        /// </summary>
        static Harness NewGameOnLand()
        {
            // Retries whole new games until the selected unit is a settler, disposing each
            // rejected harness so the console writers are put back.
            while (true)
            {
                var h = new Harness();
                h.StartNewGame();
                if (MC.Curr.World.PlayerCiv.SelectedUnit is Settler)
                    return h;
                h.Dispose();
            }
        }

        /// <summary>
        /// Puts an explorer of each civilization on a tile the player has seen, then taps the
        /// player's settler one tile on (to flat land, so it keeps a move): its step makes the
        /// player look at its seen tiles.
        /// </summary>
        static void Meet(Harness h, params Civilization[] civs)
        {
            var w = MC.Curr.World;
            var settler = w.PlayerCiv.SelectedUnit;
            // The step must cost one move, so the settler still has a move left after it.
            var step = w.GetSurroundingTiles(settler.LocationX, settler.LocationY)
                .First(t => t.IsLand && t.IsPassable && t.MovementCost == 1 && !t.Entities.Any(e => e is UnitEntity));
            foreach (var civ in civs)
                civ.AddUnit(new Explorer(), SeenFreeTile(w.PlayerCiv, step));
            var at = Harness.DesignPoint(settler.Node);
            // Map tiles are 32 points apart on screen, so the tap lands one tile away from the
            // settler's drawn position in the step's direction.
            h.Game.Tap(at.X + (step.LocalX - settler.LocationX) * 32, at.Y + (step.LocalY - settler.LocationY) * 32);
            // The move runs on frames and may wait on a path search, so it is given up to 10
            // wall-clock seconds.
            h.RunUntil(() => settler.AttachedToTile == step, 10);
            Assert.Same(step, settler.AttachedToTile);
        }

        static Tile SeenFreeTile(Civilization player, Tile except)
        {
            var w = MC.Curr.World;
            // Scans only x 1..62 and y 1..40, inside the ring of Bounds tiles at the edges of the
            // 64x42 map. A nonzero fog entry marks a seen tile.
            for (int x = 1; x < 63; x++)
                for (int y = 1; y < 41; y++)
                {
                    var t = w.GetTileAt(x, y);
                    if (player.FogOfWar[x, y] != 0 && t != except && t.IsLand && t.IsPassable && !t.Entities.Any(e => e is UnitEntity))
                        return t;
                }
            throw new InvalidOperationException("the player has seen no free land");
        }

        /// <summary>
        /// Skips the player's units, taps end turn and runs the AI turns.
        /// </summary>
        static void EndTurn(Harness h)
        {
            var w = MC.Curr.World;
            // (531, 31) skips the selected unit. It is tapped at most four times while a non-city
            // unit still has moves and is not skipping.
            for (int i = 0; i < 4 && w.PlayerCiv.Units.Any(u => !(u is City) && !u.IsSkippingTurn && u.MovesLeft > 0); i++)
                h.Game.Tap(531, 31);
            Assert.Same(w.PlayerCiv, w.CurrentCivTurn);
            // (374, 33) ends the turn, which is asserted above to be the player's.
            h.Game.Tap(374, 33);
            RunAITurns(h);
        }

        /// <summary>
        /// Runs frames until it is the player's turn again, or until a diplomatic message opens
        /// (it holds the AI turns until it is answered).
        /// </summary>
        static void RunAITurns(Harness h)
        {
            var w = MC.Curr.World;
            int frames = 0;
            // Right after the end-turn tap the current turn can still be the player's, so that
            // condition only counts from the third check on. An open message stops the wait at
            // once.
            h.RunUntil(() => frames++ >= 2 && w.CurrentCivTurn == w.PlayerCiv || w.Overlay.CurrentCivTab != CivMenuTabs.None, 60);
        }

        /// <summary>
        /// Runs the AI turns until the given civilization's message opens, closing any other
        /// message first (an explorer may meet yet another civilization on the way).
        /// </summary>
        static void WaitFor(Harness h, DiplomaticMessageType type, Civilization from)
        {
            var o = MC.Curr.World.Overlay;
            // Up to 10 rounds of answering the open message and running the turns, until this
            // civilization's message of this type is the one shown.
            for (int i = 0; i < 10 && !(o.CurrentCivTab == CivMenuTabs.ContactLeader && o.CurrentDiploMessage == type && o.CurrentDiplomaticRelation.Civilization == from); i++)
            {
                CloseMessage(h);
                RunAITurns(h);
            }
            Assert.Equal(type, o.CurrentDiploMessage);
            Assert.Same(from, o.CurrentDiplomaticRelation.Civilization);
            // The leader head in the dump confirms that the dialog is drawn, not just set in the
            // overlay.
            Assert.Contains("sprite " + from.LeaderHeadSpriteFileName, h.Game.Screen());
        }

        /// <summary>Taps the diplomacy button and the 选择 beside this civilization's leader.</summary>
        static void Talk(Harness h, Civilization civ)
        {
            h.Game.Tap(324, 344);
            TapButtonOf(h, "选择", "label \"" + civ.LeaderName + " " + civ.Name + "\"");
        }

        static void MakePeaceWithAll(Harness h)
        {
            // Fails unless a first contact is open, which makes a wrong call order show up here.
            Assert.Equal(DiplomaticMessageType.FirstContact, MC.Curr.World.Overlay.CurrentDiploMessage);
            while (MC.Curr.World.Overlay.CurrentCivTab == CivMenuTabs.ContactLeader)
                CloseMessage(h);
        }

        /// <summary>Answers an open notification: peace to a first contact, no to a trade offer.</summary>
        static void CloseMessage(Harness h)
        {
            var o = MC.Curr.World.Overlay;
            // Does nothing when no leader dialog is open, so callers can call it in loops.
            if (o.CurrentCivTab != CivMenuTabs.ContactLeader)
                return;
            if (o.CurrentDiploMessage == DiplomaticMessageType.FirstContact)
            {
                TapButtonOf(h, Peace);
                TapButtonOf(h, "再见咯~");
            }
            else if (o.CurrentDiploMessage == DiplomaticMessageType.TradeAggrement)
                TapButtonOf(h, "才不要和你交易呢。");
            else
                TapButtonOf(h, "就该如此！");
        }

        /// <summary>
        /// Captures the four numbers of a dump button line, used as x, y, width and height, so that
        /// x + width / 2 and y + height / 2 give its middle.
        /// </summary>
        static readonly Regex Button = new Regex(@"^button \(([-\d.]+), ([-\d.]+), ([-\d.]+), ([-\d.]+)\)");

        /// <summary>
        /// Taps the middle of the button drawn next before the last label with this text, the one
        /// it belongs to (its caption, or the answer or leader beside it). With after, only lines
        /// after the first line that starts so are looked at.
        /// </summary>
        static void TapButtonOf(Harness h, string text, string after = null)
        {
            var lines = h.Game.Screen().Split('\n');
            // Without after, the last label with the text is used, which is the one on the topmost
            // dialog when earlier screens also hold it.
            int i = Array.FindLastIndex(lines, l => l.StartsWith("label \"" + text + "\""));
            if (after != null)
            {
                int from = Array.FindIndex(lines, l => l.StartsWith(after));
                Assert.True(from >= 0, "no " + after);
                // With after, the first label at or after the anchor line is used, so the button
                // beside that anchor is found.
                i = Array.FindIndex(lines, from, l => l.StartsWith("label \"" + text + "\""));
            }
            Assert.True(i >= 0, "no label " + text);
            // A label's button is the nearest button line above it in the dump.
            while (!lines[i].StartsWith("button "))
                i--;
            var m = Button.Match(lines[i]);
            // Invariant culture keeps the decimal point as the dump writes it.
            float F(int g) => float.Parse(m.Groups[g].Value, CultureInfo.InvariantCulture);
            h.Game.Tap(F(1) + F(3) / 2, F(2) + F(4) / 2);
        }
    }
}
