#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;

/// <summary>
/// Static holder with no instance state; its one piece of shared state is the descriptor built when
/// the type is initialized.
/// </summary>
public static class EventsReflection {
  #region Descriptor
  /// <summary>
  /// Hands out the same FileDescriptor object on every call. It cannot be null once type
  /// initialization has finished, because the static constructor always assigns it. If that
  /// constructor throws, every access fails with a TypeInitializationException instead.
  /// </summary>
  public static pbr::FileDescriptor Descriptor {
    get { return descriptor; }
  }

  /// <summary>
  /// Written only by the static constructor and never reassigned afterwards, so all readers share a
  /// single instance.
  /// </summary>
  private static pbr::FileDescriptor descriptor;
  /// <summary>
  /// The CLR runs this exactly once, before the first access to any static member. The runtime
  /// serializes that run, so concurrent first callers never see a half-built descriptor.
  /// </summary>
  static EventsReflection() {
    // The descriptor bytes are kept as base64 split into fixed-width chunks, joined back together,
    // then decoded. Editing any chunk by hand corrupts the decode (a FormatException for invalid
    // base64) or the descriptor parse. The bytes must also stay in step with the CLR type list
    // below.
    byte[] descriptorData = System.Convert.FromBase64String(
        string.Concat(
            "CgxldmVudHMucHJvdG8i9QEKFkdhbWVJbnN0YW5jZUNyZWF0ZUluZm8SEgoK",
            "aW5zdGFuY2VJZBgBIAEoBRIQCgh1bmlxdWVJZBgCIAEoCRInCgxpbnN0YW5j",
            "ZVR5cGUYAyABKA4yES5HYW1lSW5zdGFuY2VUeXBlEhcKD2luc3RhbmNlU3Vi",
            "VHlwZRgEIAEoBRIVCg1pbnN0YW5jZUNvdW50GAUgASgFEi8KBGRhdGEYBiAD",
            "KAsyIS5HYW1lSW5zdGFuY2VDcmVhdGVJbmZvLkRhdGFFbnRyeRorCglEYXRh",
            "RW50cnkSCwoDa2V5GAEgASgFEg0KBXZhbHVlGAIgASgMOgI4ASKYAQoWR2Ft",
            "ZUluc3RhbmNlVXBkYXRlSW5mbxISCgppbnN0YW5jZUlkGAEgASgFEgwKBG1h",
            "c2sYAiABKAUSLwoEZGF0YRgDIAMoCzIhLkdhbWVJbnN0YW5jZVVwZGF0ZUlu",
            "Zm8uRGF0YUVudHJ5GisKCURhdGFFbnRyeRILCgNrZXkYASABKAUSDQoFdmFs",
            "dWUYAiABKAw6AjgBIpsBCg1HYW1lRXZlbnRJbmZvEhIKCmluc3RhbmNlSWQY",
            "ASABKAUSIQoJZXZlbnRUeXBlGAIgASgOMg4uR2FtZUV2ZW50VHlwZRImCgRk",
            "YXRhGAMgAygLMhguR2FtZUV2ZW50SW5mby5EYXRhRW50cnkaKwoJRGF0YUVu",
            "dHJ5EgsKA2tleRgBIAEoBRINCgV2YWx1ZRgCIAEoDDoCOAEipQEKDlBsYXll",
            "ckRhdGFJbmZvEg0KBWFjdG9yGAEgASgFEg4KBnVzZXJJZBgCIAEoAxIQCgh1",
            "c2VybmFtZRgDIAEoCRITCgtjaGFyYWN0ZXJJZBgEIAEoBRIMCgRyYW5rGAUg",
            "ASgFEg0KBWxldmVsGAYgASgFEg0KBWl0ZW1zGAcgAygFEhIKCnNraWxsTGV2",
            "ZWwYCCABKAUSDQoFc2xvdHMYCSABKAUiNwoQU2VydmVyVXBkYXRlU29vbhIM",
            "CgR0aW1lGAEgASgFEhUKDXRpbWVSZW1haW5pbmcYAiABKAUiIQofU2VydmVy",
            "QXBwbGljYXRpb25VcGRhdGVSZXF1aXJlZCJMChNTZXJ2ZXJDdXN0b21NZXNz",
            "YWdlEg0KBXRpdGxlGAEgASgJEhMKC2Rlc2NyaXB0aW9uGAIgASgJEhEKCWZv",
            "cmNlUXVpdBgDIAEoCCKTAQoKVXBkYXRlUm9vbRInCgdwbGF5ZXJzGAEgAygL",
            "MhYuVXBkYXRlUm9vbS5QbGF5ZXJEYXRhGlwKClBsYXllckRhdGESDgoGdXNl",
            "cklkGAEgASgDEhMKC2NoYXJhY3RlcklkGAIgASgFEgwKBHJhbmsYAyABKAUS",
            "DQoFbGV2ZWwYBCABKAUSDAoEbmFtZRgFIAEoCSI2CghKb2luUm9vbRINCgV0",
            "b2tlbhgBIAEoCRIOCgZyb29tSWQYAiABKAkSCwoDbWFwGAMgASgFIjYKD0lu",
            "aXRHYW1lTWVzc2FnZRIRCgl0aW1lc3RhbXAYASABKA0SEAoIc2VuZFJhdGUY",
            "AiABKA0iVgoQU3RhcnRHYW1lTWVzc2FnZRIRCgl0aW1lc3RhbXAYASABKA0S",
            "LwoOY3JlYXRlZE9iamVjdHMYAiADKAsyFy5HYW1lSW5zdGFuY2VDcmVhdGVJ",
            "bmZvInEKElVwZGF0ZVN0YXRlTWVzc2FnZRIKCgJpZBgBIAEoDRIvCg51cGRh",
            "dGVkT2JqZWN0cxgCIAMoCzIXLkdhbWVJbnN0YW5jZVVwZGF0ZUluZm8SHgoG",
            "ZXZlbnRzGAMgAygLMg4uR2FtZUV2ZW50SW5mbyLNAQoORW5kR2FtZU1lc3Nh",
            "Z2USCwoDd2luGAEgASgIEikKBXN0YXRzGAIgAygLMhouRW5kR2FtZU1lc3Nh",
            "Z2UuU3RhdHNFbnRyeRIOCgZyZWFzb24YAyABKAUSDAoEdGltZRgEIAEoBRpC",
            "CgpTdGF0c0VudHJ5EgsKA2tleRgBIAEoBRIjCgV2YWx1ZRgCIAEoCzIULkVu",
            "ZEdhbWVNZXNzYWdlLlN0YXQ6AjgBGiEKBFN0YXQSCwoDZXhwGAEgASgFEgwK",
            "BGdvbGQYAiABKAUicgoJTW92ZUlucHV0EhAKCHVwZGF0ZUlkGAEgASgNEiQK",
            "BmJ1ZmZlchgCIAMoCzIULk1vdmVJbnB1dC5Nb3ZlRGVsdGEaLQoJTW92ZURl",
            "bHRhEgoKAmlkGAEgASgFEgkKAXgYAiABKAUSCQoBeRgDIAEoBSJUCg9Vc2VB",
            "YmlsaXR5SW5wdXQSCgoCaWQYASABKA0SEQoJYWJpbGl0eUlkGAIgASgFEhAK",
            "CHRhcmdldElkGAMgASgFEhAKCHNvdXJjZUlkGAQgASgFIkUKEkNhbmNlbEFi",
            "aWxpdHlJbnB1dBIKCgJpZBgBIAEoDRIRCglhYmlsaXR5SWQYAiABKAUSEAoI",
            "dGFyZ2V0SWQYAyABKAUiMgoSSW5zcGVjdFBsYXllcklucHV0EgoKAmlkGAEg",
            "ASgNEhAKCHRhcmdldElkGAIgASgFIh8KDEVtb3Rpb25JbnB1dBIPCgdlbW90",
            "aW9uGAEgASgFKoIBChBHYW1lSW5zdGFuY2VUeXBlEgsKB0RlZmF1bHQQABIK",
            "CgZQbGF5ZXIQARINCglHZW5lcmF0b3IQAhIJCgVDaGVzdBADEggKBERvb3IQ",
            "BBIICgRHYXRlEAUSCAoERXhpdBAGEggKBENhZ2UQBxIICgREcm9wEAgSCQoF",
            "TGV2ZWwQCSqxAQoNR2FtZUV2ZW50VHlwZRIUChBEZWZhdWx0RXZlbnRUeXBl",
            "EAASCwoHQWJpbGl0eRABEg0KCUV4cGxvc2lvbhACEgoKBlNjcmVhbRADEg0K",
            "CUhpdFJlc3VsdBAEEg4KCkRvb3JCcm9rZW4QBRIMCghUZWxlcG9ydBAGEhAK",
            "DEFiaWxpdHlFbmRlZBAHEhYKEkFiaWxpdHlTdGFydEZhaWxlZBAIEgsKB0Vt",
            "b3Rpb24QCSomCgpQbGF5ZXJSb2xlEgwKCFN1cnZpdm9yEAASCgoGTWFuaWFj",
            "EAFiBnByb3RvMw=="));
    // Links the parsed descriptor to the generated classes. FromGeneratedCode pairs each entry
    // with a descriptor type by position. The three enums (GameInstanceType, GameEventType,
    // PlayerRole) and the eighteen top-level messages must therefore appear in the same order as
    // in the serialized data. Each property-name array must likewise follow that message's field
    // order. The empty dependency array means the descriptor imports no other descriptor files. In
    // each message entry, the two nulls after the names mean no oneofs and no nested enums.
    // ServerApplicationUpdateRequired passes null names because it has no fields. A null inside a
    // nested-types array holds the slot of a nested descriptor type that has no generated class,
    // such as a map entry. EndGameMessage, for example, lists { null, Stat }: the first slot has
    // no class of its own, and the second binds EndGameMessage.Types.Stat with fields Exp and
    // Gold. UpdateRoom and MoveInput each bind one real nested class, PlayerData and MoveDelta
    // respectively.
    descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
        new pbr::FileDescriptor[] { },
        new pbr::GeneratedClrTypeInfo(new[] {typeof(global::GameInstanceType), typeof(global::GameEventType), typeof(global::PlayerRole), }, new pbr::GeneratedClrTypeInfo[] {
          new pbr::GeneratedClrTypeInfo(typeof(global::GameInstanceCreateInfo), global::GameInstanceCreateInfo.Parser, new[]{ "InstanceId", "UniqueId", "InstanceType", "InstanceSubType", "InstanceCount", "Data" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
          new pbr::GeneratedClrTypeInfo(typeof(global::GameInstanceUpdateInfo), global::GameInstanceUpdateInfo.Parser, new[]{ "InstanceId", "Mask", "Data" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
          new pbr::GeneratedClrTypeInfo(typeof(global::GameEventInfo), global::GameEventInfo.Parser, new[]{ "InstanceId", "EventType", "Data" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
          new pbr::GeneratedClrTypeInfo(typeof(global::PlayerDataInfo), global::PlayerDataInfo.Parser, new[]{ "Actor", "UserId", "Username", "CharacterId", "Rank", "Level", "Items", "SkillLevel", "Slots" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::ServerUpdateSoon), global::ServerUpdateSoon.Parser, new[]{ "Time", "TimeRemaining" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::ServerApplicationUpdateRequired), global::ServerApplicationUpdateRequired.Parser, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::ServerCustomMessage), global::ServerCustomMessage.Parser, new[]{ "Title", "Description", "ForceQuit" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::UpdateRoom), global::UpdateRoom.Parser, new[]{ "Players" }, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::UpdateRoom.Types.PlayerData), global::UpdateRoom.Types.PlayerData.Parser, new[]{ "UserId", "CharacterId", "Rank", "Level", "Name" }, null, null, null)}),
          new pbr::GeneratedClrTypeInfo(typeof(global::JoinRoom), global::JoinRoom.Parser, new[]{ "Token", "RoomId", "Map" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::InitGameMessage), global::InitGameMessage.Parser, new[]{ "Timestamp", "SendRate" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::StartGameMessage), global::StartGameMessage.Parser, new[]{ "Timestamp", "CreatedObjects" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::UpdateStateMessage), global::UpdateStateMessage.Parser, new[]{ "Id", "UpdatedObjects", "Events" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::EndGameMessage), global::EndGameMessage.Parser, new[]{ "Win", "Stats", "Reason", "Time" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, new pbr::GeneratedClrTypeInfo(typeof(global::EndGameMessage.Types.Stat), global::EndGameMessage.Types.Stat.Parser, new[]{ "Exp", "Gold" }, null, null, null)}),
          new pbr::GeneratedClrTypeInfo(typeof(global::MoveInput), global::MoveInput.Parser, new[]{ "UpdateId", "Buffer" }, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::MoveInput.Types.MoveDelta), global::MoveInput.Types.MoveDelta.Parser, new[]{ "Id", "X", "Y" }, null, null, null)}),
          new pbr::GeneratedClrTypeInfo(typeof(global::UseAbilityInput), global::UseAbilityInput.Parser, new[]{ "Id", "AbilityId", "TargetId", "SourceId" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::CancelAbilityInput), global::CancelAbilityInput.Parser, new[]{ "Id", "AbilityId", "TargetId" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::InspectPlayerInput), global::InspectPlayerInput.Parser, new[]{ "Id", "TargetId" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(global::EmotionInput), global::EmotionInput.Parser, new[]{ "Emotion" }, null, null, null)
        }));
  }
  #endregion
}
#endregion // Designer generated code
