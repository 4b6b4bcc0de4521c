/*
 * Base class for a skill attached to a player. Init sets the carrier, and Activate runs the
 * ActivateInner hook that subclasses override. Dispose releases connections, clears references and
 * removes the instance from the StaticCell interning used by PlayerSkills.
 */
using System;
using System.Collections.Generic;
using GameCore.Data;

namespace GameCore.Common.Game.Skills
{
	public class BaseSkill : GameInstanceStateComplex, IDisposable, IPropertyCarrier
	{
		public CharacterSkillData skill;
		public PlayerObject carrier;

		public bool isBot
		{
			get { return carrier != null && carrier.IsBot; }
		}

		protected ConnectionCollector connections = new ConnectionCollector();
		
		public bool Disposed { get; set; }

		public BaseSkill() : base(GameInstanceStatePhase.Normal)
		{
		}

		public void Init(PlayerObject carrier)
		{
			this.carrier = carrier;
		}
		
		public void Activate()
		{
			ActivateInner();
		}

		protected virtual void ActivateInner()
		{
		}

		public override void Dispose()
		{
			// Repeat calls return early, so connections is disposed only once.
			if (Disposed) return;
			Disposed = true;
			skill = null;
			connections.Dispose();
			connections = null;
			carrier = null;
			StaticCell<BaseSkill>.Remove(this);
			base.Dispose();
		}
	}
}
