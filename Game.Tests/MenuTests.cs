/*
 * Drives the game client through its menus as a player would, and checks both what the screen
 * shows and what the backend has stored. MenuSession starts a fresh client for each test and waits
 * for the main menu. Its Press, Drag and Type helpers act through Player.Program and then call
 * Settle, so each assertion sees the state after the backend has answered. Screen returns a text
 * dump of the visible UI with one "path: value" line per element, and the tests search it with
 * Contains. EarnExp and ClientWorld.BackendUser reach the backend directly: the first sets up exp,
 * the second reads the stored user.
 */
using System;
using System.Net.Http;
using GameCore.Common;
using GameCore.Data;
using GameCore.Net.Rest;
using GameCore.UI;
using GameCore.UI.CharacterSelection;
using Google.Protobuf;
using UnityEngine;
using Xunit;
using Server = GameCore.Net.Rest.Server;

namespace Game.Tests
{
    /// <summary>
    /// The screens that the main menu reaches, played as the start program plays them (its presses, drags,
    /// typing and screen), against the Backend stand-in, whose user state is read back after each job.
    /// </summary>
    public abstract class MenuSession : IDisposable
    {
        /// <summary>
        /// Paths are slash-separated object names from the UI root. A trailing "(Clone)[n]" picks
        /// the n-th of several same-named copies, counting from 1, as BuyBandages's "[1]" is the
        /// first survivor item.
        /// </summary>
        protected const string Menu = "/UI Root/UIMainMenu/";
        protected const string Selection = "/UI Root/UICharacterSelection/";
        protected const string Shop = "/UI Root/UIShop/";
        protected const string Settings = "/UI Root/UISettings/";
        protected const string Dialog = "/UI Root/Dialogs/popupWindow/";

        /// <summary>
        /// Static, so one client serves all test instances; only EarnExp uses it, to post to the
        /// backend without going through the game client.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();
        /// <summary>
        /// Created per instance. xUnit builds a new test-class instance for each Fact, so every
        /// test starts from a fresh client, and Dispose closes that client afterwards.
        /// </summary>
        private readonly ClientWorld _client = new ClientWorld();

        protected MenuSession()
        {
            // Fails the test before any step runs if the main menu never appears within Run's
            // wait.
            Assert.True(_client.Run(ClientWorld.MainMenuShown));
        }

        public void Dispose()
        {
            _client.Dispose();
        }

        /// <summary>Quits the client and starts it again on the same device, up to the main menu.</summary>
        protected void Restart()
        {
            _client.Restart();
            Assert.True(_client.Run(ClientWorld.MainMenuShown));
        }

        /// <summary>A touch on the object at the path; then frames run until the backend has answered.</summary>
        protected void Press(string path)
        {
            // Press returns false when nothing pressable is at the path, and the message names
            // that path.
            Assert.True(Player.Program.Press(path), "nothing to press at " + path);
            // Settling after every press keeps the assertions from reading the screen or the
            // backend before the reply to that press has arrived.
            Settle();
        }

        /// <summary>Drags the object at from onto the object at to, letting go a frame later.</summary>
        protected void Drag(string from, string to)
        {
            var release = Player.Program.Drag(from, to);
            // A null release means the drag could not start, and the assertion stops the test
            // there.
            Assert.NotNull(release);
            // One 0.05 s step between grabbing and letting go, so the drop lands on a later frame
            // than the grab.
            EngineLoop.Step(0.05f);
            release();
            Settle();
        }

        protected void Type(string path, string text)
        {
            // As with Drag, the returned action finishes the entry, and it is called one 0.05 s
            // step after typing starts.
            var done = Player.Program.TypeText(path, text);
            Assert.NotNull(done);
            EngineLoop.Step(0.05f);
            done();
            Settle();
        }

