/*
 * Tracks one civilization's standing toward another through a list of typed modifiers. AddModifier
 * adds at most one modifier of each type, and for peace and war it also sets PresentState.
 * RecalculateModifiers sums the current modifiers, keeps the last 10 sums, and stores their total
 * in CurrentRelations. CurrentAttitude and CurrentAttitudeColor read that total, so they change
 * only after a recalculation. RemoveAllModifiers is the only removal shown.
 */
using Microsoft.Xna.Framework;
using Fenvivel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Fenvivel.Shared.Entities.GameEntities.Civilizations
{
    [Serializable]
    public class DiplomaticRelation
    {
        public float Relations
        {
            get
            {
                return 0;
            }
        }

        public List<DiplomaticModifier> Modifiers = new List<DiplomaticModifier>();

        public Civilization Civilization;
        public DiplomaticState PresentState;

        /// <summary>
        /// Thresholds: below -10 Hostile, -10 up to 0 Cautious, 0 up to 10 Neutral, 10 and above
        /// Friendly. A NaN total fails every test and falls to Neutral.
        /// </summary>
        public AttitudeStatus CurrentAttitude
        {
            get
            {
                if (CurrentRelations < -10)
                    return AttitudeStatus.Hostile;
                else if (CurrentRelations >= -10 && CurrentRelations < 0)
                    return AttitudeStatus.Cautious;
                else if (CurrentRelations >= 0 && CurrentRelations < 10)
                    return AttitudeStatus.Neutral;
                else if (CurrentRelations >= 10)
                    return AttitudeStatus.Friendly;

                else
                    return AttitudeStatus.Neutral;
            }
        }
        public CocosSharp.CCColor3B CurrentAttitudeColor
        {
            get
            {
                // White is the start value, so Ally and any unlisted status stay white.
                var color = CocosSharp.CCColor3B.White;
                switch (CurrentAttitude)
                {
                    case AttitudeStatus.Hostile:
                        color = CocosSharp.CCColor3B.Red;
                        break;
                    case AttitudeStatus.Cautious:
                        color = CocosSharp.CCColor3B.Yellow;
                        break;
                    case AttitudeStatus.Neutral:
                        color = CocosSharp.CCColor3B.White;
                        break;
                    case AttitudeStatus.Friendly:
                        color = CocosSharp.CCColor3B.Green;
                        break;
                    case AttitudeStatus.Ally:
                        break;
                    default:
                        break;
                }

                return color;
            }
        }

        public bool IsTradingAggrementSigned
        {
            get
            {
                // True while a trade agreement modifier is present in the list.
                return Modifiers.Any(m => m.Type == DiplomaticModifierType.TradeAggrement);
            }
        }

        public void RecalculateModifiers()
        {

            // Each call adds one snapshot sum and drops the oldest beyond 10, and CurrentRelations
            // is then the window's total. Example: War alone (-5) each call gives -15 after 3
            // calls (Hostile), with a floor of -50. Peace plus Trade (+3) reaches 12 after 4 calls
            // (Friendly).
            float result = 0;
            foreach (var m in Modifiers)
            {
                result += m.Modifier;
            }
            AccumulatedRelations.Add(result);
            if (AccumulatedRelations.Count > 10)
                AccumulatedRelations.RemoveAt(0);
            CurrentRelations = 0;
            foreach (var accR in AccumulatedRelations)
            {
                CurrentRelations += accR;
            }
        }

        public void RemoveAllModifiers()
        {
            Modifiers.Clear();
        }

        internal void AddModifier(DiplomaticState modifierType)
        {
            switch (modifierType)
            {

                // Values: Peace +1, War -5, border tension -2, trade +2. Only Peace and War change
                // PresentState, and adding one does not remove the other's modifier.
                case DiplomaticState.Peace:
                    PresentState = DiplomaticState.Peace;
                    if (!Modifiers.Any(m => m.Type == DiplomaticModifierType.Peace))
                        Modifiers.Add(new DiplomaticModifier() { Modifier = 1, Type = DiplomaticModifierType.Peace, Text = "我们在和平中" });
                    break;
                case DiplomaticState.War:
                    PresentState = DiplomaticState.War;
                    if (!Modifiers.Any(m => m.Type == DiplomaticModifierType.War))
                        Modifiers.Add(new DiplomaticModifier() { Modifier = -5, Type = DiplomaticModifierType.War, Text = "与吾等开战" });
                    break;
                case DiplomaticState.BorderTension:
                    if (!Modifiers.Any(m => m.Type == DiplomaticModifierType.BorderTensions))
                        Modifiers.Add(new DiplomaticModifier() { Modifier = -2, Type = DiplomaticModifierType.BorderTensions, Text = "我们的边境一触即发" });
                    break;
                case DiplomaticState.TradeAggrement:
                    if (!Modifiers.Any(m => m.Type == DiplomaticModifierType.TradeAggrement))
                        Modifiers.Add(new DiplomaticModifier() { Modifier = 2, Type = DiplomaticModifierType.TradeAggrement, Text = "我们与他们交易" });
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// As public fields, the total and the 10-entry window are part of the serialized state.
        /// </summary>
        public float CurrentRelations;
        public List<float> AccumulatedRelations = new List<float>();
    }
}
