/*
 * Defines two proto3-style protobuf message types: a status snapshot (SyncSystemStatus) and a
 * request (ApplySyncRequest). Each has typed properties backed by private fields, plus wire-format
 * writing, size calculation, parsing, merging, cloning and value equality. Writing goes from
 * WriteTo into IBufferMessage.InternalWriteTo, and parsing goes from MergeFrom(CodedInputStream)
 * into InternalMergeFrom; both use the same raw tag numbers. CalculateSize must report exactly the
 * bytes InternalWriteTo emits, so a change to one needs the same change to the other. Fields at
 * their default value (false, empty string, null message, empty list) are not written, and
 * unrecognised tags are kept in _unknownFields so they survive a parse-and-write round trip.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;

namespace CynoRo.AdminService.Grpc;

#region Messages
/// <summary>
/// Holds a snapshot with fields numbered 1 to 8. The DebuggerDisplay attribute makes a debugger
/// show the ToString JSON text instead of the type name.
/// </summary>
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed class SyncSystemStatus : pb::IMessage<SyncSystemStatus>
    , pb::IBufferMessage
{
  /// <summary>
  /// One shared parser whose factory lambda gives each parse a fresh empty instance, which
  /// InternalMergeFrom then fills.
  /// </summary>
  private static readonly pb::MessageParser<SyncSystemStatus> _parser = new pb::MessageParser<SyncSystemStatus>(() => new SyncSystemStatus());
  /// <summary>
  /// Stays null until InternalMergeFrom meets a tag it has no case for. Writing, sizing and hashing
  /// skip it while it is null.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pb::MessageParser<SyncSystemStatus> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pbr::MessageDescriptor Descriptor {
    // Index 8 picks this message's descriptor from the message types of
    // DisplaySyncReflection.Descriptor. It must match the declaration order there, or
    // reflection-based formatting would describe the wrong message.
    get { return global::CynoRo.AdminService.Grpc.DisplaySyncReflection.Descriptor.MessageTypes[8]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public SyncSystemStatus() {
  }

  /// <summary>
  /// Copy constructor behind Clone. Scalars and strings are assigned directly, and IncomingSync is
  /// cloned only when present, so null stays null. The three lists are copied through
  /// RepeatedField.Clone, so adding to a copy's list leaves the source list unchanged.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public SyncSystemStatus(SyncSystemStatus other) : this() {
    nvapiAvailable_ = other.nvapiAvailable_;
    activeSyncModeCode_ = other.activeSyncModeCode_;
    syncSourceCode_ = other.syncSourceCode_;
    incomingSync_ = other.incomingSync_ != null ? other.incomingSync_.Clone() : null;
    devices_ = other.devices_.Clone();
    displays_ = other.displays_.Clone();
    warnings_ = other.warnings_.Clone();
    restoreOnStartup_ = other.restoreOnStartup_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public SyncSystemStatus Clone() {
    return new SyncSystemStatus(this);
  }

  /// <summary>Field number for the "nvapi_available" field.</summary>
  public const int NvapiAvailableFieldNumber = 1;
  private bool nvapiAvailable_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool NvapiAvailable {
    get { return nvapiAvailable_; }
    set {
      nvapiAvailable_ = value;
    }
  }

  /// <summary>Field number for the "active_sync_mode_code" field.</summary>
  public const int ActiveSyncModeCodeFieldNumber = 2;
  /// <summary>
  /// Starts as empty rather than null, matching the proto3 default, so the Length checks below
  /// never meet null. The setter throws on null through ProtoPreconditions.CheckNotNull.
  /// </summary>
  private string activeSyncModeCode_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public string ActiveSyncModeCode {
    get { return activeSyncModeCode_; }
    set {
      activeSyncModeCode_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "sync_source_code" field.</summary>
  public const int SyncSourceCodeFieldNumber = 3;
  private string syncSourceCode_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public string SyncSourceCode {
    get { return syncSourceCode_; }
    set {
      syncSourceCode_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "incoming_sync" field.</summary>
  public const int IncomingSyncFieldNumber = 4;
  /// <summary>
  /// Null means the field is absent. Unlike the strings it has no default instance, so readers must
  /// check for null before use.
  /// </summary>
  private global::CynoRo.AdminService.Grpc.SyncIncomingSignalStatus incomingSync_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public global::CynoRo.AdminService.Grpc.SyncIncomingSignalStatus IncomingSync {
    get { return incomingSync_; }
    set {
      incomingSync_ = value;
    }
  }

  /// <summary>Field number for the "devices" field.</summary>
  public const int DevicesFieldNumber = 5;
  /// <summary>
  /// Codec for field 5. Tag 42 is (5 &lt;&lt; 3) | 2, and wire type 2 means length-delimited, so
  /// each device is written as its own tagged, length-prefixed entry.
  /// </summary>
  private static readonly pb::FieldCodec<global::CynoRo.AdminService.Grpc.SyncDeviceStatus> _repeated_devices_codec
      = pb::FieldCodec.ForMessage(42, global::CynoRo.AdminService.Grpc.SyncDeviceStatus.Parser);
  /// <summary>
  /// Readonly with no setter, so callers change the list in place rather than replacing it, and it
  /// is never null.
  /// </summary>
  private readonly pbc::RepeatedField<global::CynoRo.AdminService.Grpc.SyncDeviceStatus> devices_ = new pbc::RepeatedField<global::CynoRo.AdminService.Grpc.SyncDeviceStatus>();
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public pbc::RepeatedField<global::CynoRo.AdminService.Grpc.SyncDeviceStatus> Devices {
    get { return devices_; }
  }

  /// <summary>Field number for the "displays" field.</summary>
  public const int DisplaysFieldNumber = 6;
  /// <summary>
  /// Tag 50 is (6 &lt;&lt; 3) | 2, so each display becomes one length-delimited entry.
  /// </summary>
  private static readonly pb::FieldCodec<global::CynoRo.AdminService.Grpc.SyncDisplayStatus> _repeated_displays_codec
      = pb::FieldCodec.ForMessage(50, global::CynoRo.AdminService.Grpc.SyncDisplayStatus.Parser);
  private readonly pbc::RepeatedField<global::CynoRo.AdminService.Grpc.SyncDisplayStatus> displays_ = new pbc::RepeatedField<global::CynoRo.AdminService.Grpc.SyncDisplayStatus>();
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public pbc::RepeatedField<global::CynoRo.AdminService.Grpc.SyncDisplayStatus> Displays {
    get { return displays_; }
  }

  /// <summary>Field number for the "warnings" field.</summary>
  public const int WarningsFieldNumber = 7;
  /// <summary>
  /// Tag 58 is (7 &lt;&lt; 3) | 2, so each warning becomes one length-delimited entry.
  /// </summary>
  private static readonly pb::FieldCodec<global::CynoRo.AdminService.Grpc.SyncWarning> _repeated_warnings_codec
      = pb::FieldCodec.ForMessage(58, global::CynoRo.AdminService.Grpc.SyncWarning.Parser);
  private readonly pbc::RepeatedField<global::CynoRo.AdminService.Grpc.SyncWarning> warnings_ = new pbc::RepeatedField<global::CynoRo.AdminService.Grpc.SyncWarning>();
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public pbc::RepeatedField<global::CynoRo.AdminService.Grpc.SyncWarning> Warnings {
    get { return warnings_; }
  }

  /// <summary>Field number for the "restore_on_startup" field.</summary>
  public const int RestoreOnStartupFieldNumber = 8;
  private bool restoreOnStartup_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool RestoreOnStartup {
    get { return restoreOnStartup_; }
    set {
      restoreOnStartup_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override bool Equals(object other) {
    return Equals(other as SyncSystemStatus);
  }

  /// <summary>
  /// Compares every field in field-number order, the lists element by element, and finally the
  /// unknown fields. Two messages with the same known fields but different unrecognised data are
  /// therefore not equal.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool Equals(SyncSystemStatus other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    if (NvapiAvailable != other.NvapiAvailable) return false;
    if (ActiveSyncModeCode != other.ActiveSyncModeCode) return false;
    if (SyncSourceCode != other.SyncSourceCode) return false;
    if (!object.Equals(IncomingSync, other.IncomingSync)) return false;
    if(!devices_.Equals(other.devices_)) return false;
    if(!displays_.Equals(other.displays_)) return false;
    if(!warnings_.Equals(other.warnings_)) return false;
    if (RestoreOnStartup != other.RestoreOnStartup) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override int GetHashCode() {
    // Starts at 1 and XORs in the hash of each non-default field, leaving default scalars out. Two
    // equal messages therefore hash alike. The lists always mix in, and an empty list gives a
    // fixed hash.
    int hash = 1;
    if (NvapiAvailable != false) hash ^= NvapiAvailable.GetHashCode();
    if (ActiveSyncModeCode.Length != 0) hash ^= ActiveSyncModeCode.GetHashCode();
    if (SyncSourceCode.Length != 0) hash ^= SyncSourceCode.GetHashCode();
    if (incomingSync_ != null) hash ^= IncomingSync.GetHashCode();
    hash ^= devices_.GetHashCode();
    hash ^= displays_.GetHashCode();
    hash ^= warnings_.GetHashCode();
    if (RestoreOnStartup != false) hash ^= RestoreOnStartup.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override string ToString() {
    // Renders the message as JSON through JsonFormatter.ToDiagnosticString, which is the text the
    // debugger display shows.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void WriteTo(pb::CodedOutputStream output) {
    // Hands off to WriteRawMessage, which calls InternalWriteTo below.
    output.WriteRawMessage(this);
  }
  /// <summary>
  /// Writes the fields in ascending field number, each as a tag followed by its value, skipping
  /// defaults. The raw tags must equal the case labels in InternalMergeFrom, or the written data
  /// will not read back into the same fields.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    if (NvapiAvailable != false) {
      // Tag 8 is (1 << 3) | 0: field 1 with varint wire type, which is how bools are encoded.
      output.WriteRawTag(8);
      output.WriteBool(NvapiAvailable);
    }
    if (ActiveSyncModeCode.Length != 0) {
      // Tag 18 is (2 << 3) | 2: field 2 as a length-delimited string.
      output.WriteRawTag(18);
      output.WriteString(ActiveSyncModeCode);
    }
    if (SyncSourceCode.Length != 0) {
      output.WriteRawTag(26);
      output.WriteString(SyncSourceCode);
    }
    if (incomingSync_ != null) {
      output.WriteRawTag(34);
      output.WriteMessage(IncomingSync);
    }
    devices_.WriteTo(ref output, _repeated_devices_codec);
    displays_.WriteTo(ref output, _repeated_displays_codec);
    warnings_.WriteTo(ref output, _repeated_warnings_codec);
    if (RestoreOnStartup != false) {
      // Tag 64 is (8 << 3) | 0, the varint form for field 8.
      output.WriteRawTag(64);
      output.WriteBool(RestoreOnStartup);
    }
    if (_unknownFields != null) {
      // Appends unrecognised fields after the known ones, so a parsed message writes back data it
      // could not interpret.
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int CalculateSize() {
    // Mirrors InternalWriteTo branch for branch. For example, NvapiAvailable true with
    // ActiveSyncModeCode "ab" gives 1 + 1 for the bool plus 1 + 3 for the string (one length byte
    // and two UTF-8 bytes), a total of 6.
    int size = 0;
    if (NvapiAvailable != false) {
      // One tag byte plus one varint byte, since true encodes as the single byte 1.
      size += 1 + 1;
    }
    if (ActiveSyncModeCode.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(ActiveSyncModeCode);
    }
    if (SyncSourceCode.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(SyncSourceCode);
    }
    if (incomingSync_ != null) {
      // ComputeMessageSize counts the nested message's own size plus its length prefix, matching
      // the length-delimited WriteMessage call.
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(IncomingSync);
    }
    size += devices_.CalculateSize(_repeated_devices_codec);
    size += displays_.CalculateSize(_repeated_displays_codec);
    size += warnings_.CalculateSize(_repeated_warnings_codec);
    if (RestoreOnStartup != false) {
      size += 1 + 1;
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  /// <summary>
  /// Merges field by field. Non-default scalars and strings overwrite, so a merge can set a value
  /// but never reset one to false or empty. IncomingSync is merged into rather than replaced, lists
  /// are appended, and a null argument is ignored.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(SyncSystemStatus other) {
    if (other == null) {
      return;
    }
    if (other.NvapiAvailable != false) {
      NvapiAvailable = other.NvapiAvailable;
    }
    if (other.ActiveSyncModeCode.Length != 0) {
      ActiveSyncModeCode = other.ActiveSyncModeCode;
    }
    if (other.SyncSourceCode.Length != 0) {
      SyncSourceCode = other.SyncSourceCode;
    }
    if (other.incomingSync_ != null) {
      // Creates the target first, so merging into an absent nested message still copies other's
      // values into a new instance.
      if (incomingSync_ == null) {
        IncomingSync = new global::CynoRo.AdminService.Grpc.SyncIncomingSignalStatus();
      }
      IncomingSync.MergeFrom(other.IncomingSync);
    }
    // Appends other's entries after the existing ones. Duplicates are kept.
    devices_.Add(other.devices_);
    displays_.Add(other.displays_);
    warnings_.Add(other.warnings_);
    if (other.RestoreOnStartup != false) {
      RestoreOnStartup = other.RestoreOnStartup;
    }
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(pb::CodedInputStream input) {
    // Hands off to ReadRawMessage, which calls InternalMergeFrom below. Because it merges, parsing
    // into a message that already holds data combines the two.
    input.ReadRawMessage(this);
  }
  /// <summary>
  /// Reads tags until ReadTag returns 0 at end of input. For a scalar or string seen twice, the
  /// last value wins. A repeated IncomingSync tag merges into the existing instance, and each list
  /// tag appends one entry.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    while ((tag = input.ReadTag()) != 0) {
    switch(tag) {
        default:
          // Any tag without a case is stored in _unknownFields instead of failing the parse. This
          // includes a known field number arriving with a different wire type, since that forms a
          // different tag.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 8: {
          NvapiAvailable = input.ReadBool();
          break;
        }
        case 18: {
          ActiveSyncModeCode = input.ReadString();
          break;
        }
        case 26: {
          SyncSourceCode = input.ReadString();
          break;
        }
        case 34: {
          // Allocated only when tag 34 appears, so the field stays null otherwise and "absent"
          // stays distinct from "present but empty".
          if (incomingSync_ == null) {
            IncomingSync = new global::CynoRo.AdminService.Grpc.SyncIncomingSignalStatus();
          }
          input.ReadMessage(IncomingSync);
          break;
        }
        case 42: {
          devices_.AddEntriesFrom(ref input, _repeated_devices_codec);
          break;
        }
        case 50: {
          displays_.AddEntriesFrom(ref input, _repeated_displays_codec);
          break;
        }
        case 58: {
          warnings_.AddEntriesFrom(ref input, _repeated_warnings_codec);
          break;
        }
        case 64: {
          RestoreOnStartup = input.ReadBool();
          break;
        }
      }
    }
  }

}

/// <summary>
/// A sync request with fields 1 to 4: a mode string, a server display id, a list of client display
/// ids and a flag. It follows the same write, size, parse and merge pattern as SyncSystemStatus.
/// </summary>
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed class ApplySyncRequest : pb::IMessage<ApplySyncRequest>
    , pb::IBufferMessage
{
  private static readonly pb::MessageParser<ApplySyncRequest> _parser = new pb::MessageParser<ApplySyncRequest>(() => new ApplySyncRequest());
  private pb::UnknownFieldSet _unknownFields;

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pb::MessageParser<ApplySyncRequest> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public static pbr::MessageDescriptor Descriptor {
    // Index 9 selects this message's descriptor in DisplaySyncReflection.Descriptor and must stay
    // aligned with the declaration order there.
    get { return global::CynoRo.AdminService.Grpc.DisplaySyncReflection.Descriptor.MessageTypes[9]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public ApplySyncRequest() {
  }

  /// <summary>
  /// Copies the two strings and the flag directly and clones the id list, so editing the copy's
  /// ClientDisplayIds leaves the source unchanged.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public ApplySyncRequest(ApplySyncRequest other) : this() {
    mode_ = other.mode_;
    serverDisplayId_ = other.serverDisplayId_;
    clientDisplayIds_ = other.clientDisplayIds_.Clone();
    disableRestoreOnStartup_ = other.disableRestoreOnStartup_;
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public ApplySyncRequest Clone() {
    return new ApplySyncRequest(this);
  }

  /// <summary>Field number for the "mode" field.</summary>
  public const int ModeFieldNumber = 1;
  private string mode_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public string Mode {
    get { return mode_; }
    set {
      // Throws on null through CheckNotNull. An empty string is the unset value and is not
      // written.
      mode_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "server_display_id" field.</summary>
  public const int ServerDisplayIdFieldNumber = 2;
  private string serverDisplayId_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public string ServerDisplayId {
    get { return serverDisplayId_; }
    set {
      serverDisplayId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "client_display_ids" field.</summary>
  public const int ClientDisplayIdsFieldNumber = 3;
  /// <summary>
  /// Tag 26 is (3 &lt;&lt; 3) | 2. Each id is written as its own tagged, length-prefixed string,
  /// and an empty list writes nothing.
  /// </summary>
  private static readonly pb::FieldCodec<string> _repeated_clientDisplayIds_codec
      = pb::FieldCodec.ForString(26);
  private readonly pbc::RepeatedField<string> clientDisplayIds_ = new pbc::RepeatedField<string>();
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public pbc::RepeatedField<string> ClientDisplayIds {
    get { return clientDisplayIds_; }
  }

  /// <summary>Field number for the "disable_restore_on_startup" field.</summary>
  public const int DisableRestoreOnStartupFieldNumber = 4;
  private bool disableRestoreOnStartup_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool DisableRestoreOnStartup {
    get { return disableRestoreOnStartup_; }
    set {
      disableRestoreOnStartup_ = value;
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override bool Equals(object other) {
    return Equals(other as ApplySyncRequest);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public bool Equals(ApplySyncRequest other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // Compares field by field, the id list by order and content, then the unknown fields. The same
    // ids in a different order make two requests unequal.
    if (Mode != other.Mode) return false;
    if (ServerDisplayId != other.ServerDisplayId) return false;
    if(!clientDisplayIds_.Equals(other.clientDisplayIds_)) return false;
    if (DisableRestoreOnStartup != other.DisableRestoreOnStartup) return false;
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override int GetHashCode() {
    // Starts at 1 and XORs in the hash of each non-default field, covering the same fields Equals
    // compares.
    int hash = 1;
    if (Mode.Length != 0) hash ^= Mode.GetHashCode();
    if (ServerDisplayId.Length != 0) hash ^= ServerDisplayId.GetHashCode();
    hash ^= clientDisplayIds_.GetHashCode();
    if (DisableRestoreOnStartup != false) hash ^= DisableRestoreOnStartup.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public override string ToString() {
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void WriteTo(pb::CodedOutputStream output) {
    output.WriteRawMessage(this);
  }
  /// <summary>
  /// Writes Mode (tag 10, field 1), ServerDisplayId (tag 18), one tag 26 entry per client id, then
  /// the flag (tag 32), skipping defaults, with unknown fields last.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    if (Mode.Length != 0) {
      output.WriteRawTag(10);
      output.WriteString(Mode);
    }
    if (ServerDisplayId.Length != 0) {
      output.WriteRawTag(18);
      output.WriteString(ServerDisplayId);
    }
    clientDisplayIds_.WriteTo(ref output, _repeated_clientDisplayIds_codec);
    if (DisableRestoreOnStartup != false) {
      output.WriteRawTag(32);
      output.WriteBool(DisableRestoreOnStartup);
    }
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public int CalculateSize() {
    // Example: Mode "x", no server id, ids "a" and "bc", flag true. Mode costs 1 + 2 = 3, the ids
    // cost (1 + 2) + (1 + 3) = 7 and the flag costs 1 + 1 = 2, a total of 12.
    int size = 0;
    if (Mode.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(Mode);
    }
    if (ServerDisplayId.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(ServerDisplayId);
    }
    size += clientDisplayIds_.CalculateSize(_repeated_clientDisplayIds_codec);
    if (DisableRestoreOnStartup != false) {
      size += 1 + 1;
    }
    if (_unknownFields != null) {
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  /// <summary>
  /// A null argument is ignored. Non-empty strings and a true flag overwrite, so merging cannot
  /// clear a mode or switch the flag back off. Other's ids are appended after the current ones.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(ApplySyncRequest other) {
    if (other == null) {
      return;
    }
    if (other.Mode.Length != 0) {
      Mode = other.Mode;
    }
    if (other.ServerDisplayId.Length != 0) {
      ServerDisplayId = other.ServerDisplayId;
    }
    clientDisplayIds_.Add(other.clientDisplayIds_);
    if (other.DisableRestoreOnStartup != false) {
      DisableRestoreOnStartup = other.DisableRestoreOnStartup;
    }
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  public void MergeFrom(pb::CodedInputStream input) {
    input.ReadRawMessage(this);
  }
  /// <summary>
  /// Reads until tag 0. For a repeated Mode or ServerDisplayId tag the last value wins, and each
  /// tag 26 adds one id.
  /// </summary>
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    while ((tag = input.ReadTag()) != 0) {
    switch(tag) {
        default:
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 10: {
          Mode = input.ReadString();
          break;
        }
        case 18: {
          ServerDisplayId = input.ReadString();
          break;
        }
        case 26: {
          clientDisplayIds_.AddEntriesFrom(ref input, _repeated_clientDisplayIds_codec);
          break;
        }
        case 32: {
          // Tag 32 is (4 << 3) | 0, the varint form of field 4.
          DisableRestoreOnStartup = input.ReadBool();
          break;
        }
      }
    }
  }

}
#endregion
#endregion