        /// <summary>
        /// Lets a few frames run (a call to the backend starts on the next one), then more until no call is
        /// under way (the blocker is down).
        /// </summary>
        protected void Settle()
        {
            // A condition that is never true makes Run go the full 0.25 s, and its false result is
            // not checked. Without this pause the blocker check below could pass before a backend
            // call had raised the blocker.
            _client.Run(() => false, 0.25f);
            // Fails if the blocker stays up for all of Run's default wait, that is, if the backend
            // never answers.
            Assert.True(_client.Run(() => !GameCore.UI.UIBlocker.Inst.gameObject.activeSelf));
        }

        protected static string Screen()
        {
            // Carriage returns are dropped so that the assertions' "\n" line ends match on any
            // platform.
            return Player.Program.Screen().Replace("\r", "");
        }

        /// <summary>Whether the screen shows the text, once the numbers have counted to their value (a few seconds).</summary>
        protected bool Shows(string text)
        {
            // Run returns true as soon as the text appears, or false after 5 s. The wait covers
            // labels that count toward their final number, such as gold counting down to 450 after
            // a level-up.
            return _client.Run(() => Screen().Contains(text), 5f);
        }

        /// <summary>
        /// A match's result as the match server reports it: the character earned the exp; then the client
        /// asks for the user's state, as it does after a match.
        /// </summary>
        protected void EarnExp(int characterId, int exp)
        {
            // The user id comes from the client's own profile, so the exp is credited to the user
            // this session is logged in as.
            var result = new Server.Game.Types.Result
            {
                Results = {new Server.Game.Types.Result.Types.MatchResult {UserId = Profile.Inst.value.UserId.value, CharId = characterId, Stats = {{1, exp}}}}
            };
            // The result is wrapped as bytes in a RequestContainer, which is the body posted to
            // /server/result.
            var body = new Server.RequestContainer {Data = result.ToByteString()}.ToByteArray();
            // Wait blocks until the backend has taken the result, so the user-info call below
            // already sees the new exp.
            Http.PostAsync(RestClient.Inst.apiUrl + "/server/result", new ByteArrayContent(body)).Wait();
            // The client refreshes only when asked, and Settle then waits for this call's reply.
            RestClient.Inst.CallUserInfo();
            Settle();
        }

        /// <summary>Buys the first survivor item (3 bandages, 90 gold) through the shop's item popup.</summary>
        protected void BuyBandages()
        {
            // Each Press settles, so the purchase is stored before btnBack returns to the menu.
            // Afterwards gold is 500 - 90 = 410, and the survivor inventory holds the 3 bandages.
            Press(Menu + "btnGoToShop");
            Press(Shop + "folderSurvivorItems");
            Press(Shop + "objFrameItemsSurvivor/listContainerSurvivor/prefabSurvivor(Clone)[1]");
            Press(Shop + "objFrameItemsPopup/buyBnt");
            Press(Shop + "btnBack");
        }
    }

    public class MainMenuTests : MenuSession
    {
        /// <summary>
        /// The maniac button gives the Butcher title and the CharacterSelection state. Going back
        /// and pressing the survivor button switches the same screen to the Runner and sets the
        /// static current role.
        /// </summary>
        [Fact]
        public void PlayAsSurvivorOrManiacOpensTheCharacterSelectionOfThatRole()
        {
            Press(Menu + "playManiacButtonFolder/playManiacButton");
            Assert.Equal(StateMachine.GameState.CharacterSelection, StateMachine.State);
            Assert.Contains("labelTitleText: [8d8d8b]Butcher\n", Screen());
            Press(Selection + "btnBack");
            Press(Menu + "playSurvivorButton");
            Assert.Contains("labelTitleText: [8d8d8b]Runner\n", Screen());
            Assert.Equal(Role.Survivor, UICharacterSelection.CurrentRole.value);
        }

