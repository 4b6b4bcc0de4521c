/*
 * Builds the protobuf FileDescriptor for the server protocol messages once and hands it out
 * through a static property. The static constructor joins base64 chunks, decodes them into
 * descriptor bytes, and passes those bytes with a tree of GeneratedClrTypeInfo entries to
 * FileDescriptor.FromGeneratedCode. That tree links each message class and its Parser to a message
 * in the bytes by position, so its nesting and order must follow the bytes exactly. The descriptor
 * field is the only shared state: it is written in the constructor and read afterward through
 * Descriptor. No call order is needed, because the runtime runs the constructor before the
 * property is first read.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace GameCore.Net.Rest.Server {

  /// <summary>Holder for reflection information generated from serverProtocol.proto</summary>
  public static partial class ServerProtocolReflection {
    #region Descriptor
    /// <summary>
    /// Holds the single descriptor built by the static constructor, and nothing else in the class
    /// writes it. C# runs a static constructor before any static member is touched, so Descriptor
    /// never hands out this field while it is still null. If construction failed, reading the
    /// property throws instead of returning null.
    /// </summary>
    static pbr::FileDescriptor descriptor;
    /// <summary>
    /// Returns the same FileDescriptor instance on every call. Its messages are, in order:
    /// RequestContainer (Token, Version, Build, RequestId, Data), ResponseContainer (Data,
    /// ErrorCode, ErrorData), Game, StateMatch, StateUser, StateCharacter, StateItem and
    /// GameConfig. Game and GameConfig also carry nested messages and enums. The getter does no
    /// work of its own, so repeated calls cost only a field read after the first access.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }

    /// <summary>
    /// Runs at most once per application domain, before the first read of Descriptor, and the
    /// runtime makes other threads wait until it finishes. An exception here leaves the class
    /// unusable for the rest of the process, with no retry, and every later access to
    /// ServerProtocolReflection throws TypeInitializationException. Such an exception can be a
    /// FormatException from the base64 decode or anything raised inside FromGeneratedCode. Keep
    /// this constructor free of side effects beyond filling descriptor, since it cannot be run
    /// again.
    /// </summary>
    static ServerProtocolReflection() {
      // string.Concat joins the chunks before anything is decoded, so the points where the
      // literals are split carry no meaning. Only the full joined string has to be valid base64,
      // and its length, padding included, must be a multiple of four. Editing any chunk changes
      // the descriptor bytes, and the class list passed to FromGeneratedCode must then change in
      // step. The decoded array is used only as input to that call and is not kept in a field.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChRzZXJ2ZXJQcm90b2NvbC5wcm90bxIkY29tLnNreXRlYy5nYW1lcy5ob3Jy",
            "b3IucHJvdG8uc2VydmVyImIKEFJlcXVlc3RDb250YWluZXISDQoFdG9rZW4Y",
            "ASABKAkSDwoHdmVyc2lvbhgCIAEoCRINCgVidWlsZBgDIAEoCRIRCglyZXF1",
            "ZXN0SWQYBCABKA0SDAoEZGF0YRgFIAEoDCJHChFSZXNwb25zZUNvbnRhaW5l",
            "chIMCgRkYXRhGAEgASgMEhEKCWVycm9yQ29kZRgCIAEoBRIRCgllcnJvckRh",
            "dGEYAyABKAkiwwcKBEdhbWUaCwoJR2V0Q29uZmlnGh0KC0dldFVzZXJJbmZv",
            "Eg4KBnVzZXJJZBgBIAEoAxqpAQoKU3RhcnRNYXRjaBINCgVtYXBJZBgBIAEo",
            "BRJZCgpjaGFyYWN0ZXJzGAIgAygLMkUuY29tLnNreXRlYy5nYW1lcy5ob3Jy",
            "b3IucHJvdG8uc2VydmVyLkdhbWUuU3RhcnRNYXRjaC5DaGFyYWN0ZXJzRW50",
            "cnkaMQoPQ2hhcmFjdGVyc0VudHJ5EgsKA2tleRgBIAEoAxINCgV2YWx1ZRgC",
            "IAEoBToCOAEaSAoHQWRkSXRlbRIOCgZ1c2VySWQYASABKAMSDgoGY2hhcklk",
            "GAIgASgFEg4KBml0ZW1JZBgDIAEoBRINCgVjb3VudBgEIAEoBRo5CgdVc2VJ",
            "dGVtEg4KBnVzZXJJZBgBIAEoAxIOCgZjaGFySWQYAiABKAUSDgoGaXRlbUlk",
            "GAMgASgFGhsKCU9wZW5DaGVzdBIOCgZ1c2VySWQYASABKAMa2AIKBlJlc3Vs",
            "dBIPCgdtYXRjaElkGAEgASgDEk4KB3Jlc3VsdHMYAiADKAsyPS5jb20uc2t5",
            "dGVjLmdhbWVzLmhvcnJvci5wcm90by5zZXJ2ZXIuR2FtZS5SZXN1bHQuTWF0",
            "Y2hSZXN1bHQa7AEKC01hdGNoUmVzdWx0Eg4KBnVzZXJJZBgBIAEoAxIOCgZj",
            "aGFySWQYAiABKAUSCwoDd2luGAMgASgIEgwKBGdvbGQYBCABKAUSVwoFc3Rh",
            "dHMYBSADKAsySC5jb20uc2t5dGVjLmdhbWVzLmhvcnJvci5wcm90by5zZXJ2",
            "ZXIuR2FtZS5SZXN1bHQuTWF0Y2hSZXN1bHQuU3RhdHNFbnRyeRINCgVmb3Jj",
            "ZRgGIAEoCBIMCgRxdWl0GAcgASgIGiwKClN0YXRzRW50cnkSCwoDa2V5GAEg",
            "ASgFEg0KBXZhbHVlGAIgASgFOgI4ARqBAQoFU3RhdHMSSgoFc3RhdHMYASAD",
            "KAsyOy5jb20uc2t5dGVjLmdhbWVzLmhvcnJvci5wcm90by5zZXJ2ZXIuR2Ft",
            "ZS5TdGF0cy5TdGF0c0VudHJ5GiwKClN0YXRzRW50cnkSCwoDa2V5GAEgASgF",
            "Eg0KBXZhbHVlGAIgASgFOgI4ASJiCgRTdGF0EgoKBk5vU3RhdBAAEhIKDkN1",
            "cnJlbnRQbGF5ZXJzEAESEAoMQ3VycmVudFJvb21zEAISEgoOTWFuaWFjc0lu",
            "TG9iYnkQAxIUChBTdXJ2aXZvcnNJbkxvYmJ5EAQiHQoKU3RhdGVNYXRjaBIP",
            "CgdtYXRjaElkGAEgASgDIqYCCglTdGF0ZVVzZXISCgoCaWQYASABKAMSDAoE",
            "Z29sZBgCIAEoBRJTCgpjaGFyYWN0ZXJzGAMgAygLMj8uY29tLnNreXRlYy5n",
            "YW1lcy5ob3Jyb3IucHJvdG8uc2VydmVyLlN0YXRlVXNlci5DaGFyYWN0ZXJz",
            "RW50cnkSDAoEbWFwcxgEIAMoBRIRCglkYWlseUdvbGQYBiABKAUSEgoKYmFu",
            "bmVkVGlsbBgHIAEoAxIMCgRuYW1lGAggASgJGmcKD0NoYXJhY3RlcnNFbnRy",
            "eRILCgNrZXkYASABKAUSQwoFdmFsdWUYAiABKAsyNC5jb20uc2t5dGVjLmdh",
            "bWVzLmhvcnJvci5wcm90by5zZXJ2ZXIuU3RhdGVDaGFyYWN0ZXI6AjgBIqkB",
            "Cg5TdGF0ZUNoYXJhY3RlchIKCgJpZBgBIAEoBRILCgNleHAYAiABKAUSDQoF",
            "bGV2ZWwYAyABKAUSDAoEcmFuaxgEIAEoBRISCgpza2lsbExldmVsGAUgASgF",
            "Ej4KBWl0ZW1zGAYgAygLMi8uY29tLnNreXRlYy5nYW1lcy5ob3Jyb3IucHJv",
            "dG8uc2VydmVyLlN0YXRlSXRlbRINCgVzbG90cxgHIAEoBSImCglTdGF0ZUl0",
            "ZW0SCgoCaWQYASABKAUSDQoFY291bnQYAiABKAUi2RYKCkdhbWVDb25maWcS",
            "SgoFaXRlbXMYAiADKAsyOy5jb20uc2t5dGVjLmdhbWVzLmhvcnJvci5wcm90",
            "by5zZXJ2ZXIuR2FtZUNvbmZpZy5JdGVtc0VudHJ5ElIKCWFiaWxpdGllcxgD",
            "IAMoCzI/LmNvbS5za3l0ZWMuZ2FtZXMuaG9ycm9yLnByb3RvLnNlcnZlci5H",
            "YW1lQ29uZmlnLkFiaWxpdGllc0VudHJ5ElQKCmNoYXJhY3RlcnMYBCADKAsy",
            "QC5jb20uc2t5dGVjLmdhbWVzLmhvcnJvci5wcm90by5zZXJ2ZXIuR2FtZUNv",
            "bmZpZy5DaGFyYWN0ZXJzRW50cnkSUAoIc3RhdHNFeHAYBiADKAsyPi5jb20u",
            "c2t5dGVjLmdhbWVzLmhvcnJvci5wcm90by5zZXJ2ZXIuR2FtZUNvbmZpZy5T",
            "dGF0c0V4cEVudHJ5EmYKE2NoYXJhY3RlckF0dHJpYnV0ZXMYByADKAsySS5j",
            "b20uc2t5dGVjLmdhbWVzLmhvcnJvci5wcm90by5zZXJ2ZXIuR2FtZUNvbmZp",
            "Zy5DaGFyYWN0ZXJBdHRyaWJ1dGVzRW50cnkSZgoTY2hhcmFjdGVyUHJvcGVy",
            "dGllcxgIIAMoCzJJLmNvbS5za3l0ZWMuZ2FtZXMuaG9ycm9yLnByb3RvLnNl",
            "cnZlci5HYW1lQ29uZmlnLkNoYXJhY3RlclByb3BlcnRpZXNFbnRyeRpnCgpJ",
            "dGVtc0VudHJ5EgsKA2tleRgBIAEoBRJICgV2YWx1ZRgCIAEoCzI5LmNvbS5z",
            "a3l0ZWMuZ2FtZXMuaG9ycm9yLnByb3RvLnNlcnZlci5HYW1lQ29uZmlnLkl0",
            "ZW1JbmZvOgI4ARpuCg5BYmlsaXRpZXNFbnRyeRILCgNrZXkYASABKAUSSwoF",
            "dmFsdWUYAiABKAsyPC5jb20uc2t5dGVjLmdhbWVzLmhvcnJvci5wcm90by5z",
            "ZXJ2ZXIuR2FtZUNvbmZpZy5BYmlsaXR5SW5mbzoCOAEabQoPQ2hhcmFjdGVy",
            "c0VudHJ5EgsKA2tleRgBIAEoBRJJCgV2YWx1ZRgCIAEoCzI6LmNvbS5za3l0",
            "ZWMuZ2FtZXMuaG9ycm9yLnByb3RvLnNlcnZlci5HYW1lQ29uZmlnLkNoYXJh",
            "Y3RlcjoCOAEaaQoNU3RhdHNFeHBFbnRyeRILCgNrZXkYASABKAUSRwoFdmFs",
            "dWUYAiABKAsyOC5jb20uc2t5dGVjLmdhbWVzLmhvcnJvci5wcm90by5zZXJ2",
            "ZXIuR2FtZUNvbmZpZy5TdGF0RXhwOgI4ARp/ChhDaGFyYWN0ZXJBdHRyaWJ1",
            "dGVzRW50cnkSCwoDa2V5GAEgASgFElIKBXZhbHVlGAIgASgLMkMuY29tLnNr",
            "eXRlYy5nYW1lcy5ob3Jyb3IucHJvdG8uc2VydmVyLkdhbWVDb25maWcuQ2hh",
            "cmFjdGVyQXR0cmlidXRlOgI4ARp+ChhDaGFyYWN0ZXJQcm9wZXJ0aWVzRW50",
            "cnkSCwoDa2V5GAEgASgFElEKBXZhbHVlGAIgASgLMkIuY29tLnNreXRlYy5n",
            "YW1lcy5ob3Jyb3IucHJvdG8uc2VydmVyLkdhbWVDb25maWcuQ2hhcmFjdGVy",
            "UHJvcGVydHk6AjgBGq0BCghJdGVtSW5mbxIMCgRuYW1lGAEgASgJEhIKCnBh",
            "cmFtZXRlcnMYAiABKAkSEAoIY29vbGRvd24YAyABKAUSEAoIZHVyYXRpb24Y",
            "BCABKAISTAoEcm9sZRgFIAEoDjI+LmNvbS5za3l0ZWMuZ2FtZXMuaG9ycm9y",
            "LnByb3RvLnNlcnZlci5HYW1lQ29uZmlnLkNoYXJhY3RlclJvbGUSDQoFbGV2",
            "ZWwYBiABKAUafQoLQWJpbGl0eUluZm8SDAoEbmFtZRgBIAEoCRISCgpwYXJh",
            "bWV0ZXJzGAIgASgJEkwKBHJvbGUYAyABKA4yPi5jb20uc2t5dGVjLmdhbWVz",
            "LmhvcnJvci5wcm90by5zZXJ2ZXIuR2FtZUNvbmZpZy5DaGFyYWN0ZXJSb2xl",
            "GrIHCglDaGFyYWN0ZXISTAoEcm9sZRgBIAEoDjI+LmNvbS5za3l0ZWMuZ2Ft",
            "ZXMuaG9ycm9yLnByb3RvLnNlcnZlci5HYW1lQ29uZmlnLkNoYXJhY3RlclJv",
            "bGUSaAoPYmFzaWNQcm9wZXJ0aWVzGAIgAygLMk8uY29tLnNreXRlYy5nYW1l",
            "cy5ob3Jyb3IucHJvdG8uc2VydmVyLkdhbWVDb25maWcuQ2hhcmFjdGVyLkJh",
            "c2ljUHJvcGVydGllc0VudHJ5ElYKBmxldmVscxgDIAMoCzJGLmNvbS5za3l0",
            "ZWMuZ2FtZXMuaG9ycm9yLnByb3RvLnNlcnZlci5HYW1lQ29uZmlnLkNoYXJh",
            "Y3Rlci5MZXZlbHNFbnRyeRJWCgZza2lsbHMYBCADKAsyRi5jb20uc2t5dGVj",
            "LmdhbWVzLmhvcnJvci5wcm90by5zZXJ2ZXIuR2FtZUNvbmZpZy5DaGFyYWN0",
            "ZXIuU2tpbGxzRW50cnkaNgoUQmFzaWNQcm9wZXJ0aWVzRW50cnkSCwoDa2V5",
            "GAEgASgFEg0KBXZhbHVlGAIgASgCOgI4ARp4CgtMZXZlbHNFbnRyeRILCgNr",
            "ZXkYASABKAUSWAoFdmFsdWUYAiABKAsySS5jb20uc2t5dGVjLmdhbWVzLmhv",
            "cnJvci5wcm90by5zZXJ2ZXIuR2FtZUNvbmZpZy5DaGFyYWN0ZXIuQ2hhcmFj",
            "dGVyTGV2ZWw6AjgBGngKC1NraWxsc0VudHJ5EgsKA2tleRgBIAEoBRJYCgV2",
            "YWx1ZRgCIAEoCzJJLmNvbS5za3l0ZWMuZ2FtZXMuaG9ycm9yLnByb3RvLnNl",
            "cnZlci5HYW1lQ29uZmlnLkNoYXJhY3Rlci5DaGFyYWN0ZXJTa2lsbDoCOAEa",
            "sgEKDkNoYXJhY3RlckxldmVsEm0KCmF0dHJpYnV0ZXMYASADKAsyWS5jb20u",
            "c2t5dGVjLmdhbWVzLmhvcnJvci5wcm90by5zZXJ2ZXIuR2FtZUNvbmZpZy5D",
            "aGFyYWN0ZXIuQ2hhcmFjdGVyTGV2ZWwuQXR0cmlidXRlc0VudHJ5GjEKD0F0",
            "dHJpYnV0ZXNFbnRyeRILCgNrZXkYASABKAUSDQoFdmFsdWUYAiABKAU6AjgB",
            "GlwKDkNoYXJhY3RlclNraWxsEg0KBWxldmVsGAEgASgFEg0KBWdyb3VwGAIg",
            "ASgFEgwKBHR5cGUYAyABKAUSDwoHc3ViVHlwZRgEIAEoCRINCgV2YWx1ZRgF",
            "IAEoAhpwChJDaGFyYWN0ZXJBdHRyaWJ1dGUSDAoEbmFtZRgBIAEoCRJMCgRy",
            "b2xlGAIgASgOMj4uY29tLnNreXRlYy5nYW1lcy5ob3Jyb3IucHJvdG8uc2Vy",
            "dmVyLkdhbWVDb25maWcuQ2hhcmFjdGVyUm9sZRrIAQoRQ2hhcmFjdGVyUHJv",
            "cGVydHkSDAoEbmFtZRgBIAEoCRJMCgRyb2xlGAIgASgOMj4uY29tLnNreXRl",
            "Yy5nYW1lcy5ob3Jyb3IucHJvdG8uc2VydmVyLkdhbWVDb25maWcuQ2hhcmFj",
            "dGVyUm9sZRIRCglhdHRyaWJ1dGUYAyABKAUSGwoTYXR0cmlidXRlTXVsdGlw",
            "bGllchgEIAEoAhINCgV0b3RhbBgFIAEoBRILCgNtaW4YBiABKAISCwoDbWF4",
            "GAcgASgCGjMKB1N0YXRFeHASCwoDZXhwGAEgASgFEgwKBGdvbGQYAiABKAUS",
            "DQoFbGltaXQYAyABKAUiKQoNQ2hhcmFjdGVyUm9sZRIMCghTdXJ2aXZvchAA",
            "EgoKBk1hbmlhYxABQhuqAhhHYW1lQ29yZS5OZXQuUmVzdC5TZXJ2ZXJiBnBy",
            "b3RvMw=="));
      // The empty FileDescriptor array passes no other files as dependencies. The outer
      // GeneratedClrTypeInfo has a null type, and its children are the top-level messages in
      // order. Each entry gives the class, its Parser, its property names in field order, its
      // oneof names (null everywhere here), its enums and its nested messages. Game has no
      // properties and holds the Stat enum plus seven nested messages. GameConfig holds
      // CharacterRole. A null child stands for a nested type without its own class and keeps later
      // siblings at their index. For example, GameConfig's six nulls come before ItemInfo.
      // "Stats_" has an underscore because C# forbids a member named like its enclosing class,
      // Stats.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.RequestContainer), global::GameCore.Net.Rest.Server.RequestContainer.Parser, new[]{ "Token", "Version", "Build", "RequestId", "Data" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.ResponseContainer), global::GameCore.Net.Rest.Server.ResponseContainer.Parser, new[]{ "Data", "ErrorCode", "ErrorData" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.Game), global::GameCore.Net.Rest.Server.Game.Parser, null, null, new[]{ typeof(global::GameCore.Net.Rest.Server.Game.Types.Stat) }, new pbr::GeneratedClrTypeInfo[] {
              new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.Game.Types.GetConfig), global::GameCore.Net.Rest.Server.Game.Types.GetConfig.Parser, null, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.Game.Types.GetUserInfo), global::GameCore.Net.Rest.Server.Game.Types.GetUserInfo.Parser, new[]{ "UserId" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.Game.Types.StartMatch), global::GameCore.Net.Rest.Server.Game.Types.StartMatch.Parser, new[]{ "MapId", "Characters" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
              new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.Game.Types.AddItem), global::GameCore.Net.Rest.Server.Game.Types.AddItem.Parser, new[]{ "UserId", "CharId", "ItemId", "Count" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.Game.Types.UseItem), global::GameCore.Net.Rest.Server.Game.Types.UseItem.Parser, new[]{ "UserId", "CharId", "ItemId" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.Game.Types.OpenChest), global::GameCore.Net.Rest.Server.Game.Types.OpenChest.Parser, new[]{ "UserId" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.Game.Types.Result), global::GameCore.Net.Rest.Server.Game.Types.Result.Parser, new[]{ "MatchId", "Results" }, null, null, new pbr::GeneratedClrTypeInfo[] {
                new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.Game.Types.Result.Types.MatchResult), global::GameCore.Net.Rest.Server.Game.Types.Result.Types.MatchResult.Parser, new[]{ "UserId", "CharId", "Win", "Gold", "Stats", "Force", "Quit" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, })}),
              new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.Game.Types.Stats), global::GameCore.Net.Rest.Server.Game.Types.Stats.Parser, new[]{ "Stats_" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, })}),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.StateMatch), global::GameCore.Net.Rest.Server.StateMatch.Parser, new[]{ "MatchId" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.StateUser), global::GameCore.Net.Rest.Server.StateUser.Parser, new[]{ "Id", "Gold", "Characters", "Maps", "DailyGold", "BannedTill", "Name" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.StateCharacter), global::GameCore.Net.Rest.Server.StateCharacter.Parser, new[]{ "Id", "Exp", "Level", "Rank", "SkillLevel", "Items", "Slots" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.StateItem), global::GameCore.Net.Rest.Server.StateItem.Parser, new[]{ "Id", "Count" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.GameConfig), global::GameCore.Net.Rest.Server.GameConfig.Parser, new[]{ "Items", "Abilities", "Characters", "StatsExp", "CharacterAttributes", "CharacterProperties" }, null, new[]{ typeof(global::GameCore.Net.Rest.Server.GameConfig.Types.CharacterRole) }, new pbr::GeneratedClrTypeInfo[] { null, null, null, null, null, null,
              new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.GameConfig.Types.ItemInfo), global::GameCore.Net.Rest.Server.GameConfig.Types.ItemInfo.Parser, new[]{ "Name", "Parameters", "Cooldown", "Duration", "Role", "Level" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.GameConfig.Types.AbilityInfo), global::GameCore.Net.Rest.Server.GameConfig.Types.AbilityInfo.Parser, new[]{ "Name", "Parameters", "Role" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.GameConfig.Types.Character), global::GameCore.Net.Rest.Server.GameConfig.Types.Character.Parser, new[]{ "Role", "BasicProperties", "Levels", "Skills" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, null, null,
                new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.GameConfig.Types.Character.Types.CharacterLevel), global::GameCore.Net.Rest.Server.GameConfig.Types.Character.Types.CharacterLevel.Parser, new[]{ "Attributes" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
                new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.GameConfig.Types.Character.Types.CharacterSkill), global::GameCore.Net.Rest.Server.GameConfig.Types.Character.Types.CharacterSkill.Parser, new[]{ "Level", "Group", "Type", "SubType", "Value" }, null, null, null)}),
              new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.GameConfig.Types.CharacterAttribute), global::GameCore.Net.Rest.Server.GameConfig.Types.CharacterAttribute.Parser, new[]{ "Name", "Role" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.GameConfig.Types.CharacterProperty), global::GameCore.Net.Rest.Server.GameConfig.Types.CharacterProperty.Parser, new[]{ "Name", "Role", "Attribute", "AttributeMultiplier", "Total", "Min", "Max" }, null, null, null),
              new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Server.GameConfig.Types.StatExp), global::GameCore.Net.Rest.Server.GameConfig.Types.StatExp.Parser, new[]{ "Exp", "Gold", "Limit" }, null, null, null)})
          }));
    }
    #endregion
  }
}
#endregion
