#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CynoRo.HardwareMonitor.Grpc.Gen {

  #region Messages
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class NetworkList : pb::IMessage<NetworkList>
      , pb::IBufferMessage
  {
    /// <summary>
    /// One shared parser builds a new empty instance for each parse.
    /// </summary>
    private static readonly pb::MessageParser<NetworkList> _parser = new pb::MessageParser<NetworkList>(() => new NetworkList());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<NetworkList> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // The index selects this type's entry in the file descriptor and must follow the declaration
      // order of the schema.
      get { return global::CynoRo.HardwareMonitor.Grpc.Gen.HardwareMonitorReflection.Descriptor.MessageTypes[24]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public NetworkList() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public NetworkList(NetworkList other) : this() {
      // Cloning the repeated field copies the list and clones each Network, so the copy shares no
      // message with the source.
      networks_ = other.networks_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public NetworkList Clone() {
      return new NetworkList(this);
    }

    /// <summary>Field number for the "networks" field.</summary>
    public const int NetworksFieldNumber = 1;
    private static readonly pb::FieldCodec<global::CynoRo.HardwareMonitor.Grpc.Gen.Network> _repeated_networks_codec
        = pb::FieldCodec.ForMessage(10, global::CynoRo.HardwareMonitor.Grpc.Gen.Network.Parser);
    private readonly pbc::RepeatedField<global::CynoRo.HardwareMonitor.Grpc.Gen.Network> networks_ = new pbc::RepeatedField<global::CynoRo.HardwareMonitor.Grpc.Gen.Network>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::CynoRo.HardwareMonitor.Grpc.Gen.Network> Networks {
      get { return networks_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as NetworkList);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(NetworkList other) {
      // A null argument is never equal to an instance.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Repeated fields compare element by element in order, so the same Networks in a different
      // order make the lists unequal.
      if(!networks_.Equals(other.networks_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      hash ^= networks_.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // The diagnostic JSON form is meant for logs and debugging, not as a wire format.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage routes through InternalWriteTo, so the byte layout is defined only there.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Each entry is written with tag 10 by the codec; an empty list writes no bytes.
      networks_.WriteTo(ref output, _repeated_networks_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      // The codec adds one tag byte, a length prefix and the body for each entry, so an empty list
      // adds zero.
      size += networks_.CalculateSize(_repeated_networks_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(NetworkList other) {
      // A null argument is ignored, so merging null leaves this instance unchanged.
      if (other == null) {
        return;
      }
      // Entries from other are appended after the existing ones; duplicates are not removed.
      networks_.Add(other.networks_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage routes through InternalMergeFrom; reading into an instance that already has
      // data merges into it and does not clear it.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      // Wire type 4 is an end-group tag; returning here hands control back to an enclosing group
      // parse instead of treating it as a field.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Any tag not matched below is kept in the unknown field set so that newer fields
            // survive a read and rewrite unchanged.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // Tag 10 is field 1 with wire type 2 (1 << 3 | 2), so each length-delimited Network
          // entry is appended in the order it arrives on the wire.
          case 10: {
            networks_.AddEntriesFrom(ref input, _repeated_networks_codec);
            break;
          }
        }
      }
    }
  }

  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class NetworkResponse : pb::IMessage<NetworkResponse>
      , pb::IBufferMessage
  {
    private static readonly pb::MessageParser<NetworkResponse> _parser = new pb::MessageParser<NetworkResponse>(() => new NetworkResponse());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<NetworkResponse> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // The index selects this type's entry in the file descriptor, one position after
      // NetworkList.
      get { return global::CynoRo.HardwareMonitor.Grpc.Gen.HardwareMonitorReflection.Descriptor.MessageTypes[25]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public NetworkResponse() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public NetworkResponse(NetworkResponse other) : this() {
      // The nested Network is deep-copied so that edits to the clone never reach the original.
      network_ = other.network_ != null ? other.network_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public NetworkResponse Clone() {
      return new NetworkResponse(this);
    }

    /// <summary>Field number for the "Network" field.</summary>
    public const int NetworkFieldNumber = 1;
    private global::CynoRo.HardwareMonitor.Grpc.Gen.Network network_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::CynoRo.HardwareMonitor.Grpc.Gen.Network Network {
      get { return network_; }
      set {
        network_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as NetworkResponse);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(NetworkResponse other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // object.Equals treats two null Networks as equal and compares contents otherwise.
      if (!object.Equals(Network, other.Network)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // Only a non-null Network contributes, so a response with no Network hashes the same as a
      // new instance with no unknown fields.
      if (network_ != null) hash ^= Network.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // A null Network writes nothing at all, so an empty response reads back with Network still
      // null.
      if (network_ != null) {
        // The raw tag must match the one used in CalculateSize and InternalMergeFrom, or the sizes
        // and the parse disagree with the written bytes.
        output.WriteRawTag(10);
        output.WriteMessage(Network);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (network_ != null) {
        // The leading 1 is the single byte taken by tag 10; ComputeMessageSize adds the length
        // prefix and body of the nested Network.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Network);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(NetworkResponse other) {
      if (other == null) {
        return;
      }
      // Merging a null Network leaves this side untouched. Otherwise the nested message is merged,
      // not replaced, so fields set only here are kept.
      if (other.network_ != null) {
        if (network_ == null) {
          Network = new global::CynoRo.HardwareMonitor.Grpc.Gen.Network();
        }
        Network.MergeFrom(other.Network);
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // Tag 10 is field 1 with wire type 2. When the field repeats on the wire, each
          // occurrence merges into the same Network instead of replacing it.
          case 10: {
            // A new Network is created only on the first occurrence, so later occurrences merge
            // field by field into the existing one.
            if (network_ == null) {
              Network = new global::CynoRo.HardwareMonitor.Grpc.Gen.Network();
            }
            input.ReadMessage(Network);
            break;
          }
        }
      }
    }
  }

  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class HardwareList : pb::IMessage<HardwareList>
      , pb::IBufferMessage
  {
    private static readonly pb::MessageParser<HardwareList> _parser = new pb::MessageParser<HardwareList>(() => new HardwareList());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<HardwareList> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // The index selects this type's entry in the file descriptor, one position after
      // NetworkResponse.
      get { return global::CynoRo.HardwareMonitor.Grpc.Gen.HardwareMonitorReflection.Descriptor.MessageTypes[26]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public HardwareList() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public HardwareList(HardwareList other) : this() {
      // Every list is deep-cloned, so the copy and the source share no message instance.
      cpus_ = other.cpus_.Clone();
      rams_ = other.rams_.Clone();
      gpus_ = other.gpus_.Clone();
      disks_ = other.disks_.Clone();
      networks_ = other.networks_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public HardwareList Clone() {
      return new HardwareList(this);
    }

    /// <summary>Field number for the "Cpus" field.</summary>
    public const int CpusFieldNumber = 1;
    /// <summary>
    /// Tag 10 = field 1 &lt;&lt; 3 | 2, the length-delimited wire type used for nested messages.
    /// </summary>
    private static readonly pb::FieldCodec<global::CynoRo.HardwareMonitor.Grpc.Gen.Cpu> _repeated_cpus_codec
        = pb::FieldCodec.ForMessage(10, global::CynoRo.HardwareMonitor.Grpc.Gen.Cpu.Parser);
    private readonly pbc::RepeatedField<global::CynoRo.HardwareMonitor.Grpc.Gen.Cpu> cpus_ = new pbc::RepeatedField<global::CynoRo.HardwareMonitor.Grpc.Gen.Cpu>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::CynoRo.HardwareMonitor.Grpc.Gen.Cpu> Cpus {
      get { return cpus_; }
    }

    /// <summary>Field number for the "Rams" field.</summary>
    public const int RamsFieldNumber = 2;
    /// <summary>
    /// Tag 18 = field 2 &lt;&lt; 3 | 2.
    /// </summary>
    private static readonly pb::FieldCodec<global::CynoRo.HardwareMonitor.Grpc.Gen.Ram> _repeated_rams_codec
        = pb::FieldCodec.ForMessage(18, global::CynoRo.HardwareMonitor.Grpc.Gen.Ram.Parser);
    private readonly pbc::RepeatedField<global::CynoRo.HardwareMonitor.Grpc.Gen.Ram> rams_ = new pbc::RepeatedField<global::CynoRo.HardwareMonitor.Grpc.Gen.Ram>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::CynoRo.HardwareMonitor.Grpc.Gen.Ram> Rams {
      get { return rams_; }
    }

    /// <summary>Field number for the "Gpus" field.</summary>
    public const int GpusFieldNumber = 3;
    /// <summary>
    /// Tag 26 = field 3 &lt;&lt; 3 | 2.
    /// </summary>
    private static readonly pb::FieldCodec<global::CynoRo.HardwareMonitor.Grpc.Gen.Gpu> _repeated_gpus_codec
        = pb::FieldCodec.ForMessage(26, global::CynoRo.HardwareMonitor.Grpc.Gen.Gpu.Parser);
    private readonly pbc::RepeatedField<global::CynoRo.HardwareMonitor.Grpc.Gen.Gpu> gpus_ = new pbc::RepeatedField<global::CynoRo.HardwareMonitor.Grpc.Gen.Gpu>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::CynoRo.HardwareMonitor.Grpc.Gen.Gpu> Gpus {
      get { return gpus_; }
    }

    /// <summary>Field number for the "Disks" field.</summary>
    public const int DisksFieldNumber = 4;
    /// <summary>
    /// Tag 34 = field 4 &lt;&lt; 3 | 2.
    /// </summary>
    private static readonly pb::FieldCodec<global::CynoRo.HardwareMonitor.Grpc.Gen.Disk> _repeated_disks_codec
        = pb::FieldCodec.ForMessage(34, global::CynoRo.HardwareMonitor.Grpc.Gen.Disk.Parser);
    private readonly pbc::RepeatedField<global::CynoRo.HardwareMonitor.Grpc.Gen.Disk> disks_ = new pbc::RepeatedField<global::CynoRo.HardwareMonitor.Grpc.Gen.Disk>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::CynoRo.HardwareMonitor.Grpc.Gen.Disk> Disks {
      get { return disks_; }
    }

    /// <summary>Field number for the "Networks" field.</summary>
    public const int NetworksFieldNumber = 5;
    /// <summary>
    /// Tag 42 = field 5 &lt;&lt; 3 | 2. This Networks is field 5 here, unlike field 1 in
    /// NetworkList.
    /// </summary>
    private static readonly pb::FieldCodec<global::CynoRo.HardwareMonitor.Grpc.Gen.Network> _repeated_networks_codec
        = pb::FieldCodec.ForMessage(42, global::CynoRo.HardwareMonitor.Grpc.Gen.Network.Parser);
    private readonly pbc::RepeatedField<global::CynoRo.HardwareMonitor.Grpc.Gen.Network> networks_ = new pbc::RepeatedField<global::CynoRo.HardwareMonitor.Grpc.Gen.Network>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::CynoRo.HardwareMonitor.Grpc.Gen.Network> Networks {
      get { return networks_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as HardwareList);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(HardwareList other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // All five lists must match in order and content, along with the unknown fields, for two
      // lists to be equal.
      if(!cpus_.Equals(other.cpus_)) return false;
      if(!rams_.Equals(other.rams_)) return false;
      if(!gpus_.Equals(other.gpus_)) return false;
      if(!disks_.Equals(other.disks_)) return false;
      if(!networks_.Equals(other.networks_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // XOR combines the list hashes, so equal lists always give equal hashes, as Equals requires.
      hash ^= cpus_.GetHashCode();
      hash ^= rams_.GetHashCode();
      hash ^= gpus_.GetHashCode();
      hash ^= disks_.GetHashCode();
      hash ^= networks_.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in field-number order, and unknown fields go last, after all known
      // fields.
      cpus_.WriteTo(ref output, _repeated_cpus_codec);
      rams_.WriteTo(ref output, _repeated_rams_codec);
      gpus_.WriteTo(ref output, _repeated_gpus_codec);
      disks_.WriteTo(ref output, _repeated_disks_codec);
      networks_.WriteTo(ref output, _repeated_networks_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      size += cpus_.CalculateSize(_repeated_cpus_codec);
      size += rams_.CalculateSize(_repeated_rams_codec);
      size += gpus_.CalculateSize(_repeated_gpus_codec);
      size += disks_.CalculateSize(_repeated_disks_codec);
      size += networks_.CalculateSize(_repeated_networks_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(HardwareList other) {
      if (other == null) {
        return;
      }
      // Each list from other is appended to the matching list here, so merging the same inventory
      // twice doubles every entry.
      cpus_.Add(other.cpus_);
      rams_.Add(other.rams_);
      gpus_.Add(other.gpus_);
      disks_.Add(other.disks_);
      networks_.Add(other.networks_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // Each case tag must equal the tag given to the matching codec above, or the entries
          // fall into the unknown field set.
          case 10: {
            cpus_.AddEntriesFrom(ref input, _repeated_cpus_codec);
            break;
          }
          case 18: {
            rams_.AddEntriesFrom(ref input, _repeated_rams_codec);
            break;
          }
          case 26: {
            gpus_.AddEntriesFrom(ref input, _repeated_gpus_codec);
            break;
          }
          case 34: {
            disks_.AddEntriesFrom(ref input, _repeated_disks_codec);
            break;
          }
          case 42: {
            networks_.AddEntriesFrom(ref input, _repeated_networks_codec);
            break;
          }
        }
      }
    }
  }
  #endregion

}

#endregion Designer generated code