        /// <summary>
        /// Each screen is recognised by its root name in the dump. For the gold shop, the first
        /// pack is checked by its price label.
        /// </summary>
        [Fact]
        public void TheMenuOpensSettingsHelpAndTheGoldShop()
        {
            Press(Menu + "settingsButton");
            Assert.Contains("UISettings\n", Screen());
            Press(Settings + "closeButton");
            Assert.DoesNotContain("UISettings\n", Screen());
            Press(Menu + "helpButton");
            Assert.Contains("UIHelp\n", Screen());
            Press("/UI Root/UIHelp/btnClose");
            Press(Menu + "btnGoToShop");
            Assert.Contains("labelFolderName: Золото\n", Screen());
            Assert.Contains("GoldElevemntPrefab(Clone)[1]/priceLabel: 75 RUB\n", Screen());
        }

        /// <summary>
        /// The quit flag is set through Application.quitting. The first exit is answered with
        /// btnMain, which only closes the dialog. The second is answered with btnSecond, which
        /// quits.
        /// </summary>
        [Fact]
        public void TheQuitDialogAsksFirstAndQuitsOnYes()
        {
            var quit = false;
            Application.quitting += () => quit = true;
            Press(Menu + "exitButton");
            Assert.Contains("popupWindow/title: ВЫХОД\n", Screen());
            Press(Dialog + "btnMain");
            Assert.DoesNotContain("ВЫХОД", Screen());
            Assert.False(quit);
            Press(Menu + "exitButton");
            Press(Dialog + "btnSecond");
            Assert.True(quit);
        }
    }

    public class CharacterSelectionTests : MenuSession
    {
        /// <summary>
        /// Pressing the Medic's frame also selects him on the profile. Id 2 is the Medic, the same
        /// id the shop test reads as Characters[2]. A character with no exp shows 0 of 100.
        /// </summary>
        [Fact]
        public void PickingACharacterShowsItsRatingAndParameters()
        {
            Press(Menu + "playSurvivorButton");
            Press(Selection + "CharFrame_Medic");
            Press(Selection + "btnParametersFolder/btnParameters");
            var screen = Screen();
            Assert.Contains("labelTitleText: [8d8d8b]Medic\n", screen);
            Assert.Contains("ratingSurvivor/exp: 0 из 100\n", screen);
            Assert.Contains("Parameters/Row0/labelParametrName: Speed\n", screen);
            Assert.Equal(2, Profile.Inst.value.Characters.SelectedSurvivor.value.Id);
            Press(Selection + "Parameters/Row1");
            Assert.Contains("labelSpeach: Тише шаги, быстрее вскрываются сундуки.\n", Screen());
        }

        /// <summary>
        /// EarnExp gives the Runner (character 1) 120 exp. One level-up leaves 120 - 100 = 20 exp
        /// and takes 50 of the starting 500 gold, so the backend shows 450. The level label changes
        /// at once, but the gold label counts down, which is why Shows is used.
        /// </summary>
        [Fact]
        public void LevelUpSpendsTheLevelsGoldAndRaisesTheLevel()
        {
            Press(Menu + "playSurvivorButton");
            EarnExp(1, 120);
            Press(Selection + "btnParametersFolder/btnParameters");
            Press(Selection + "Parameters/levelUpBtn");
            var runner = ClientWorld.BackendUser().Characters[1];
            Assert.Equal(2, runner.Level);
            Assert.Equal(20, runner.Exp);
            Assert.Equal(450, ClientWorld.BackendUser().Gold);
            Assert.Contains("ratingSurvivor/level: 2\n", Screen());
            Assert.True(Shows("goldValue: 450\n"));
        }

        /// <summary>
        /// 250 exp is enough for two level-ups, costing 50 and 100 gold, and the skill learned
        /// after them costs 100, leaving 250 gold. Opening Skill1 again checks that its popup no
        /// longer offers an upgrade.
        /// </summary>
        [Fact]
        public void UpgradingASkillLearnsTheNextOneForGold()
        {
            Press(Menu + "playSurvivorButton");
            EarnExp(1, 250);
            Press(Selection + "btnParametersFolder/btnParameters");
            Press(Selection + "Parameters/levelUpBtn");
            Press(Selection + "Parameters/levelUpBtn");
            Press(Selection + "btnSkillsFolder/btnSkills");
            Press(Selection + "Skills/Skill1");
            Press(Selection + "Skills/popup/skillUpBtn");
            Assert.Equal(1, ClientWorld.BackendUser().Characters[1].SkillLevel);
            Assert.Equal(500 - 50 - 100 - 100, ClientWorld.BackendUser().Gold);
            Press(Selection + "Skills/Skill1");
            Assert.DoesNotContain("popup/skillUpBtn]", Screen());
        }

