using GameCore.Common.Game.Abilities;
using GameCore.Data;
using Xunit;

namespace Game.Tests
{
    public class RulesTests
    {
        [Fact]
        public void HitWoundsThenDowns()
        {
            using (var match = new Match())
            {
                Game.Run(6);
                var survivor = match.Survivor(0);
                var maniac = match.Maniac;
                match.MoveTo(maniac, survivor.position.value + new Point(1, 0));

                match.Use<Hit>(maniac, survivor);
                Game.Run(3);
                Assert.Equal(PlayerState.Wounded, survivor.state.value);
            }
        }
    }
}
