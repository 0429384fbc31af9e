/*
 * Holds one display's sync status as a protobuf message and converts it to and from the protobuf
 * wire format. Serialization goes through WriteTo into InternalWriteTo, and CalculateSize must
 * predict that output byte for byte. Parsing goes through Parser or MergeFrom(CodedInputStream)
 * into InternalMergeFrom, which sets fields as tags arrive. MergeFrom(other) layers another
 * instance over this one, and the copy constructor makes a deep copy. Strings default to empty,
 * the bool to false, nested messages to null and the issue list to empty, and fields left at those
 * defaults are neither written, hashed nor merged.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CynoRo.AdminService.Grpc {

  #region Messages

  /// <summary>
  /// The debugger shows an instance through ToString, so it appears as diagnostic JSON rather than
  /// a type name.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class SyncDisplayStatus : pb::IMessage<SyncDisplayStatus>
      , pb::IBufferMessage
  {
    /// <summary>
    /// The factory builds a fresh empty instance for each parse, so parsed messages never share
    /// state.
    /// </summary>
    private static readonly pb::MessageParser<SyncDisplayStatus> _parser = new pb::MessageParser<SyncDisplayStatus>(() => new SyncDisplayStatus());
    /// <summary>
    /// Keeps fields whose tags this type does not recognise, so they survive a parse and
    /// re-serialise cycle; stays null until the first such field is read or merged.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    /// <summary>
    /// Null means the field is absent, which differs from a present but empty SyncTiming: only a
    /// non-null value is written, hashed and merged.
    /// </summary>
    private CynoRo.AdminService.Grpc.SyncTiming timing_;
    private CynoRo.AdminService.Grpc.SyncUpstreamStatus upstream_;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<SyncDisplayStatus> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Looks up this type by its position in the file-level reflection descriptor, so the index
      // must stay in step with the declaration order of messages in that descriptor.
      get { return global::CynoRo.AdminService.Grpc.DisplaySyncReflection.Descriptor.MessageTypes[7]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public SyncDisplayStatus() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public SyncDisplayStatus(SyncDisplayStatus other) : this() {
      // Strings are immutable, so sharing them is enough; nested messages are cloned so that later
      // edits to the copy do not reach the source.
      displayId_ = other.displayId_;
      gpuLabel_ = other.gpuLabel_;
      portLabel_ = other.portLabel_;
      displayName_ = other.displayName_;
      timing_ = other.timing_ != null ? other.timing_.Clone() : null;
      isConnected_ = other.isConnected_;
      syncDeviceId_ = other.syncDeviceId_;
      syncRoleCode_ = other.syncRoleCode_;
      syncStateCode_ = other.syncStateCode_;
      // RepeatedField.Clone clones message elements too, so the copied issue list holds its own
      // SyncValidationIssue objects.
      validationIssues_ = other.validationIssues_.Clone();
      upstream_ = other.upstream_ != null ? other.upstream_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public SyncDisplayStatus Clone() {
      return new SyncDisplayStatus(this);
    }

    /// <summary>Field number for the "display_id" field.</summary>
    public const int DisplayIdFieldNumber = 1;
    /// <summary>
    /// Starts as empty rather than null, so the Length checks in hashing, sizing and writing can
    /// never throw.
    /// </summary>
    private string displayId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string DisplayId {
      get { return displayId_; }
      set {
        // CheckNotNull throws ArgumentNullException on null, so an empty string is the only way to
        // reset this field to its default.
        displayId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "gpu_label" field.</summary>
    public const int GpuLabelFieldNumber = 2;
    private string gpuLabel_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string GpuLabel {
      get { return gpuLabel_; }
      set {
        gpuLabel_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "port_label" field.</summary>
    public const int PortLabelFieldNumber = 3;
    private string portLabel_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string PortLabel {
      get { return portLabel_; }
      set {
        portLabel_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "display_name" field.</summary>
    public const int DisplayNameFieldNumber = 4;
    private string displayName_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string DisplayName {
      get { return displayName_; }
      set {
        displayName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "timing" field.</summary>
    public const int TimingFieldNumber = 5;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public CynoRo.AdminService.Grpc.SyncTiming Timing {
      get { return timing_; }
      set {
        // Unlike the string setters, null is accepted here and clears the field, which then drops
        // out of output and equality.
        timing_ = value;
      }
    }

    /// <summary>Field number for the "is_connected" field.</summary>
    public const int IsConnectedFieldNumber = 6;
    /// <summary>
    /// False is the default and is never written, so a sender that sets false cannot be told apart
    /// from one that left the field unset.
    /// </summary>
    private bool isConnected_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool IsConnected {
      get { return isConnected_; }
      set {
        isConnected_ = value;
      }
    }

    /// <summary>Field number for the "sync_device_id" field.</summary>
    public const int SyncDeviceIdFieldNumber = 7;
    private string syncDeviceId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SyncDeviceId {
      get { return syncDeviceId_; }
      set {
        syncDeviceId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "sync_role_code" field.</summary>
    public const int SyncRoleCodeFieldNumber = 8;
    private string syncRoleCode_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SyncRoleCode {
      get { return syncRoleCode_; }
      set {
        syncRoleCode_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "sync_state_code" field.</summary>
    public const int SyncStateCodeFieldNumber = 9;
    private string syncStateCode_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SyncStateCode {
      get { return syncStateCode_; }
      set {
        syncStateCode_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "validation_issues" field.</summary>
    public const int ValidationIssuesFieldNumber = 10;
    /// <summary>
    /// Tag 82 is field 10 shifted left three bits with wire type 2 (length-delimited), i.e. 10*8+2;
    /// each element is written under this tag.
    /// </summary>
    private static readonly pb::FieldCodec<global::CynoRo.AdminService.Grpc.SyncValidationIssue> _repeated_validationIssues_codec
        = pb::FieldCodec.ForMessage(82, global::CynoRo.AdminService.Grpc.SyncValidationIssue.Parser);
    /// <summary>
    /// Readonly and exposed without a setter: callers add, remove or clear entries on this list but
    /// cannot swap it for another list.
    /// </summary>
    private readonly pbc::RepeatedField<global::CynoRo.AdminService.Grpc.SyncValidationIssue> validationIssues_ = new pbc::RepeatedField<global::CynoRo.AdminService.Grpc.SyncValidationIssue>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::CynoRo.AdminService.Grpc.SyncValidationIssue> ValidationIssues {
      get { return validationIssues_; }
    }

    /// <summary>Field number for the "upstream" field.</summary>
    public const int UpstreamFieldNumber = 11;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public CynoRo.AdminService.Grpc.SyncUpstreamStatus Upstream {
      get { return upstream_; }
      set {
        upstream_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as SyncDisplayStatus);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(SyncDisplayStatus other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // String != compares by value and ordinally, so labels differing only in case are unequal.
      if (DisplayId != other.DisplayId) return false;
      if (GpuLabel != other.GpuLabel) return false;
      if (PortLabel != other.PortLabel) return false;
      if (DisplayName != other.DisplayName) return false;
      // object.Equals treats two nulls as equal and one null as unequal; otherwise it defers to
      // SyncTiming's own Equals.
      if (!object.Equals(Timing, other.Timing)) return false;
      if (IsConnected != other.IsConnected) return false;
      if (SyncDeviceId != other.SyncDeviceId) return false;
      if (SyncRoleCode != other.SyncRoleCode) return false;
      if (SyncStateCode != other.SyncStateCode) return false;
      // Compares the lists element by element in order, so the same issues in a different order
      // make the messages unequal.
      if(!validationIssues_.Equals(other.validationIssues_)) return false;
      if (!object.Equals(Upstream, other.Upstream)) return false;
      // Unknown fields count too: two messages with equal known fields but different unrecognised
      // data are unequal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Fields at their default are skipped, matching the fields that Equals treats as default, so
      // equal messages hash alike.
      int hash = 1;
      if (DisplayId.Length != 0) hash ^= DisplayId.GetHashCode();
      if (GpuLabel.Length != 0) hash ^= GpuLabel.GetHashCode();
      if (PortLabel.Length != 0) hash ^= PortLabel.GetHashCode();
      if (DisplayName.Length != 0) hash ^= DisplayName.GetHashCode();
      if (timing_ != null) hash ^= Timing.GetHashCode();
      if (IsConnected != false) hash ^= IsConnected.GetHashCode();
      if (SyncDeviceId.Length != 0) hash ^= SyncDeviceId.GetHashCode();
      if (SyncRoleCode.Length != 0) hash ^= SyncRoleCode.GetHashCode();
      if (SyncStateCode.Length != 0) hash ^= SyncStateCode.GetHashCode();
      // The list is mixed in even when empty, since RepeatedField gives an empty list a stable
      // hash.
      hash ^= validationIssues_.GetHashCode();
      if (upstream_ != null) hash ^= Upstream.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Produces JSON meant for logs and debugging, not a stable exchange format.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage hands off to InternalWriteTo below, which does the field-by-field work.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in ascending field number; tag 10 is field 1 with wire type 2, i.e.
      // 1*8+2, and the string follows as a length prefix plus UTF-8 bytes.
      if (DisplayId.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(DisplayId);
      }
      if (GpuLabel.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(GpuLabel);
      }
      if (PortLabel.Length != 0) {
        output.WriteRawTag(26);
        output.WriteString(PortLabel);
      }
      if (DisplayName.Length != 0) {
        output.WriteRawTag(34);
        output.WriteString(DisplayName);
      }
      // Tag 42 is field 5 as length-delimited (5*8+2); WriteMessage writes the nested size before
      // its bytes, which is why CalculateSize uses ComputeMessageSize.
      if (timing_ != null) {
        output.WriteRawTag(42);
        output.WriteMessage(Timing);
      }
      // Tag 48 is field 6 with wire type 0 (varint), i.e. 6*8+0; only true reaches this point and
      // it encodes as a single byte.
      if (IsConnected != false) {
        output.WriteRawTag(48);
        output.WriteBool(IsConnected);
      }
      if (SyncDeviceId.Length != 0) {
        output.WriteRawTag(58);
        output.WriteString(SyncDeviceId);
      }
      if (SyncRoleCode.Length != 0) {
        output.WriteRawTag(66);
        output.WriteString(SyncRoleCode);
      }
      if (SyncStateCode.Length != 0) {
        output.WriteRawTag(74);
        output.WriteString(SyncStateCode);
      }
      // Writes one tag-82 entry per issue, each with its own length prefix; an empty list writes
      // nothing.
      validationIssues_.WriteTo(ref output, _repeated_validationIssues_codec);
      if (upstream_ != null) {
        output.WriteRawTag(90);
        output.WriteMessage(Upstream);
      }
      // Unknown fields go last, after all known fields, in the order they were read.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Every branch here mirrors one in InternalWriteTo and must stay in step with it. For
      // example DisplayId "ab" costs 1 tag byte plus ComputeStringSize of 1 length byte and 2 data
      // bytes, 4 in all.
      int size = 0;
      if (DisplayId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(DisplayId);
      }
      if (GpuLabel.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(GpuLabel);
      }
      if (PortLabel.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(PortLabel);
      }
      if (DisplayName.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(DisplayName);
      }
      if (timing_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Timing);
      }
      if (IsConnected != false) {
        // One byte for tag 48 and one byte for the varint that encodes true.
        size += 1 + 1;
      }
      if (SyncDeviceId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SyncDeviceId);
      }
      if (SyncRoleCode.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SyncRoleCode);
      }
      if (SyncStateCode.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SyncStateCode);
      }
      // Covers the tag, length prefix and body of every issue, and adds zero for an empty list.
      size += validationIssues_.CalculateSize(_repeated_validationIssues_codec);
      if (upstream_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Upstream);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(SyncDisplayStatus other) {
      // Merging null is a no-op rather than an error.
      if (other == null) {
        return;
      }
      // Only non-empty strings overwrite, so an empty string in the other message cannot clear a
      // value already set here.
      if (other.DisplayId.Length != 0) {
        DisplayId = other.DisplayId;
      }
      if (other.GpuLabel.Length != 0) {
        GpuLabel = other.GpuLabel;
      }
      if (other.PortLabel.Length != 0) {
        PortLabel = other.PortLabel;
      }
      if (other.DisplayName.Length != 0) {
        DisplayName = other.DisplayName;
      }
      // A present nested message is merged field by field into this one rather than replacing it;
      // an empty instance is created first so there is something to merge into.
      if (other.timing_ != null) {
        if (timing_ == null) {
          Timing = new global::CynoRo.AdminService.Grpc.SyncTiming();
        }
        Timing.MergeFrom(other.Timing);
      }
      // Only true is copied, so merging can set IsConnected but never turn it back to false.
      if (other.IsConnected != false) {
        IsConnected = other.IsConnected;
      }
      if (other.SyncDeviceId.Length != 0) {
        SyncDeviceId = other.SyncDeviceId;
      }
      if (other.SyncRoleCode.Length != 0) {
        SyncRoleCode = other.SyncRoleCode;
      }
      if (other.SyncStateCode.Length != 0) {
        SyncStateCode = other.SyncStateCode;
      }
      // Issues are appended after the existing ones, with no removal of duplicates; merging the
      // same message twice doubles its issues.
      validationIssues_.Add(other.validationIssues_);
      if (other.upstream_ != null) {
        if (upstream_ == null) {
          Upstream = new global::CynoRo.AdminService.Grpc.SyncUpstreamStatus();
        }
        Upstream.MergeFrom(other.Upstream);
      }
      // Unknown fields from both sides are combined rather than replaced.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage routes the stream into InternalMergeFrom, so parsing into an instance that
      // already holds data merges into it instead of resetting it.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or of the current length limit, which ends the
      // loop.
      while ((tag = input.ReadTag()) != 0) {
        switch(tag) {
          default:
            // Unrecognised tags, including a known field sent with an unexpected wire type, are
            // kept as unknown fields rather than rejected.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // If the same string field appears more than once, each read overwrites the last, so
            // the final occurrence wins.
            DisplayId = input.ReadString();
            break;
          }
          case 18: {
            GpuLabel = input.ReadString();
            break;
          }
          case 26: {
            PortLabel = input.ReadString();
            break;
          }
          case 34: {
            DisplayName = input.ReadString();
            break;
          }
          // A second occurrence of field 5 is merged into the SyncTiming already read rather than
          // replacing it, in line with MergeFrom(other).
          case 42: {
            if (timing_ == null) {
              Timing = new global::CynoRo.AdminService.Grpc.SyncTiming();
            }
            input.ReadMessage(Timing);
            break;
          }
          case 48: {
            IsConnected = input.ReadBool();
            break;
          }
          case 58: {
            SyncDeviceId = input.ReadString();
            break;
          }
          case 66: {
            SyncRoleCode = input.ReadString();
            break;
          }
          case 74: {
            SyncStateCode = input.ReadString();
            break;
          }
          case 82: {
            // Each tag-82 entry parses one SyncValidationIssue and appends it, keeping the order
            // of the input.
            validationIssues_.AddEntriesFrom(ref input, _repeated_validationIssues_codec);
            break;
          }
          case 90: {
            // The upstream status is handled like timing: created on first sight, and any later
            // occurrences are merged into it.
            if (upstream_ == null) {
              Upstream = new global::CynoRo.AdminService.Grpc.SyncUpstreamStatus();
            }
            input.ReadMessage(Upstream);
            break;
          }
        }
      }
    }
  }

  #endregion
}

#endregion Designer generated code