        /// <summary>
        /// The whole stack of 3 bandages moves. The survivor inventory ends up empty, and the move
        /// onto anchor 1 is expected to land in the Runner's Items[2] with all 3.
        /// </summary>
        [Fact]
        public void DraggingAnItemOntoACharacterSlotMovesItThere()
        {
            BuyBandages();
            Press(Menu + "playSurvivorButton");
            Drag(Selection + "Inventory/InventoryElement_0/objPrefabItemElement(Clone)/Ico", Selection + "ItemAnchors/ItemAnchor_1");
            var user = ClientWorld.BackendUser();
            Assert.Empty(user.ItemsSurvivor);
            Assert.Equal(3, user.Characters[1].Items[2].Count);
            Assert.Contains("ItemAnchors/ItemAnchor_1/objPrefabItemElement(Clone)/CounterLabel: 3\n", Screen());
        }

        /// <summary>
        /// The backend refuses the move onto anchor 3, so the client must undo its local move. The
        /// count label goes back under inventory element 0, and nothing shows under anchor 3.
        /// </summary>
        [Fact]
        public void AMoveTheBackendRefusesIsRolledBack()
        {
            BuyBandages();
            Press(Menu + "playSurvivorButton");
            // The Runner has three slots: the fourth anchor's slot is not his.
            Drag(Selection + "Inventory/InventoryElement_0/objPrefabItemElement(Clone)/Ico", Selection + "ItemAnchors/ItemAnchor_3");
            Assert.Equal(3, ClientWorld.BackendUser().ItemsSurvivor[1].Count);
            Assert.Contains("Inventory/InventoryElement_0/objPrefabItemElement(Clone)/CounterLabel: 3\n", Screen());
            Assert.DoesNotContain("ItemAnchor_3/objPrefabItemElement(Clone)/CounterLabel", Screen());
        }
    }

    public class ShopTests : MenuSession
    {
        /// <summary>
        /// Prefix for one survivor item in the shop list; the tests append "[n]" (counting from 1)
        /// or "[n]/btnBuy".
        /// </summary>
        private const string SurvivorItem = Shop + "objFrameItemsSurvivor/listContainerSurvivor/prefabSurvivor(Clone)";

        /// <summary>
        /// Item [2] is the first aid kit. Buying it takes gold from 500 to 380, so it costs 120, a
        /// price the not-enough-gold test relies on.
        /// </summary>
        [Fact]
        public void BuyingAnItemSpendsGoldAndPutsItInTheInventory()
        {
            Press(Menu + "btnGoToShop");
            Press(Shop + "folderSurvivorItems");
            Press(SurvivorItem + "[2]");
            Assert.Contains("objFrameItemsPopup/labelTitle: First aid kit\n", Screen());
            Press(Shop + "objFrameItemsPopup/buyBnt");
            var user = ClientWorld.BackendUser();
            Assert.Equal(380, user.Gold);
            Assert.Equal(2, user.ItemsSurvivor[1].Count);
            Assert.True(Shows("labelGold: 380\n"));
        }

        /// <summary>
        /// Entry [2] of the skill list is the Medic, character 2. His skill point costs 300 (500
        /// down to 200), and both the backend record and the client's profile must show skill level
        /// 1.
        /// </summary>
        [Fact]
        public void BuyingASkillPointLearnsTheCharactersNextSkill()
        {
            Press(Menu + "btnGoToShop");
            Assert.Contains("objSkillPrefab(Clone)[2]/labelName: Medic\n", Screen());
            Press(Shop + "objFrameSkills/scrollAnchor/objSkillPrefab(Clone)[2]/btnBuy");
            Assert.Equal(1, ClientWorld.BackendUser().Characters[2].SkillLevel);
            Assert.Equal(200, ClientWorld.BackendUser().Gold);
            Assert.Equal(1, Profile.Inst.value.Characters.Get(2).SkillLevel.value);
        }

