/*
 * Supplies two synced integer bonuses to the attribute system: strengthBonus for ManiacStrength
 * and speedBonus for ManiacSpeed. Every other attribute gets null. Neither value is written here,
 * so both keep their initial value unless set from outside.
 */
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Common.Game.Effects
{
    public class FuryEffect : BaseEffect, IAttributeBonusProperty
    {
        [StateTarget(StateTargetTypes.All)]
        public GameInstanceState<int> speedBonus = new GameInstanceState<int>();

        [StateTarget(StateTargetTypes.All)]
        public GameInstanceState<int> strengthBonus = new GameInstanceState<int>();

        public override EffectType effectType
        {
            get { return EffectType.Fury; }
        }

        public ICell<int> GetAttributeBonus(CharacterAttributeEnum attribute)
        {
            switch (attribute)
            {
                case CharacterAttributeEnum.ManiacStrength:
                    return strengthBonus;
                case CharacterAttributeEnum.ManiacSpeed:
                    return speedBonus;
                default:
                    return null;
            }
        }

        public override void Dispose()
        {
            if (Disposed) return;
            // Both bonus cells are released before base.Dispose, and the Disposed guard makes a
            // second call return at once.
            speedBonus.DisposeSafe(ref speedBonus);
            strengthBonus.DisposeSafe(ref strengthBonus);
            base.Dispose();
        }
    }
}
