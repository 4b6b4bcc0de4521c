/*
 * Three tests start the client through ClientWorld and step its frames until a condition holds: a
 * first start signs in and shows the backend's gold and name, a device whose token is deleted gets
 * its same user back on restart, and a user banned on the backend gets the blocker instead of the
 * menu. Each ClientWorld is disposed, which restores the shared game clock.
 */
using System;
using GameCore.Data;
using GameCore.Net.Rest;
using GameCore.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The client's start against the Backend stand-in, on the start program's boot scene.</summary>
    public class ClientStartTests
    {
        [Fact]
        public void TheClientSignsInAndShowsTheMainMenuWithTheUsersGold()
        {
            using (var client = new ClientWorld())
            {
                Assert.True(client.Run(ClientWorld.MainMenuShown));
                var user = ClientWorld.BackendUser();
                // Carriage returns are stripped so the "\n"-separated expected text matches the
                // screen dump on any platform.
                Assert.Contains("UIMainMenu\n  labelMoney: " + user.Gold + "\n", Player.Program.Screen().Replace("\r", ""));
                Assert.Equal(user.Name, Profile.Inst.value.UserName.value);
            }
        }

        [Fact]
        public void ARegisteredDeviceThatLostItsTokenLogsInToItsUserAndShowsTheMainMenu()
        {
            using (var client = new ClientWorld())
            {
                Assert.True(client.Run(ClientWorld.MainMenuShown));
                var userId = Profile.Inst.value.UserId.value;
                // Only the token goes; Restart keeps this ClientWorld's device id and PlayerPrefs
                // path, so the next sign-in comes from the same device.
                RestClient.Inst.DeleteToken();
                client.Restart();
                Assert.True(client.Run(ClientWorld.MainMenuShown));
                Assert.Equal(userId, Profile.Inst.value.UserId.value);
            }
        }

        [Fact]
        public void ABannedUserIsToldSoByTheBlockerOnTheNextStart()
        {
            using (var client = new ClientWorld())
            {
                Assert.True(client.Run(ClientWorld.MainMenuShown));
                // The ban ends a day from now, so it is still in force when the restarted client
                // signs in.
                Assert.True(Backend.BackendServer.Ban(Profile.Inst.value.UserId.value, DateTime.UtcNow.AddDays(1)));
                client.Restart();
                Assert.True(client.Run(() => UIBlocker.Inst.Failed));
                Assert.Equal("ОШИБКА", UIBlocker.Inst.labelTitle.text);
                Assert.Equal("Вы были заблокированы за систематическое нарушение правил игры", UIBlocker.Inst.labelText.text);
                Assert.True(UIBlocker.Inst.gameObject.activeInHierarchy);
                // The menu is checked as well because the blocker being shown alone would not
                // prove the start stopped there.
                Assert.False(ClientWorld.MainMenuShown());
            }
        }
    }
}