        /// <summary>
        /// Gold ends at 80 after one skill point and one first aid kit at 120, so the skill point
        /// cost 500 - 120 - 80 = 300. The bandages at 90 are then refused. The dialog's main button
        /// opens the gold folder, and the backend still holds only the kit.
        /// </summary>
        [Fact]
        public void WithoutEnoughGoldAnItemIsNotBoughtAndGoldIsOffered()
        {
            Press(Menu + "btnGoToShop");
            Press(Shop + "objFrameSkills/scrollAnchor/objSkillPrefab(Clone)[1]/btnBuy");
            Press(Shop + "folderSurvivorItems");
            Press(SurvivorItem + "[2]/btnBuy");
            Press(SurvivorItem + "[1]/btnBuy");
            Assert.Equal(80, ClientWorld.BackendUser().Gold);
            Assert.Contains("popupWindow/title: Недостаточно золота\n", Screen());
            Press(Dialog + "btnMain");
            Assert.Contains("labelFolderName: Золото\n", Screen());
            Assert.Single(ClientWorld.BackendUser().ItemsSurvivor);
        }

        /// <summary>
        /// Opened from the maniac selection, the shop starts on the maniacs' items folder. Its back
        /// button returns to CharacterSelection, not to the main menu.
        /// </summary>
        [Fact]
        public void TheShopOpenedFromTheCharacterSelectionShowsTheRolesItemsAndGoesBackThere()
        {
            Press(Menu + "playManiacButtonFolder/playManiacButton");
            Press(Selection + "btnShopFolder/btnShop");
            Assert.Contains("labelFolderName: Предметы маньяков\n", Screen());
            Press(Shop + "btnBack");
            Assert.Equal(StateMachine.GameState.CharacterSelection, StateMachine.State);
            Assert.Contains("labelTitleText: [8d8d8b]Butcher\n", Screen());
        }

        /// <summary>
        /// The pack is not paid for, so the failure dialog shows and gold stays at 500, both on the
        /// backend and on the label. The blocking panel must also be gone from the screen.
        /// </summary>
        [Fact]
        public void AGoldPackIsNotPaidSoNoGoldIsAdded()
        {
            Press(Menu + "btnGoToShop");
            Press(Shop + "objFrameGold/GoldParent/GoldElevemntPrefab(Clone)[2]/btnBuy");
            Settle();
            Assert.Contains("popupWindow/title: Покупка не совершена\n", Screen());
            Assert.Equal(500, ClientWorld.BackendUser().Gold);
            Assert.True(Shows("labelGold: 500\n"));
            Assert.DoesNotContain("panelItunesBlock", Screen());
        }
    }

    public class SettingsTests : MenuSession
    {
        /// <summary>
        /// Restart starts a new client on the same device, so what settings shows afterwards was
        /// kept across starts: both slider values, the offline toggle marked X and the joystick
        /// control left unmarked.
        /// </summary>
        [Fact]
        public void VolumesControlAndTogglesAreKeptForTheNextStart()
        {
            Press(Menu + "settingsButton");
            Assert.True(Player.Program.Slide(Settings + "sliderMusicBackground", 0.3f));
            Assert.True(Player.Program.Slide(Settings + "sliderMusicEffects", 0.6f));
            Press(Settings + "btnControlJoyStick");
            Press(Settings + "btnOffline");
            Press(Settings + "closeButton");
            Restart();
            // Pressed through the program directly, without Settle, as only the panel's stored
            // values are read.
            Assert.True(Player.Program.Press(Menu + "settingsButton"));
            var screen = Screen();
            Assert.Contains("sliderMusicBackground: 0.3\n", screen);
            Assert.Contains("sliderMusicEffects: 0.6\n", screen);
            Assert.Contains("btnOffline/Child0: X\n", screen);
            Assert.DoesNotContain("btnControlJoyStick/Child0: X", screen);
        }

