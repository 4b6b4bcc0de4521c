// Stand-in for the game's REST server: the game config that it serves, read from the data file
// Resources/config/game.json beside the program (the client GameConfig in protobuf JSON). The client gets
// it as is; the match server gets the server GameConfig mapped from it (the same JSON names, less the
// client-only fields; the skill's charLevel is called level there). The gold packs on sale are read from
// Resources/config/gold.json (the goldPrices of a StateMain in protobuf JSON).
using System;
using System.IO;
using Google.Protobuf;
using Google.Protobuf.Collections;
using GameCore.Net.Rest;
using Server = GameCore.Net.Rest.Server;

namespace Backend
{
    internal sealed class GameData
    {
        public readonly GameConfig ClientConfig;
        public readonly Server.GameConfig ServerConfig;
        /// <summary>The gold packs on sale (for money, through the store).</summary>
        public readonly RepeatedField<StateGold> GoldPrices;

        private GameData(GameConfig clientConfig, Server.GameConfig serverConfig, RepeatedField<StateGold> goldPrices)
        {
            ClientConfig = clientConfig;
            ServerConfig = serverConfig;
            GoldPrices = goldPrices;
        }

        public static string ConfigPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources", "config", "game.json"); }
        }

        public static GameData Load()
        {
            var json = File.ReadAllText(ConfigPath);
            var client = JsonParser.Default.Parse<GameConfig>(json);
            var server = new JsonParser(JsonParser.Settings.Default.WithIgnoreUnknownFields(true)).Parse<Server.GameConfig>(json);
            foreach (var character in client.Characters)
            {
                foreach (var skill in character.Value.Skills)
                    server.Characters[character.Key].Skills[skill.Key].Level = skill.Value.CharLevel;
            }
            var gold = JsonParser.Default.Parse<StateMain>(File.ReadAllText(Path.Combine(Path.GetDirectoryName(ConfigPath), "gold.json"))).GoldPrices;
            return new GameData(client, server, gold);
        }

        /// <summary>The config's level row for a character level: the exp it needs and the gold it costs; null at the top level.</summary>
        public GameConfig.Types.Level LevelRow(int level)
        {
            GameConfig.Types.Level row;
            return ClientConfig.Levels.TryGetValue(level, out row) ? row : null;
        }

        public GameConfig.Types.CharacterRole? ItemRole(int itemId)
        {
            GameConfig.Types.Item item;
            return ClientConfig.Items.TryGetValue(itemId, out item) ? item.Role : null;
        }
    }
}
