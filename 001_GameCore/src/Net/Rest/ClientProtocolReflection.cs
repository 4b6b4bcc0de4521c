/*
 * Builds the Protobuf file descriptor for the client REST protocol once, when the class is first
 * used, and exposes it through a static property. The static constructor turns an embedded Base64
 * text into the serialized descriptor bytes. It then passes those bytes to
 * FileDescriptor.FromGeneratedCode with a tree of GeneratedClrTypeInfo entries that ties each enum
 * and message in the descriptor to its C# type, parser and property names. The empty dependency
 * array means this descriptor is built without references to other proto files.
 */
using Google.Protobuf;
using Google.Protobuf.Reflection;
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
#region Designer generated code

namespace GameCore.Net.Rest {

  /// <summary>Holder for reflection information generated from clientProtocol.proto</summary>
  public static class ClientProtocolReflection {
    #region Descriptor
    /// <summary>File descriptor for clientProtocol.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // No null check is needed here. C# runs the static constructor before the first access to
      // any static member, so the field is already assigned when this getter runs. If the
      // constructor throws, for example on bad Base64 or a descriptor that fails to build, every
      // later access to this class throws TypeInitializationException instead of returning null.
      get { return descriptor; }
    }
    /// <summary>
    /// Only the static constructor writes this field, and it does so exactly once per application
    /// domain. Nothing in this class changes it afterwards, so every caller of Descriptor receives
    /// the same instance.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The runtime runs this constructor once, under its type-initialization lock, so concurrent
    /// first reads of Descriptor cannot build two descriptors. The order of steps is fixed because
    /// FromGeneratedCode needs the decoded bytes. The type-info tree also reads the static Parser
    /// property of every listed message type, so building this descriptor touches each of those
    /// classes.
    /// </summary>
    static ClientProtocolReflection() {
      // The Base64 text is split into many literals and joined by string.Concat. Only the joined
      // whole is valid Base64; single pieces mean nothing alone. Convert.FromBase64String throws
      // FormatException if the joined text has an invalid character or a bad length. Any hand edit
      // to a piece can therefore break decoding. An edit can also decode cleanly yet produce bytes
      // that no longer match the C# types listed below.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChRjbGllbnRQcm90b2NvbC5wcm90bxIkY29tLnNreXRlYy5nYW1lcy5ob3Jy",
            "b3IucHJvdG8uY2xpZW50ImIKEFJlcXVlc3RDb250YWluZXISDQoFdG9rZW4Y",
            "ASABKAkSDwoHdmVyc2lvbhgCIAEoBRINCgVidWlsZBgDIAEoBRIRCglyZXF1",
            "ZXN0SWQYBCABKA0SDAoEZGF0YRgFIAEoDCLoAQoEQXV0aBo6CgVTdGFydBIN",
            "CgVzdGFydBgBIAEoCBIQCghkZXZpY2VJZBgCIAEoCRIQCghsYW5ndWFnZRgD",
            "IAEoCRpZCgVMb2dpbhINCgVzdGFydBgBIAEoCBIMCgRuYW1lGAIgASgJEhAK",
            "CGRldmljZUlkGAMgASgJEhAKCGdvb2dsZUlkGAQgASgJEg8KB2FwcGxlSWQY",
            "BSABKAkaSQoEU2F2ZRIMCgRuYW1lGAEgASgJEhAKCGRldmljZUlkGAIgASgJ",
            "EhAKCGdvb2dsZUlkGAMgASgJEg8KB2FwcGxlSWQYBCABKAkiLQoETWFpbhIN",
            "CgVzdGFydBgBIAEoCBoWCgVFcnJvchINCgVzdGFydBgBIAEoCCLLAQoEVXNl",
            "choYCghTYXZlTmFtZRIMCgRuYW1lGAEgASgJGkYKCUNoYXJhY3RlchoZCgdM",
            "ZXZlbFVwEg4KBmNoYXJJZBgBIAEoBRoeCgxVcGdyYWRlU2tpbGwSDgoGY2hh",
            "cklkGAEgASgFGmEKCE1vdmVJdGVtEhEKCWNoYXJCZWdpbhgBIAEoBRIRCglz",
            "bG90QmVnaW4YAiABKAUSDwoHY2hhckVuZBgDIAEoBRIPCgdzbG90RW5kGAQg",
            "ASgFEg0KBWNvdW50GAUgASgFIiwKBFNob3AaJAoHQnV5SXRlbRIKCgJpZBgB",
            "IAEoBRINCgVmb3JjZRgCIAEoCCLJAQoHUGF5bWVudBJECgZtYXJrZXQYASAB",
            "KA4yNC5jb20uc2t5dGVjLmdhbWVzLmhvcnJvci5wcm90by5jbGllbnQuUGF5",
            "bWVudC5NYXJrZXQSEQoJcHJvZHVjdElkGAIgASgJEgwKBGJpbGwYAyABKAkS",
            "CwoDc2lnGAQgASgJEhAKCGN1cnJlbmN5GAUgASgJEg0KBXByaWNlGAYgASgJ",
            "IikKBk1hcmtldBIICgRUZXN0EAASCgoGR29vZ2xlEAESCQoFQXBwbGUQAiKB",
            "AgoFQWRtaW4aGQoHTGV2ZWxVcBIOCgZjaGFySWQYASABKAUaHAoKUmVzZXRM",
            "ZXZlbBIOCgZjaGFySWQYASABKAUaGAoGUmFua1VwEg4KBmNoYXJJZBgBIAEo",
            "BRoaCghSYW5rRG93bhIOCgZjaGFySWQYASABKAUaEAoOQ2xlYXJJbnZlbnRv",
            "cnkaHgoMVXBncmFkZVNraWxsEg4KBmNoYXJJZBgBIAEoBRocCgpSZXNldFNr",
            "aWxsEg4KBmNoYXJJZBgBIAEoBRoXCgdBZGRHb2xkEgwKBGdvbGQYASABKAUa",
            "IAoNQ29tcGxldGVRdWVzdBIPCgdxdWVzdElkGAEgASgFItQDCglTdGF0ZU1h",
            "aW4SDQoFZXJyb3IYASABKAUSEAoIZGVzY3JpcHQYAiABKAkSPQoEdXNlchgD",
            "IAEoCzIvLmNvbS5za3l0ZWMuZ2FtZXMuaG9ycm9yLnByb3RvLmNsaWVudC5T",
            "dGF0ZVVzZXISDQoFdG9rZW4YBCABKAkSDAoEdGltZRgFIAEoAxJCCglwYXlS",
            "ZXN1bHQYBiABKAsyLy5jb20uc2t5dGVjLmdhbWVzLmhvcnJvci5wcm90by5j",
            "bGllbnQuUGF5UmVzdWx0EhIKCmxhc3RVcGRhdGUYByABKAMSQwoHdmVyc2lv",
            "bhgIIAEoCzIyLmNvbS5za3l0ZWMuZ2FtZXMuaG9ycm9yLnByb3RvLmNsaWVu",
            "dC5TdGF0ZVZlcnNpb24SQAoGY29uZmlnGAkgASgLMjAuY29tLnNreXRlYy5n",
            "YW1lcy5ob3Jyb3IucHJvdG8uY2xpZW50LkdhbWVDb25maWcSQwoKZ29sZFBy",
            "aWNlcxgKIAMoCzIvLmNvbS5za3l0ZWMuZ2FtZXMuaG9ycm9yLnByb3RvLmNs",
            "aWVudC5TdGF0ZUdvbGQSFQoNbGFzdFJlcXVlc3RJZBgLIAEoBRIPCgdtYXRj",
            "aElkGAwgASgDIsQFCglTdGF0ZVVzZXISCgoCaWQYASABKAMSDAoEZ29sZBgC",
            "IAEoBRJACghjdXJyZW5jeRgDIAEoDjIuLmNvbS5za3l0ZWMuZ2FtZXMuaG9y",
            "cm9yLnByb3RvLmNsaWVudC5DdXJyZW5jeRJZCg1pdGVtc1N1cnZpdm9yGAUg",
            "AygLMkIuY29tLnNreXRlYy5nYW1lcy5ob3Jyb3IucHJvdG8uY2xpZW50LlN0",
            "YXRlVXNlci5JdGVtc1N1cnZpdm9yRW50cnkSVQoLaXRlbXNNYW5pYWMYBiAD",
            "KAsyQC5jb20uc2t5dGVjLmdhbWVzLmhvcnJvci5wcm90by5jbGllbnQuU3Rh",
            "dGVVc2VyLkl0ZW1zTWFuaWFjRW50cnkSUwoKY2hhcmFjdGVycxgHIAMoCzI/",
            "LmNvbS5za3l0ZWMuZ2FtZXMuaG9ycm9yLnByb3RvLmNsaWVudC5TdGF0ZVVz",
            "ZXIuQ2hhcmFjdGVyc0VudHJ5EhEKCWRhaWx5R29sZBgKIAEoBRIMCgRuYW1l",
            "GAwgASgJGmUKEkl0ZW1zU3Vydml2b3JFbnRyeRILCgNrZXkYASABKAUSPgoF",
            "dmFsdWUYAiABKAsyLy5jb20uc2t5dGVjLmdhbWVzLmhvcnJvci5wcm90by5j",
            "bGllbnQuU3RhdGVJdGVtOgI4ARpjChBJdGVtc01hbmlhY0VudHJ5EgsKA2tl",
            "eRgBIAEoBRI+CgV2YWx1ZRgCIAEoCzIvLmNvbS5za3l0ZWMuZ2FtZXMuaG9y",
            "cm9yLnByb3RvLmNsaWVudC5TdGF0ZUl0ZW06AjgBGmcKD0NoYXJhY3RlcnNF",
            "bnRyeRILCgNrZXkYASABKAUSQwoFdmFsdWUYAiABKAsyNC5jb20uc2t5dGVj",
            "LmdhbWVzLmhvcnJvci5wcm90by5jbGllbnQuU3RhdGVDaGFyYWN0ZXI6AjgB",
            "IpgCCg5TdGF0ZUNoYXJhY3RlchIKCgJpZBgBIAEoBRILCgNleHAYAiABKAUS",
            "DQoFbGV2ZWwYAyABKAUSDAoEcmFuaxgEIAEoBRISCgpza2lsbExldmVsGAUg",
            "ASgFEk4KBWl0ZW1zGAYgAygLMj8uY29tLnNreXRlYy5nYW1lcy5ob3Jyb3Iu",
            "cHJvdG8uY2xpZW50LlN0YXRlQ2hhcmFjdGVyLkl0ZW1zRW50cnkSDQoFc2xv",
            "dHMYByABKAUaXQoKSXRlbXNFbnRyeRILCgNrZXkYASABKAUSPgoFdmFsdWUY",
            "AiABKAsyLy5jb20uc2t5dGVjLmdhbWVzLmhvcnJvci5wcm90by5jbGllbnQu",
            "U3RhdGVJdGVtOgI4ASImCglTdGF0ZUl0ZW0SCgoCaWQYASABKAUSDQoFY291",
            "bnQYAiABKAUifwoJUGF5UmVzdWx0EhEKCXBheW1lbnRJZBgBIAEoAxIZChFv",
            "cmlnaW5hbFBheW1lbnRJZBgCIAEoCRIPCgdzdWNjZXNzGAMgASgIEg0KBWVy",
            "cm9yGAQgASgJEhEKCXByb2Nlc3NlZBgFIAEoCBIRCglwcm9kdWN0SWQYBiAB",
            "KAkihQEKCVN0YXRlR29sZBIKCgJpZBgBIAEoCRIMCgRnb2xkGAIgASgFEg0K",
            "BWJvbnVzGAMgASgFEg0KBXByaWNlGAQgASgCEkAKCGN1cnJlbmN5GAUgASgO",
            "Mi4uY29tLnNreXRlYy5nYW1lcy5ob3Jyb3IucHJvdG8uY2xpZW50LkN1cnJl",
            "bmN5Ih8KDFN0YXRlVmVyc2lvbhIPCgd2ZXJzaW9uGAEgASgFIosgCgpHYW1l",
            "Q29uZmlnEkwKBmxldmVscxgBIAMoCzI8LmNvbS5za3l0ZWMuZ2FtZXMuaG9y",
            "cm9yLnByb3RvLmNsaWVudC5HYW1lQ29uZmlnLkxldmVsc0VudHJ5EkoKBWl0",
            "ZW1zGAMgAygLMjsuY29tLnNreXRlYy5nYW1lcy5ob3Jyb3IucHJvdG8uY2xp",
            "ZW50LkdhbWVDb25maWcuSXRlbXNFbnRyeRJSCglhYmlsaXRpZXMYBCADKAsy",
            "Py5jb20uc2t5dGVjLmdhbWVzLmhvcnJvci5wcm90by5jbGllbnQuR2FtZUNv",
            "bmZpZy5BYmlsaXRpZXNFbnRyeRJUCgpjaGFyYWN0ZXJzGAUgAygLMkAuY29t",
            "LnNreXRlYy5nYW1lcy5ob3Jyb3IucHJvdG8uY2xpZW50LkdhbWVDb25maWcu",
            "Q2hhcmFjdGVyc0VudHJ5EkgKBG1hcHMYBiADKAsyOi5jb20uc2t5dGVjLmdh",
            "bWVzLmhvcnJvci5wcm90by5jbGllbnQuR2FtZUNvbmZpZy5NYXBzRW50cnkS",
            "UgoJc2hvcEl0ZW1zGAggAygLMj8uY29tLnNreXRlYy5nYW1lcy5ob3Jyb3Iu",
            "cHJvdG8uY2xpZW50LkdhbWVDb25maWcuU2hvcEl0ZW1zRW50cnkSUAoIc3Rh",
            "dHNFeHAYCSADKAsyPi5jb20uc2t5dGVjLmdhbWVzLmhvcnJvci5wcm90by5j",
            "bGllbnQuR2FtZUNvbmZpZy5TdGF0c0V4cEVudHJ5EmYKE2NoYXJhY3RlckF0",
            "dHJpYnV0ZXMYCiADKAsySS5jb20uc2t5dGVjLmdhbWVzLmhvcnJvci5wcm90",
            "by5jbGllbnQuR2FtZUNvbmZpZy5DaGFyYWN0ZXJBdHRyaWJ1dGVzRW50cnkS",
            "ZgoTY2hhcmFjdGVyUHJvcGVydGllcxgLIAMoCzJJLmNvbS5za3l0ZWMuZ2Ft",
            "ZXMuaG9ycm9yLnByb3RvLmNsaWVudC5HYW1lQ29uZmlnLkNoYXJhY3RlclBy",
            "b3BlcnRpZXNFbnRyeRplCgtMZXZlbHNFbnRyeRILCgNrZXkYASABKAUSRQoF",
            "dmFsdWUYAiABKAsyNi5jb20uc2t5dGVjLmdhbWVzLmhvcnJvci5wcm90by5j",
            "bGllbnQuR2FtZUNvbmZpZy5MZXZlbDoCOAEaYwoKSXRlbXNFbnRyeRILCgNr",
            "ZXkYASABKAUSRAoFdmFsdWUYAiABKAsyNS5jb20uc2t5dGVjLmdhbWVzLmhv",
            "cnJvci5wcm90by5jbGllbnQuR2FtZUNvbmZpZy5JdGVtOgI4ARpqCg5BYmls",
            "aXRpZXNFbnRyeRILCgNrZXkYASABKAUSRwoFdmFsdWUYAiABKAsyOC5jb20u",
            "c2t5dGVjLmdhbWVzLmhvcnJvci5wcm90by5jbGllbnQuR2FtZUNvbmZpZy5B",
            "YmlsaXR5OgI4ARptCg9DaGFyYWN0ZXJzRW50cnkSCwoDa2V5GAEgASgFEkkK",
            "BXZhbHVlGAIgASgLMjouY29tLnNreXRlYy5nYW1lcy5ob3Jyb3IucHJvdG8u",
            "Y2xpZW50LkdhbWVDb25maWcuQ2hhcmFjdGVyOgI4ARphCglNYXBzRW50cnkS",
            "CwoDa2V5GAEgASgFEkMKBXZhbHVlGAIgASgLMjQuY29tLnNreXRlYy5nYW1l",
            "cy5ob3Jyb3IucHJvdG8uY2xpZW50LkdhbWVDb25maWcuTWFwOgI4ARprCg5T",
            "aG9wSXRlbXNFbnRyeRILCgNrZXkYASABKAUSSAoFdmFsdWUYAiABKAsyOS5j",
            "b20uc2t5dGVjLmdhbWVzLmhvcnJvci5wcm90by5jbGllbnQuR2FtZUNvbmZp",
            "Zy5TaG9wSXRlbToCOAEaaQoNU3RhdHNFeHBFbnRyeRILCgNrZXkYASABKAUS",
            "RwoFdmFsdWUYAiABKAsyOC5jb20uc2t5dGVjLmdhbWVzLmhvcnJvci5wcm90",
            "by5jbGllbnQuR2FtZUNvbmZpZy5TdGF0RXhwOgI4ARp/ChhDaGFyYWN0ZXJB",
            "dHRyaWJ1dGVzRW50cnkSCwoDa2V5GAEgASgFElIKBXZhbHVlGAIgASgLMkMu",
            "Y29tLnNreXRlYy5nYW1lcy5ob3Jyb3IucHJvdG8uY2xpZW50LkdhbWVDb25m",
            "aWcuQ2hhcmFjdGVyQXR0cmlidXRlOgI4ARp+ChhDaGFyYWN0ZXJQcm9wZXJ0",
            "aWVzRW50cnkSCwoDa2V5GAEgASgFElEKBXZhbHVlGAIgASgLMkIuY29tLnNr",
            "eXRlYy5nYW1lcy5ob3Jyb3IucHJvdG8uY2xpZW50LkdhbWVDb25maWcuQ2hh",
            "cmFjdGVyUHJvcGVydHk6AjgBGiMKBUxldmVsEgsKA2V4cBgBIAEoBRINCgVw",
            "cmljZRgCIAEoBRrpAQoESXRlbRIMCgRuYW1lGAEgASgJEg0KBXRpdGxlGAIg",
            "ASgJEg0KBWxldmVsGAMgASgFEhMKC2Rlc2NyaXB0aW9uGAQgASgJEhoKEmRl",
            "c2NyaXB0aW9uVG9vbHRpcBgFIAEoCRISCgpwYXJhbWV0ZXJzGAYgASgJEhAK",
            "CGNvb2xkb3duGAcgASgFEhAKCGR1cmF0aW9uGAggASgCEkwKBHJvbGUYCSAB",
            "KA4yPi5jb20uc2t5dGVjLmdhbWVzLmhvcnJvci5wcm90by5jbGllbnQuR2Ft",
            "ZUNvbmZpZy5DaGFyYWN0ZXJSb2xlGogBCgdBYmlsaXR5EgwKBG5hbWUYASAB",
            "KAkSDQoFdGl0bGUYAiABKAkSEgoKcGFyYW1ldGVycxgDIAEoCRJMCgRyb2xl",
            "GAQgASgOMj4uY29tLnNreXRlYy5nYW1lcy5ob3Jyb3IucHJvdG8uY2xpZW50",
            "LkdhbWVDb25maWcuQ2hhcmFjdGVyUm9sZRo2CgNNYXASDAoEbmFtZRgBIAEo",
            "CRINCgV0aXRsZRgCIAEoCRISCgpzaG9ydFRpdGxlGAMgASgJGogICglDaGFy",
            "YWN0ZXISDAoEbmFtZRgBIAEoCRJMCgRyb2xlGAIgASgOMj4uY29tLnNreXRl",
            "Yy5nYW1lcy5ob3Jyb3IucHJvdG8uY2xpZW50LkdhbWVDb25maWcuQ2hhcmFj",
            "dGVyUm9sZRIOCgZwcmVmYWIYAyABKAkSaAoPYmFzaWNQcm9wZXJ0aWVzGAUg",
            "AygLMk8uY29tLnNreXRlYy5nYW1lcy5ob3Jyb3IucHJvdG8uY2xpZW50Lkdh",
            "bWVDb25maWcuQ2hhcmFjdGVyLkJhc2ljUHJvcGVydGllc0VudHJ5ElYKBmxl",
            "dmVscxgGIAMoCzJGLmNvbS5za3l0ZWMuZ2FtZXMuaG9ycm9yLnByb3RvLmNs",
            "aWVudC5HYW1lQ29uZmlnLkNoYXJhY3Rlci5MZXZlbHNFbnRyeRJWCgZza2ls",
            "bHMYByADKAsyRi5jb20uc2t5dGVjLmdhbWVzLmhvcnJvci5wcm90by5jbGll",
            "bnQuR2FtZUNvbmZpZy5DaGFyYWN0ZXIuU2tpbGxzRW50cnkaNgoUQmFzaWNQ",
            "cm9wZXJ0aWVzRW50cnkSCwoDa2V5GAEgASgFEg0KBXZhbHVlGAIgASgCOgI4",
            "ARp4CgtMZXZlbHNFbnRyeRILCgNrZXkYASABKAUSWAoFdmFsdWUYAiABKAsy",
            "SS5jb20uc2t5dGVjLmdhbWVzLmhvcnJvci5wcm90by5jbGllbnQuR2FtZUNv",
            "bmZpZy5DaGFyYWN0ZXIuQ2hhcmFjdGVyTGV2ZWw6AjgBGngKC1NraWxsc0Vu",
            "dHJ5EgsKA2tleRgBIAEoBRJYCgV2YWx1ZRgCIAEoCzJJLmNvbS5za3l0ZWMu",
            "Z2FtZXMuaG9ycm9yLnByb3RvLmNsaWVudC5HYW1lQ29uZmlnLkNoYXJhY3Rl",
            "ci5DaGFyYWN0ZXJTa2lsbDoCOAEasgEKDkNoYXJhY3RlckxldmVsEm0KCmF0",
            "dHJpYnV0ZXMYASADKAsyWS5jb20uc2t5dGVjLmdhbWVzLmhvcnJvci5wcm90",
            "by5jbGllbnQuR2FtZUNvbmZpZy5DaGFyYWN0ZXIuQ2hhcmFjdGVyTGV2ZWwu",
            "QXR0cmlidXRlc0VudHJ5GjEKD0F0dHJpYnV0ZXNFbnRyeRILCgNrZXkYASAB",
            "KAUSDQoFdmFsdWUYAiABKAU6AjgBGpMBCg5DaGFyYWN0ZXJTa2lsbBIRCglj",
            "aGFyTGV2ZWwYASABKAUSDQoFcHJpY2UYAiABKAUSDQoFZ3JvdXAYAyABKAUS",
            "DAoEdHlwZRgEIAEoBRIPCgdzdWJUeXBlGAUgASgJEg0KBXZhbHVlGAYgASgC",
            "Eg0KBXRpdGxlGAcgASgJEhMKC2Rlc2NyaXB0aW9uGAggASgJGn8KEkNoYXJh",
            "Y3RlckF0dHJpYnV0ZRIMCgRuYW1lGAEgASgJEkwKBHJvbGUYAiABKA4yPi5j",
            "b20uc2t5dGVjLmdhbWVzLmhvcnJvci5wcm90by5jbGllbnQuR2FtZUNvbmZp",
            "Zy5DaGFyYWN0ZXJSb2xlEg0KBXRpdGxlGAMgASgJGsgBChFDaGFyYWN0ZXJQ",
            "cm9wZXJ0eRIMCgRuYW1lGAEgASgJEkwKBHJvbGUYAiABKA4yPi5jb20uc2t5",
            "dGVjLmdhbWVzLmhvcnJvci5wcm90by5jbGllbnQuR2FtZUNvbmZpZy5DaGFy",
            "YWN0ZXJSb2xlEhEKCWF0dHJpYnV0ZRgDIAEoBRIbChNhdHRyaWJ1dGVNdWx0",
            "aXBsaWVyGAQgASgCEg0KBXRvdGFsGAUgASgFEgsKA21pbhgGIAEoAhILCgNt",
            "YXgYByABKAIapQIKBlJld2FyZBJQCgR0eXBlGAEgASgOMkIuY29tLnNreXRl",
            "Yy5nYW1lcy5ob3Jyb3IucHJvdG8uY2xpZW50LkdhbWVDb25maWcuUmV3YXJk",
            "LlJld2FyZFR5cGUSDgoGYW1vdW50GAIgASgFEhAKCGN1c3RvbUlkGAMgASgF",
            "IqYBCgpSZXdhcmRUeXBlEgsKB0RlZmF1bHQQABINCglDaGFyYWN0ZXIQARIH",
            "CgNFeHAQAhIICgRHb2xkEAMSCAoESXRlbRAEEgkKBUxldmVsEAUSBwoDTWFw",
            "EAcSCQoFQ2hlc3QQCBIOCgpGcmllbmRNb2RlEAkSCQoFQ2xhbnMQChIICgRS",
            "YWlkEAsSCwoHQ2hhcHRlchAMEg4KClF1ZXN0U3RhcnMQDRpjCghTaG9wSXRl",
            "bRJICgdyZXdhcmRzGAEgAygLMjcuY29tLnNreXRlYy5nYW1lcy5ob3Jyb3Iu",
            "cHJvdG8uY2xpZW50LkdhbWVDb25maWcuUmV3YXJkEg0KBXByaWNlGAIgASgF",
            "GjMKB1N0YXRFeHASCwoDZXhwGAEgASgFEgwKBGdvbGQYAiABKAUSDQoFbGlt",
            "aXQYAyABKAUiKQoNQ2hhcmFjdGVyUm9sZRIMCghTdXJ2aXZvchAAEgoKBk1h",
            "bmlhYxABKiUKCEN1cnJlbmN5EgcKA1JVQhAAEgcKA1VTRBABEgcKA0VVUhAC",
            "QhSqAhFHYW1lQ29yZS5OZXQuUmVzdGIGcHJvdG8z"));
      // The first argument to GeneratedClrTypeInfo lists the top-level enums, here only Currency.
      // Next comes one entry per top-level message, in the order the messages appear in the
      // descriptor. Each entry gives the C# type, its parser, property names in field order, oneof
      // names, nested enum types and nested message entries. For example, Payment lists six
      // properties and one nested enum, Market. Auth lists no properties and three nested
      // messages. A null slot in a nested list marks a nested type with no C# class of its own,
      // which protobuf uses for map entry types. Auth's Start field is named Start_, because C#
      // forbids a member named like its enclosing type.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::GameCore.Net.Rest.Currency), }, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.RequestContainer), global::GameCore.Net.Rest.RequestContainer.Parser, new[]{ "Token", "Version", "Build", "RequestId", "Data" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Auth), global::GameCore.Net.Rest.Auth.Parser, null, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Auth.Types.Start), global::GameCore.Net.Rest.Auth.Types.Start.Parser, new[]{ "Start_", "DeviceId", "Language" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Auth.Types.Login), global::GameCore.Net.Rest.Auth.Types.Login.Parser, new[]{ "Start", "Name", "DeviceId", "GoogleId", "AppleId" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Auth.Types.Save), global::GameCore.Net.Rest.Auth.Types.Save.Parser, new[]{ "Name", "DeviceId", "GoogleId", "AppleId" }, null, null, null)}),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Main), global::GameCore.Net.Rest.Main.Parser, new[]{ "Start" }, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Main.Types.Error), global::GameCore.Net.Rest.Main.Types.Error.Parser, new[]{ "Start" }, null, null, null)}),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.User), global::GameCore.Net.Rest.User.Parser, null, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.User.Types.SaveName), global::GameCore.Net.Rest.User.Types.SaveName.Parser, new[]{ "Name" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.User.Types.Character), global::GameCore.Net.Rest.User.Types.Character.Parser, null, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.User.Types.Character.Types.LevelUp), global::GameCore.Net.Rest.User.Types.Character.Types.LevelUp.Parser, new[]{ "CharId" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.User.Types.Character.Types.UpgradeSkill), global::GameCore.Net.Rest.User.Types.Character.Types.UpgradeSkill.Parser, new[]{ "CharId" }, null, null, null)}),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.User.Types.MoveItem), global::GameCore.Net.Rest.User.Types.MoveItem.Parser, new[]{ "CharBegin", "SlotBegin", "CharEnd", "SlotEnd", "Count" }, null, null, null)}),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Shop), global::GameCore.Net.Rest.Shop.Parser, null, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Shop.Types.BuyItem), global::GameCore.Net.Rest.Shop.Types.BuyItem.Parser, new[]{ "Id", "Force" }, null, null, null)}),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Payment), global::GameCore.Net.Rest.Payment.Parser, new[]{ "Market", "ProductId", "Bill", "Sig", "Currency", "Price" }, null, new[]{ typeof(global::GameCore.Net.Rest.Payment.Types.Market) }, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Admin), global::GameCore.Net.Rest.Admin.Parser, null, null, null, new pbr::GeneratedClrTypeInfo[] { new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Admin.Types.LevelUp), global::GameCore.Net.Rest.Admin.Types.LevelUp.Parser, new[]{ "CharId" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Admin.Types.ResetLevel), global::GameCore.Net.Rest.Admin.Types.ResetLevel.Parser, new[]{ "CharId" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Admin.Types.RankUp), global::GameCore.Net.Rest.Admin.Types.RankUp.Parser, new[]{ "CharId" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Admin.Types.RankDown), global::GameCore.Net.Rest.Admin.Types.RankDown.Parser, new[]{ "CharId" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Admin.Types.ClearInventory), global::GameCore.Net.Rest.Admin.Types.ClearInventory.Parser, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Admin.Types.UpgradeSkill), global::GameCore.Net.Rest.Admin.Types.UpgradeSkill.Parser, new[]{ "CharId" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Admin.Types.ResetSkill), global::GameCore.Net.Rest.Admin.Types.ResetSkill.Parser, new[]{ "CharId" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Admin.Types.AddGold), global::GameCore.Net.Rest.Admin.Types.AddGold.Parser, new[]{ "Gold" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.Admin.Types.CompleteQuest), global::GameCore.Net.Rest.Admin.Types.CompleteQuest.Parser, new[]{ "QuestId" }, null, null, null)}),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.StateMain), global::GameCore.Net.Rest.StateMain.Parser, new[]{ "Error", "Descript", "User", "Token", "Time", "PayResult", "LastUpdate", "Version", "Config", "GoldPrices", "LastRequestId", "MatchId" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.StateUser), global::GameCore.Net.Rest.StateUser.Parser, new[]{ "Id", "Gold", "Currency", "ItemsSurvivor", "ItemsManiac", "Characters", "DailyGold", "Name" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, null, null}),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.StateCharacter), global::GameCore.Net.Rest.StateCharacter.Parser, new[]{ "Id", "Exp", "Level", "Rank", "SkillLevel", "Items", "Slots" }, null, null, new pbr::GeneratedClrTypeInfo[] { null}),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.StateItem), global::GameCore.Net.Rest.StateItem.Parser, new[]{ "Id", "Count" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.PayResult), global::GameCore.Net.Rest.PayResult.Parser, new[]{ "PaymentId", "OriginalPaymentId", "Success", "Error", "Processed", "ProductId" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.StateGold), global::GameCore.Net.Rest.StateGold.Parser, new[]{ "Id", "Gold", "Bonus", "Price", "Currency" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.StateVersion), global::GameCore.Net.Rest.StateVersion.Parser, new[]{ "Version" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.GameConfig), global::GameCore.Net.Rest.GameConfig.Parser, new[]{ "Levels", "Items", "Abilities", "Characters", "Maps", "ShopItems", "StatsExp", "CharacterAttributes", "CharacterProperties" }, null, new[]{ typeof(global::GameCore.Net.Rest.GameConfig.Types.CharacterRole) }, new pbr::GeneratedClrTypeInfo[] { null, null, null, null, null, null, null, null, null, new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.GameConfig.Types.Level), global::GameCore.Net.Rest.GameConfig.Types.Level.Parser, new[]{ "Exp", "Price" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.GameConfig.Types.Item), global::GameCore.Net.Rest.GameConfig.Types.Item.Parser, new[]{ "Name", "Title", "Level", "Description", "DescriptionTooltip", "Parameters", "Cooldown", "Duration", "Role" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.GameConfig.Types.Ability), global::GameCore.Net.Rest.GameConfig.Types.Ability.Parser, new[]{ "Name", "Title", "Parameters", "Role" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.GameConfig.Types.Map), global::GameCore.Net.Rest.GameConfig.Types.Map.Parser, new[]{ "Name", "Title", "ShortTitle" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.GameConfig.Types.Character), global::GameCore.Net.Rest.GameConfig.Types.Character.Parser, new[]{ "Name", "Role", "Prefab", "BasicProperties", "Levels", "Skills" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, null, null, new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.GameConfig.Types.Character.Types.CharacterLevel), global::GameCore.Net.Rest.GameConfig.Types.Character.Types.CharacterLevel.Parser, new[]{ "Attributes" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.GameConfig.Types.Character.Types.CharacterSkill), global::GameCore.Net.Rest.GameConfig.Types.Character.Types.CharacterSkill.Parser, new[]{ "CharLevel", "Price", "Group", "Type", "SubType", "Value", "Title", "Description" }, null, null, null)}),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.GameConfig.Types.CharacterAttribute), global::GameCore.Net.Rest.GameConfig.Types.CharacterAttribute.Parser, new[]{ "Name", "Role", "Title" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.GameConfig.Types.CharacterProperty), global::GameCore.Net.Rest.GameConfig.Types.CharacterProperty.Parser, new[]{ "Name", "Role", "Attribute", "AttributeMultiplier", "Total", "Min", "Max" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.GameConfig.Types.Reward), global::GameCore.Net.Rest.GameConfig.Types.Reward.Parser, new[]{ "Type", "Amount", "CustomId" }, null, new[]{ typeof(global::GameCore.Net.Rest.GameConfig.Types.Reward.Types.RewardType) }, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.GameConfig.Types.ShopItem), global::GameCore.Net.Rest.GameConfig.Types.ShopItem.Parser, new[]{ "Rewards", "Price" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GameCore.Net.Rest.GameConfig.Types.StatExp), global::GameCore.Net.Rest.GameConfig.Types.StatExp.Parser, new[]{ "Exp", "Gold", "Limit" }, null, null, null)})
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