        /// <summary>
        /// Typing settles, so the backend already holds the new name when it is read.
        /// </summary>
        [Fact]
        public void ANewNicknameIsSaved()
        {
            Press(Menu + "settingsButton");
            Type(Settings + "inputNickName", "Night Owl");
            Assert.Equal("Night Owl", ClientWorld.BackendUser().Name);
            Assert.Contains("labelSpeach: Имя сохранено\n", Screen());
        }

        [Fact]
        public void ATakenNicknameIsRefused()
        {
            // NewUser registers a second user, whose name is then taken. This user's own name is
            // read before typing so it can be checked unchanged after the refusal.
            var other = ServerWorld.NewUser().Name;
            Press(Menu + "settingsButton");
            var mine = ClientWorld.BackendUser().Name;
            Type(Settings + "inputNickName", other);
            Assert.Equal(mine, ClientWorld.BackendUser().Name);
            Assert.Contains("labelSpeach: Имя занято\n", Screen());
        }

        /// <summary>
        /// The first assertion makes the test fail outside a release build, rather than letting the
        /// hidden-button checks pass there for another reason.
        /// </summary>
        [Fact]
        public void TheAdminButtonsAreHiddenInTheReleaseBuild()
        {
            Assert.True(ActionManager.Instance.isReleaseVersion);
            Press(Menu + "settingsButton");
            Assert.DoesNotContain("btnUnlockAll", Screen());
            Assert.DoesNotContain("btnAddGold", Screen());
            Press(Settings + "closeButton");
            Press(Menu + "playSurvivorButton");
            Assert.DoesNotContain("btnAdmin", Screen());
        }
    }

    public class HelpLogsDialogsTests : MenuSession
    {
        [Fact]
        public void HelpShowsTheRulesFromItsFile()
        {
            Press(Menu + "helpButton");
            Assert.Contains("labelDescription: [8E8E8EFF][-]   Цель игры[8E8E8EFF]\n", Screen());
            Assert.Contains(" • Почините генераторы", Screen());
            Press("/UI Root/UIHelp/btnClose");
            Assert.DoesNotContain("UIHelp\n", Screen());
        }

        /// <summary>
        /// State is set directly, with no press, so no Settle runs. After going back to MainMenu,
        /// the error window is shown by hand; its retry must close it and leave the main menu
        /// shown.
        /// </summary>
        [Fact]
        public void TheConnectionScreensShowTheirMessageAndRetryCloses()
        {
            // As the match's connection does while it reconnects.
            StateMachine.State = StateMachine.GameState.Connecting;
            Assert.Contains("UIConnectionMessage\n  mainLabel: Идёт взаимодействие с сервером. Пожалуйста, подождите...\n", Screen());
            StateMachine.State = StateMachine.GameState.MainMenu;
            UIInternetConnectionError.instance.Show();
            Press("/UI Root/UIInternetConnectionError/btnRetry");
            Assert.DoesNotContain("UIInternetConnectionError", Screen());
            Assert.True(ClientWorld.MainMenuShown());
        }

        /// <summary>
        /// The shop visit writes the purchase log's NEW SHOP DATA entry, which the log list must
        /// then show. Six presses on secretBtn open that list.
        /// </summary>
        [Fact]
        public void SixTapsOnTheMenuOpenTheLogListWithThePurchaseLog()
        {
            Press(Menu + "btnGoToShop");
            Press(Shop + "btnBack");
            for (var i = 0; i < 6; i++)
                Press(Menu + "secretBtn");
            Assert.Contains("UILogList\n  labelForLogs: ", Screen());
            Assert.Contains("[Purchase] - ======================= NEW SHOP DATA = Init = 6", Screen());
            Press("/UI Root/UILogList/btnBack");
            Assert.DoesNotContain("UILogList", Screen());
        }
    }
}
