/*
 * On the server, watches every survivor's death flag. Whenever one becomes dead, it starts a
 * FuryEffect on the carrier with bonuses taken from the configured FuryPotion item. The skill
 * value is passed alongside the effect initializer.
 */
using GameCore.Common.Game.Effects;
using GameCore.Common.Game.Items;
using GameCore.Data;

namespace GameCore.Common.Game.Skills
{
    public class Madness : BaseSkill
    {
        #region Overrides of SkillObject

        protected override void ActivateInner()
        {
            if (!carrier.isServer) return;
            // The potion is created only so its strength and speed bonuses can be read; it is
            // never given to anyone.
            var templ = Config.Inst.GetItemByName("FuryPotion");
            var item = (FuryPotion) ItemFactory.CreateItem(templ);
            // Only survivors present at activation are watched.
            foreach (var survivor in carrier.level.survivors)
            {
                survivor.isDead.ListenUpdates((val) => {
                                                  if (val) {
                                                      carrier.PlayerEffects.StartEffect<FuryEffect>(ef => {
                                                                                                        // Bonuses are truncated to int, so 1.5 becomes 1.
                                                                                                        ef.strengthBonus.value = (int) item.strengthBonus;
                                                                                                        ef.speedBonus.value = (int) item.speedBonus;
                                                                                                    }, skill.value);
                                                  }
                                              }).AddTo(connections);
                
            }
        }

        #endregion
    }
}
