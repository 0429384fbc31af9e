#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;

namespace CynoRo.AdminService.Grpc {
  /// <summary>Holder for reflection information generated from nvidia.proto</summary>
  public static class NvidiaReflection {
    #region Descriptor
    /// <summary>File descriptor for nvidia.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    static NvidiaReflection() {
      // The serialized descriptor of nvidia.proto; it must stay in step with the message classes
      // and the type list below, or building the descriptor fails when the type first loads.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CgxudmlkaWEucHJvdG8SEHBpeGVyYS5odWIuYWRtaW4aG2dvb2dsZS9wcm90",
            "b2J1Zi9lbXB0eS5wcm90byKJAQoKRWRpZFRpbWluZxIZChFob3Jpem9udGFs",
            "X2FjdGl2ZRgBIAEoDRIXCg92ZXJ0aWNhbF9hY3RpdmUYAiABKA0SFwoPcGl4",
            "ZWxfY2xvY2tfbWh6GAMgASgBEhUKDWlzX2ludGVybGFjZWQYBCABKAgSFwoP",
            "cmVmcmVzaF9yYXRlX2h6GAUgASgBInEKC0Rpc3BsYXlNb2RlEhkKEWhvcml6",
            "b250YWxfYWN0aXZlGAEgASgNEhcKD3ZlcnRpY2FsX2FjdGl2ZRgCIAEoDRIV",
            "Cg1pc19pbnRlcmxhY2VkGAMgASgIEhcKD3JlZnJlc2hfcmF0ZV9oehgEIAEo",
            "ASLUAgoMRWRpZE1ldGFkYXRhEhkKEW1hbnVmYWN0dXJlcl9jb2RlGAEgASgJ",
            "EhcKD21hbnVmYWN0dXJlcl9pZBgCIAEoBRIUCgxwcm9kdWN0X2NvZGUYAyAB",
            "KAUSFQoNc2VyaWFsX251bWJlchgEIAEoDRIYChBtYW51ZmFjdHVyZV93ZWVr",
            "GAUgASgFEhgKEG1hbnVmYWN0dXJlX3llYXIYBiABKAUSFAoMZWRpZF92ZXJz",
            "aW9uGAcgASgJEhcKD2V4dGVuc2lvbl9jb3VudBgIIAEoBRIaChJpc19kaWdp",
            "dGFsX2Rpc3BsYXkYCSABKAgSFAoMbW9uaXRvcl9uYW1lGAogASgJEhYKDm1v",
            "bml0b3Jfc2VyaWFsGAsgASgJEjYKEHByZWZlcnJlZF90aW1pbmcYDCABKAsy",
            "HC5waXhlcmEuaHViLmFkbWluLkVkaWRUaW1pbmci5QEKFkRpc3BsYXlDb25u",
            "ZWN0aW9uU3RhdGUSFAoMaXNfY29ubmVjdGVkGAEgASgIEhQKDGlzX2F2YWls",
            "YWJsZRgCIAEoCBIfChdpc19waHlzaWNhbGx5X2Nvbm5lY3RlZBgDIAEoCBIV",
            "Cg1pc19vc192aXNpYmxlGAQgASgIEhwKFGlzX211bHRpX3N0cmVhbV9yb290",
            "GAUgASgIEjUKC2VkaWRfc291cmNlGAYgASgOMiAucGl4ZXJhLmh1Yi5hZG1p",
            "bi5FZGlkU291cmNlVHlwZRISCgppc19wcmltYXJ5GAcgASgIIpMDCgtEaXNw",
            "bGF5RWRpZBISCgpkaXNwbGF5X2lkGAEgASgJEhQKDGRpc3BsYXlfbmFtZRgC",
            "IAEoCRIeChZjb25uZWN0aW9uX2Rlc2NyaXB0aW9uGAMgASgJEjwKCmNvbm5l",
            "Y3Rpb24YBCABKAsyKC5waXhlcmEuaHViLmFkbWluLkRpc3BsYXlDb25uZWN0",
            "aW9uU3RhdGUSEAoIcmF3X2VkaWQYBSABKAwSMAoIbWV0YWRhdGEYBiABKAsy",
            "Hi5waXhlcmEuaHViLmFkbWluLkVkaWRNZXRhZGF0YRIZChFpc19lZGlkX3N1",
            "cHBvcnRlZBgHIAEoCBI0Cg5jdXJyZW50X3RpbWluZxgIIAEoCzIcLnBpeGVy",
            "YS5odWIuYWRtaW4uRWRpZFRpbWluZxI2Cg9hdmFpbGFibGVfbW9kZXMYCSAD",
            "KAsyHS5waXhlcmEuaHViLmFkbWluLkRpc3BsYXlNb2RlEhYKDmRyaXZlcl92",
            "ZXJzaW9uGAogASgJEhcKD21vc2FpY19ncm91cF9pZBgLIAEoCSJHChRMaXN0",
            "RGlzcGxheXNSZXNwb25zZRIvCghkaXNwbGF5cxgBIAMoCzIdLnBpeGVyYS5o",
            "dWIuYWRtaW4uRGlzcGxheUVkaWQifAoQQXBwbHlFZGlkUmVxdWVzdBIUCgpk",
            "aXNwbGF5X2lkGAEgASgJSAASFgoMYWxsX2Rpc3BsYXlzGAQgASgISAASEwoJ",
            "ZWRpZF9maWxlGAIgASgMSAESEwoJZWRpZF90ZXh0GAMgASgJSAFCCAoGdGFy",
            "Z2V0QgYKBGVkaWQiNQoRQXBwbHlFZGlkUmVzcG9uc2USDwoHc3VjY2VzcxgB",
            "IAEoCBIPCgdtZXNzYWdlGAIgASgJIksKEVVubG9hZEVkaWRSZXF1ZXN0EhQK",
            "CmRpc3BsYXlfaWQYASABKAlIABIWCgxhbGxfZGlzcGxheXMYAiABKAhIAEII",
            "CgZ0YXJnZXQiNgoSVW5sb2FkRWRpZFJlc3BvbnNlEg8KB3N1Y2Nlc3MYASAB",
            "KAgSDwoHbWVzc2FnZRgCIAEoCSItChZSZWdpc3Rlck1hbmFnZXJSZXF1ZXN0",
            "EhMKC21hbmFnZXJfcGlkGAEgASgFIicKEUV4cG9ydEVkaWRSZXF1ZXN0EhIK",
            "CmRpc3BsYXlfaWQYASABKAkiUAoSRXhwb3J0RWRpZFJlc3BvbnNlEhIKCmRp",
            "c3BsYXlfaWQYASABKAkSFAoMZGlzcGxheV9uYW1lGAIgASgJEhAKCHJhd19l",
            "ZGlkGAMgASgMIo8BChVTZXREaXNwbGF5TW9kZVJlcXVlc3QSEgoKZGlzcGxh",
            "eV9pZBgBIAEoCRIZChFob3Jpem9udGFsX2FjdGl2ZRgCIAEoDRIXCg92ZXJ0",
            "aWNhbF9hY3RpdmUYAyABKA0SFQoNaXNfaW50ZXJsYWNlZBgEIAEoCBIXCg9y",
            "ZWZyZXNoX3JhdGVfaHoYBSABKAEiOgoWU2V0RGlzcGxheU1vZGVSZXNwb25z",
            "ZRIPCgdzdWNjZXNzGAEgASgIEg8KB21lc3NhZ2UYAiABKAkiRQohUmVzZXRE",
            "aXNwbGF5Q29uZmlndXJhdGlvblJlc3BvbnNlEg8KB3N1Y2Nlc3MYASABKAgS",
            "DwoHbWVzc2FnZRgCIAEoCSpuCg5FZGlkU291cmNlVHlwZRIXChNFRElEX1NP",
            "VVJDRV9VTktOT1dOEAASGAoURURJRF9TT1VSQ0VfSEFSRFdBUkUQARIUChBF",
            "RElEX1NPVVJDRV9GSUxFEAISEwoPRURJRF9TT1VSQ0VfSU5GEAMymwUKDU52",
            "aWRpYVNlcnZpY2USTgoMTGlzdERpc3BsYXlzEhYuZ29vZ2xlLnByb3RvYnVm",
            "LkVtcHR5GiYucGl4ZXJhLmh1Yi5hZG1pbi5MaXN0RGlzcGxheXNSZXNwb25z",
            "ZRJcChFBcHBseUVkaWRPdmVycmlkZRIiLnBpeGVyYS5odWIuYWRtaW4uQXBw",
            "bHlFZGlkUmVxdWVzdBojLnBpeGVyYS5odWIuYWRtaW4uQXBwbHlFZGlkUmVz",
            "cG9uc2USXwoSVW5sb2FkRWRpZE92ZXJyaWRlEiMucGl4ZXJhLmh1Yi5hZG1p",
            "bi5VbmxvYWRFZGlkUmVxdWVzdBokLnBpeGVyYS5odWIuYWRtaW4uVW5sb2Fk",
            "RWRpZFJlc3BvbnNlElMKD1JlZ2lzdGVyTWFuYWdlchIoLnBpeGVyYS5odWIu",
            "YWRtaW4uUmVnaXN0ZXJNYW5hZ2VyUmVxdWVzdBoWLmdvb2dsZS5wcm90b2J1",
            "Zi5FbXB0eRJXCgpFeHBvcnRFZGlkEiMucGl4ZXJhLmh1Yi5hZG1pbi5FeHBv",
            "cnRFZGlkUmVxdWVzdBokLnBpeGVyYS5odWIuYWRtaW4uRXhwb3J0RWRpZFJl",
            "c3BvbnNlEmMKDlNldERpc3BsYXlNb2RlEicucGl4ZXJhLmh1Yi5hZG1pbi5T",
            "ZXREaXNwbGF5TW9kZVJlcXVlc3QaKC5waXhlcmEuaHViLmFkbWluLlNldERp",
            "c3BsYXlNb2RlUmVzcG9uc2USaAoZUmVzZXREaXNwbGF5Q29uZmlndXJhdGlv",
            "bhIWLmdvb2dsZS5wcm90b2J1Zi5FbXB0eRozLnBpeGVyYS5odWIuYWRtaW4u",
            "UmVzZXREaXNwbGF5Q29uZmlndXJhdGlvblJlc3BvbnNlQh6qAhtQaXhlcmFI",
            "dWIuQWRtaW5TZXJ2aWNlLkdycGNiBnByb3RvMw=="));
      // The types are listed in declaration order with their property names, and for the requests
      // with oneofs, the oneof names as well; FromGeneratedCode binds them by position.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.EmptyReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::CynoRo.AdminService.Grpc.EdidSourceType), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::CynoRo.AdminService.Grpc.EdidTiming), global::CynoRo.AdminService.Grpc.EdidTiming.Parser, new[]{ "HorizontalActive", "VerticalActive", "PixelClockMhz", "IsInterlaced", "RefreshRateHz" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CynoRo.AdminService.Grpc.DisplayMode), global::CynoRo.AdminService.Grpc.DisplayMode.Parser, new[]{ "HorizontalActive", "VerticalActive", "IsInterlaced", "RefreshRateHz" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CynoRo.AdminService.Grpc.EdidMetadata), global::CynoRo.AdminService.Grpc.EdidMetadata.Parser, new[]{ "ManufacturerCode", "ManufacturerId", "ProductCode", "SerialNumber", "ManufactureWeek", "ManufactureYear", "EdidVersion", "ExtensionCount", "IsDigitalDisplay", "MonitorName", "MonitorSerial", "PreferredTiming" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CynoRo.AdminService.Grpc.DisplayConnectionState), global::CynoRo.AdminService.Grpc.DisplayConnectionState.Parser, new[]{ "IsConnected", "IsAvailable", "IsPhysicallyConnected", "IsOsVisible", "IsMultiStreamRoot", "EdidSource", "IsPrimary" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CynoRo.AdminService.Grpc.DisplayEdid), global::CynoRo.AdminService.Grpc.DisplayEdid.Parser, new[]{ "DisplayId", "DisplayName", "ConnectionDescription", "Connection", "RawEdid", "Metadata", "IsEdidSupported", "CurrentTiming", "AvailableModes", "DriverVersion", "MosaicGroupId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CynoRo.AdminService.Grpc.ListDisplaysResponse), global::CynoRo.AdminService.Grpc.ListDisplaysResponse.Parser, new[]{ "Displays" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CynoRo.AdminService.Grpc.ApplyEdidRequest), global::CynoRo.AdminService.Grpc.ApplyEdidRequest.Parser, new[]{ "DisplayId", "AllDisplays", "EdidFile", "EdidText" }, new[]{ "Target", "Edid" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CynoRo.AdminService.Grpc.ApplyEdidResponse), global::CynoRo.AdminService.Grpc.ApplyEdidResponse.Parser, new[]{ "Success", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CynoRo.AdminService.Grpc.UnloadEdidRequest), global::CynoRo.AdminService.Grpc.UnloadEdidRequest.Parser, new[]{ "DisplayId", "AllDisplays" }, new[]{ "Target" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CynoRo.AdminService.Grpc.UnloadEdidResponse), global::CynoRo.AdminService.Grpc.UnloadEdidResponse.Parser, new[]{ "Success", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CynoRo.AdminService.Grpc.RegisterManagerRequest), global::CynoRo.AdminService.Grpc.RegisterManagerRequest.Parser, new[]{ "ManagerPid" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CynoRo.AdminService.Grpc.ExportEdidRequest), global::CynoRo.AdminService.Grpc.ExportEdidRequest.Parser, new[]{ "DisplayId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CynoRo.AdminService.Grpc.ExportEdidResponse), global::CynoRo.AdminService.Grpc.ExportEdidResponse.Parser, new[]{ "DisplayId", "DisplayName", "RawEdid" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CynoRo.AdminService.Grpc.SetDisplayModeRequest), global::CynoRo.AdminService.Grpc.SetDisplayModeRequest.Parser, new[]{ "DisplayId", "HorizontalActive", "VerticalActive", "IsInterlaced", "RefreshRateHz" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CynoRo.AdminService.Grpc.SetDisplayModeResponse), global::CynoRo.AdminService.Grpc.SetDisplayModeResponse.Parser, new[]{ "Success", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::CynoRo.AdminService.Grpc.ResetDisplayConfigurationResponse), global::CynoRo.AdminService.Grpc.ResetDisplayConfigurationResponse.Parser, new[]{ "Success", "Message" }, null, null, null, null)
          }));
    }
    #endregion

  }
  #region Messages
  /// <summary>
  /// Message holding the active resolution, the pixel clock in megahertz, the interlace flag and
  /// the refresh rate of one display timing.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class EdidTiming : pb::IMessage<EdidTiming>
      , pb::IBufferMessage
  {
    /// <summary>
    /// One shared parser creates empty instances for every parse of this type.
    /// </summary>
    private static readonly pb::MessageParser<EdidTiming> _parser = new pb::MessageParser<EdidTiming>(() => new EdidTiming());
    private pb::UnknownFieldSet _unknownFields;

    /// <summary>Field number for the "horizontal_active" field.</summary>
    public const int HorizontalActiveFieldNumber = 1;
    private uint horizontalActive_;

    /// <summary>Field number for the "vertical_active" field.</summary>
    public const int VerticalActiveFieldNumber = 2;
    private uint verticalActive_;

    /// <summary>Field number for the "pixel_clock_mhz" field.</summary>
    public const int PixelClockMhzFieldNumber = 3;
    private double pixelClockMhz_;

    /// <summary>Field number for the "is_interlaced" field.</summary>
    public const int IsInterlacedFieldNumber = 4;
    private bool isInterlaced_;

    /// <summary>Field number for the "refresh_rate_hz" field.</summary>
    public const int RefreshRateHzFieldNumber = 5;
    private double refreshRateHz_;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<EdidTiming> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 0 must match this message's position in the file descriptor; the type list in
      // NvidiaReflection follows the same order.
      get { return global::CynoRo.AdminService.Grpc.NvidiaReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public EdidTiming() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public EdidTiming(EdidTiming other) : this() {
      horizontalActive_ = other.horizontalActive_;
      verticalActive_ = other.verticalActive_;
      pixelClockMhz_ = other.pixelClockMhz_;
      isInterlaced_ = other.isInterlaced_;
      refreshRateHz_ = other.refreshRateHz_;
      // Unknown fields are cloned so that the copy and the source do not share one mutable set;
      // every other field is a value type and is copied directly.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public EdidTiming Clone() {
      return new EdidTiming(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint HorizontalActive {
      get { return horizontalActive_; }
      set {
        horizontalActive_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public uint VerticalActive {
      get { return verticalActive_; }
      set {
        verticalActive_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public double PixelClockMhz {
      get { return pixelClockMhz_; }
      set {
        pixelClockMhz_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool IsInterlaced {
      get { return isInterlaced_; }
      set {
        isInterlaced_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public double RefreshRateHz {
      get { return refreshRateHz_; }
      set {
        refreshRateHz_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as EdidTiming);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(EdidTiming other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (HorizontalActive != other.HorizontalActive) return false;
      if (VerticalActive != other.VerticalActive) return false;
      // Doubles are compared by bit pattern, so two NaN values with the same bits count as equal
      // and 0.0 and -0.0 count as different.
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(PixelClockMhz, other.PixelClockMhz)) return false;
      if (IsInterlaced != other.IsInterlaced) return false;
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(RefreshRateHz, other.RefreshRateHz)) return false;
      // Unknown fields take part in equality, so two messages with the same known values but
      // different extra fields are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Only non-default fields are mixed into the hash, in step with Equals; -0.0 is skipped by
      // the != 0D test even though Equals tells it apart from 0.0.
      int hash = 1;
      if (HorizontalActive != 0) hash ^= HorizontalActive.GetHashCode();
      if (VerticalActive != 0) hash ^= VerticalActive.GetHashCode();
      // The bitwise double hash matches the bitwise comparison that Equals uses.
      if (PixelClockMhz != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(PixelClockMhz);
      if (IsInterlaced != false) hash ^= IsInterlaced.GetHashCode();
      if (RefreshRateHz != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(RefreshRateHz);
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Writes the diagnostic JSON form, which the debugger display above also uses.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields equal to their default value are not written, as proto3 requires, so a zero width
      // and a field that was never set cannot be told apart on the wire.
      if (HorizontalActive != 0) {
        // Tag 8 is field 1 with wire type 0, a varint; the order of the writes follows the field
        // numbers.
        output.WriteRawTag(8);
        output.WriteUInt32(HorizontalActive);
      }
      if (VerticalActive != 0) {
        output.WriteRawTag(16);
        output.WriteUInt32(VerticalActive);
      }
      // Doubles are compared with 0D here, so negative zero counts as equal to zero and is not
      // written; the field then reads back as positive zero.
      if (PixelClockMhz != 0D) {
        // Tag 25 is field 3 with wire type 1, the fixed 8-byte encoding for a double.
        output.WriteRawTag(25);
        output.WriteDouble(PixelClockMhz);
      }
      if (IsInterlaced != false) {
        output.WriteRawTag(32);
        output.WriteBool(IsInterlaced);
      }
      if (RefreshRateHz != 0D) {
        // Tag 41 is field 5 with wire type 1, so the refresh rate always takes exactly 8 bytes
        // after the tag.
        output.WriteRawTag(41);
        output.WriteDouble(RefreshRateHz);
      }
      // Unknown fields are written last, after the known fields, so that they survive a read and
      // write round trip.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // The size must match the bytes that InternalWriteTo produces byte for byte, because length
      // prefixes of messages that contain this one are computed from it.
      int size = 0;
      if (HorizontalActive != 0) {
        // Every tag here fits in one byte because the field numbers are below 16; the varint part
        // takes 1 to 5 bytes, for example 1920 takes 2.
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(HorizontalActive);
      }
      if (VerticalActive != 0) {
        size += 1 + pb::CodedOutputStream.ComputeUInt32Size(VerticalActive);
      }
      if (PixelClockMhz != 0D) {
        // One byte of tag plus a fixed 8-byte double, whatever the value.
        size += 1 + 8;
      }
      if (IsInterlaced != false) {
        // A true bool is written as a single varint byte.
        size += 1 + 1;
      }
      if (RefreshRateHz != 0D) {
        size += 1 + 8;
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(EdidTiming other) {
      // Merging null leaves this message unchanged instead of throwing.
      if (other == null) {
        return;
      }
      // Proto3 merge rule: only non-default scalars overwrite, so a zero or false in other can
      // never clear a value already set here.
      if (other.HorizontalActive != 0) {
        HorizontalActive = other.HorizontalActive;
      }
      if (other.VerticalActive != 0) {
        VerticalActive = other.VerticalActive;
      }
      if (other.PixelClockMhz != 0D) {
        PixelClockMhz = other.PixelClockMhz;
      }
      if (other.IsInterlaced != false) {
        IsInterlaced = other.IsInterlaced;
      }
      if (other.RefreshRateHz != 0D) {
        RefreshRateHz = other.RefreshRateHz;
      }
      // Unknown fields from both messages are combined, not replaced.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of this message's bytes, so the loop stops there; any tag not
      // matched below falls through to the unknown-field store instead of being dropped.
      while ((tag = input.ReadTag()) != 0) {
        // The branches test whole wire tags, each one being (field number << 3) | wire type, so 8
        // is field 1 varint, 16 is field 2 varint, 25 is field 3 fixed64, 32 is field 4 varint and
        // 41 is field 5 fixed64.
        if (tag <= 16) {
          // A field number that matches but arrives with another wire type gives a different tag
          // and is kept as an unknown field rather than read with the wrong decoder.
          if (tag != 8) {
            if (tag == 16) {
              VerticalActive = input.ReadUInt32();
              continue;
            }
          } else {
            HorizontalActive = input.ReadUInt32();
            continue;
          }
        } else if (tag != 25) {
          if (tag == 32) {
            IsInterlaced = input.ReadBool();
            continue;
          } else if (tag == 41) {
            RefreshRateHz = input.ReadDouble();
            continue;
          }
        } else {
          PixelClockMhz = input.ReadDouble();
          continue;
        }
        // Unknown tags are stored so that a message from a newer schema keeps its extra fields
        // when it is written out again.
        _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
      }
    }
  }
  #endregion
}

#endregion Designer generated code
