/*
 * Holds one sync device's status as a protobuf message: an id string, an index, a board number,
 * three code strings, an optional nested incoming-signal status, a repeated list of port statuses
 * and a firmware version. Bytes come in through Parser or MergeFrom(CodedInputStream), which route
 * to InternalMergeFrom, and go out through WriteTo, which routes to InternalWriteTo. CalculateSize
 * must match InternalWriteTo exactly, because the library uses it to size buffers and nested
 * length prefixes. Scalars and strings at their default (zero or empty) are neither written nor
 * counted. Unrecognised tags are kept in _unknownFields and written back out, so a parse-and-write
 * round trip keeps them.
 */
using System;

namespace CynoRo.AdminService.Grpc;

[System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class SyncDeviceStatus : Google.Protobuf.IMessage<SyncDeviceStatus>, Google.Protobuf.IMessage, IEquatable<SyncDeviceStatus>, Google.Protobuf.IDeepCloneable<SyncDeviceStatus>, Google.Protobuf.IBufferMessage
{
    public const int DeviceIdFieldNumber = 1;
    public const int DeviceIndexFieldNumber = 2;
    public const int BoardIdFieldNumber = 3;
    public const int SyncModeCodeFieldNumber = 4;
    public const int SyncSourceCodeFieldNumber = 5;
    public const int LockStateCodeFieldNumber = 6;
    public const int IncomingSyncFieldNumber = 7;
    public const int PortsFieldNumber = 8;
    public const int FirmwareVersionFieldNumber = 9;

    public static Google.Protobuf.MessageParser<SyncDeviceStatus> Parser => _parser;
    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor => DisplaySyncReflection.Descriptor.MessageTypes[6];
    Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor => Descriptor;

    /// <summary>
    /// Stays null until an unrecognised tag is parsed or merged in, so every use of it checks for
    /// null first.
    /// </summary>
    private Google.Protobuf.UnknownFieldSet _unknownFields;
    private int deviceIndex_;
    private uint boardId_;
    private SyncIncomingSignalStatus incomingSync_;
    private string deviceId_ = "";
    private string syncModeCode_ = "";
    private string syncSourceCode_ = "";
    private string lockStateCode_ = "";
    private readonly Google.Protobuf.Collections.RepeatedField<SyncPortStatus> ports_ = new();
    private string firmwareVersion_ = "";

    public SyncDeviceStatus() {}
    /// <summary>
    /// Strings are immutable and can be shared, but the nested message and the port list are cloned
    /// so the copy and the original do not share mutable state.
    /// </summary>
    public SyncDeviceStatus(SyncDeviceStatus other) : this()
    {
        deviceId_ = other.deviceId_;
        deviceIndex_ = other.deviceIndex_;
        boardId_ = other.boardId_;
        syncModeCode_ = other.syncModeCode_;
        syncSourceCode_ = other.syncSourceCode_;
        lockStateCode_ = other.lockStateCode_;
        incomingSync_ = other.incomingSync_ != null ? other.incomingSync_.Clone() : null;
        ports_ = other.ports_.Clone();
        firmwareVersion_ = other.firmwareVersion_;
        _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
    }

    public SyncDeviceStatus Clone() => new(this);

    public string DeviceId
    {
        get => deviceId_;
        // Rejecting null keeps every string field non-null, which lets the Length checks in
        // hashing, sizing, writing and merging skip null tests.
        set => deviceId_ = value ?? throw new ArgumentNullException("value");
    }

    public int DeviceIndex
    {
        get => deviceIndex_;
        set => deviceIndex_ = value;
    }

    public uint BoardId
    {
        get => boardId_;
        set => boardId_ = value;
    }

    public string SyncModeCode
    {
        get => syncModeCode_;
        set => syncModeCode_ = value ?? throw new ArgumentNullException("value");
    }

    public string SyncSourceCode
    {
        get => syncSourceCode_;
        set => syncSourceCode_ = value ?? throw new ArgumentNullException("value");
    }

    public string LockStateCode
    {
        get => lockStateCode_;
        set => lockStateCode_ = value ?? throw new ArgumentNullException("value");
    }

    public SyncIncomingSignalStatus IncomingSync
    {
        get => incomingSync_;
        set => incomingSync_ = value;
    }

    /// <summary>
    /// There is no setter: callers change the port list in place, and the readonly field keeps the
    /// same instance that the parser and merge code append to.
    /// </summary>
    public Google.Protobuf.Collections.RepeatedField<SyncPortStatus> Ports => ports_;

    public string FirmwareVersion
    {
        get => firmwareVersion_;
        set => firmwareVersion_ = value ?? throw new ArgumentNullException("value");
    }

    public override bool Equals(object other) => Equals(other as SyncDeviceStatus);
    /// <summary>
    /// Compares every field, including the ports element by element and the unknown fields, so two
    /// messages that differ only in preserved unknown fields are not equal.
    /// </summary>
    public bool Equals(SyncDeviceStatus other)
    {
        if (other == null) return false;
        if (ReferenceEquals(other, this)) return true;
        if (DeviceId != other.DeviceId) return false;
        if (DeviceIndex != other.DeviceIndex) return false;
        if (BoardId != other.BoardId) return false;
        if (SyncModeCode != other.SyncModeCode) return false;
        if (SyncSourceCode != other.SyncSourceCode) return false;
        if (LockStateCode != other.LockStateCode) return false;
        if (!object.Equals(IncomingSync, other.IncomingSync)) return false;
        if (!ports_.Equals(other.ports_)) return false;
        if (FirmwareVersion != other.FirmwareVersion) return false;
        return object.Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// XORs the hashes of non-default fields only, so a field left at zero or empty adds nothing;
    /// an all-default message hashes to 1 XOR the empty port list's hash.
    /// </summary>
    public override int GetHashCode()
    {
        int hash = 1;
        if (DeviceId.Length != 0) hash ^= DeviceId.GetHashCode();
        if (DeviceIndex != 0) hash ^= DeviceIndex.GetHashCode();
        if (BoardId != 0) hash ^= BoardId.GetHashCode();
        if (SyncModeCode.Length != 0) hash ^= SyncModeCode.GetHashCode();
        if (SyncSourceCode.Length != 0) hash ^= SyncSourceCode.GetHashCode();
        if (LockStateCode.Length != 0) hash ^= LockStateCode.GetHashCode();
        if (IncomingSync != null) hash ^= IncomingSync.GetHashCode();
        hash ^= ports_.GetHashCode();
        if (FirmwareVersion.Length != 0) hash ^= FirmwareVersion.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    public override string ToString() => Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
    public void WriteTo(Google.Protobuf.CodedOutputStream output) => output.WriteRawMessage(this);

    /// <summary>
    /// Writes fields in ascending field number; each raw tag is the field number shifted left 3
    /// bits plus the wire type, e.g. 10 = (1 &lt;&lt; 3) | 2 for the length-delimited DeviceId.
    /// </summary>
    void Google.Protobuf.IBufferMessage.InternalWriteTo(ref Google.Protobuf.WriteContext output)
    {
        if (DeviceId.Length != 0)
        {
            output.WriteRawTag(10);
            output.WriteString(DeviceId);
        }
        if (DeviceIndex != 0)
        {
            // 16 = (2 << 3) | 0: DeviceIndex is a varint, so no length prefix follows the tag.
            output.WriteRawTag(16);
            output.WriteInt32(DeviceIndex);
        }
        if (BoardId != 0)
        {
            output.WriteRawTag(24);
            output.WriteUInt32(BoardId);
        }
        if (SyncModeCode.Length != 0)
        {
            output.WriteRawTag(34);
            output.WriteString(SyncModeCode);
        }
        if (SyncSourceCode.Length != 0)
        {
            output.WriteRawTag(42);
            output.WriteString(SyncSourceCode);
        }
        if (LockStateCode.Length != 0)
        {
            output.WriteRawTag(50);
            output.WriteString(LockStateCode);
        }
        if (IncomingSync != null)
        {
            output.WriteRawTag(58);
            output.WriteMessage(IncomingSync);
        }
        // The codec writes tag 66 before each element, so an empty list writes nothing and needs
        // no guard.
        ports_.WriteTo(ref output, _repeated_ports_codec);
        if (FirmwareVersion.Length != 0)
        {
            output.WriteRawTag(74);
            output.WriteString(FirmwareVersion);
        }
        // Unknown fields go last, after all known ones, the same place InternalMergeFrom collected
        // them from.
        if (_unknownFields != null) _unknownFields.WriteTo(ref output);
    }

    /// <summary>
    /// Each leading 1 is the one-byte tag, which is enough because every field number here is below
    /// 16. Example: DeviceId "ab" adds 1 + (1 length byte + 2 bytes) = 4.
    /// </summary>
    public int CalculateSize()
    {
        int size = 0;
        if (DeviceId.Length != 0) size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(DeviceId);
        // A negative DeviceIndex costs a 10-byte varint, because int32 values are sign-extended to
        // 64 bits on the wire.
        if (DeviceIndex != 0) size += 1 + Google.Protobuf.CodedOutputStream.ComputeInt32Size(DeviceIndex);
        if (BoardId != 0) size += 1 + Google.Protobuf.CodedOutputStream.ComputeUInt32Size(BoardId);
        if (SyncModeCode.Length != 0) size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(SyncModeCode);
        if (SyncSourceCode.Length != 0) size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(SyncSourceCode);
        if (LockStateCode.Length != 0) size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(LockStateCode);
        if (IncomingSync != null) size += 1 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(IncomingSync);
        size += ports_.CalculateSize(_repeated_ports_codec);
        if (FirmwareVersion.Length != 0) size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(FirmwareVersion);
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    /// <summary>
    /// Non-default values in other overwrite this one's, but an empty or zero value in other cannot
    /// clear a field here. IncomingSync is merged recursively rather than replaced.
    /// </summary>
    public void MergeFrom(SyncDeviceStatus other)
    {
        if (other == null) return;
        if (other.DeviceId.Length != 0) DeviceId = other.DeviceId;
        if (other.DeviceIndex != 0) DeviceIndex = other.DeviceIndex;
        if (other.BoardId != 0) BoardId = other.BoardId;
        if (other.SyncModeCode.Length != 0) SyncModeCode = other.SyncModeCode;
        if (other.SyncSourceCode.Length != 0) SyncSourceCode = other.SyncSourceCode;
        if (other.LockStateCode.Length != 0) LockStateCode = other.LockStateCode;
        if (other.IncomingSync != null)
        {
            if (IncomingSync == null) IncomingSync = new SyncIncomingSignalStatus();
            IncomingSync.MergeFrom(other.IncomingSync);
        }
        // Ports are appended, not replaced, so merging the same source twice leaves duplicate
        // entries.
        ports_.Add(other.ports_);
        if (other.FirmwareVersion.Length != 0) FirmwareVersion = other.FirmwareVersion;
        _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(Google.Protobuf.CodedInputStream input) => input.ReadRawMessage(this);

    /// <summary>
    /// ReadTag returns 0 at the end of the input or of the current length limit, which ends the
    /// loop. If a scalar tag repeats, the last value read wins.
    /// </summary>
    void Google.Protobuf.IBufferMessage.InternalMergeFrom(ref Google.Protobuf.ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            switch (tag)
            {
                case 10: DeviceId = input.ReadString(); break;
                case 16: DeviceIndex = input.ReadInt32(); break;
                case 24: BoardId = input.ReadUInt32(); break;
                case 34: SyncModeCode = input.ReadString(); break;
                case 42: SyncSourceCode = input.ReadString(); break;
                case 50: LockStateCode = input.ReadString(); break;
                // A repeated tag 58 merges into the existing nested message instead of replacing
                // it, which matches the behaviour of MergeFrom(SyncDeviceStatus).
                case 58:
                    if (IncomingSync == null) IncomingSync = new SyncIncomingSignalStatus();
                    input.ReadMessage(IncomingSync);
                    break;
                // Each occurrence of tag 66 appends the parsed SyncPortStatus entries to the
                // existing list.
                case 66: ports_.AddEntriesFrom(ref input, _repeated_ports_codec); break;
                case 74: FirmwareVersion = input.ReadString(); break;
                // Any other tag, including a known field number sent with an unexpected wire type,
                // is stored as an unknown field instead of causing an error.
                default:
                    _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }

    /// <summary>
    /// The factory produces an empty instance that the parser then fills through InternalMergeFrom.
    /// </summary>
    private static readonly Google.Protobuf.MessageParser<SyncDeviceStatus> _parser = new(() => new SyncDeviceStatus());
    /// <summary>
    /// 66 = (8 &lt;&lt; 3) | 2, the length-delimited tag for Ports; both writing and parsing use
    /// this codec for the list.
    /// </summary>
    private static readonly Google.Protobuf.FieldCodec<SyncPortStatus> _repeated_ports_codec = Google.Protobuf.FieldCodec.ForMessage(66, SyncPortStatus.Parser);
}
