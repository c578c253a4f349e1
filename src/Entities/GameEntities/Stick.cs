/*
 * Defines a solid physics entity that, once base initialization succeeds, sets its caption and
 * transform settings and shows the "Stick" animation.
 */
using System;

namespace Fenvivel.Entities.GameEntities
{
	[Serializable]
	public class Stick : PhysicsEntity
	{
		public Stick()
			: base()
		{
		}

		public override bool Initialize()
		{
			// The item settings are applied only when base initialization succeeds; otherwise
			// false is returned and nothing below runs.
			if (base.Initialize())
			{
				Caption = "棒子";
				PlacedBlockType = Blocks.Void;
				IsSolid = true;
				TransformedEntityType = null;
				TransformEnergyLevel = 5;

				LoadAnimations("Content/Animations/entitiesanimations.achx");
				var anim = animations.Find(item => item.Name == "Stick");
				CurrentAnimation = anim;
                Node.ZOrder = 9999999;
				Node.Scale = .8f;
				return true;
			}
			return false;
		}
	}
}
