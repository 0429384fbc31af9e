/*
 * Three protobuf message classes, each of which reads, writes, compares, clones and merges its own
 * fields. The first holds a signal code, a presence flag and a frequency. The second holds a code
 * and two optional SyncTiming sub-messages. The third holds signal, status and comparison codes, a
 * presence flag and two frequencies. In each class, InternalMergeFrom fills the private fields
 * from tagged wire data, InternalWriteTo writes back only the fields that differ from their proto3
 * defaults, and CalculateSize must predict exactly the bytes InternalWriteTo produces; tags a
 * class does not know are kept in _unknownFields and written out again.
 */
using System;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

namespace CynoRo.AdminService.Grpc
{
    /// <summary>
    /// Flat message with three scalar fields; a value equal to its default ("", false, 0) is never
    /// put on the wire, so a sender cannot tell "unset" apart from "set to default".
    /// </summary>
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class SyncIncomingSignalStatus : IMessage<SyncIncomingSignalStatus>, IMessage, IEquatable<SyncIncomingSignalStatus>, IDeepCloneable<SyncIncomingSignalStatus>, IBufferMessage
    {
        /// <summary>
        /// Holds every field read with a tag this class has no case for, so re-serialising keeps
        /// them; stays null until the first such field arrives, and Equals, GetHashCode,
        /// CalculateSize and InternalWriteTo all treat null as "none".
        /// </summary>
        private UnknownFieldSet _unknownFields;

        /// <summary>Field number for the "frequency_hz" field.</summary>
        public const int FrequencyHzFieldNumber = 3;
        /// <summary>
        /// Wire field 3, a 64-bit fixed value; defaults to 0, and 0 is skipped when writing.
        /// </summary>
        private double frequencyHz_;

        /// <summary>Field number for the "is_present" field.</summary>
        public const int IsPresentFieldNumber = 2;
        /// <summary>
        /// Wire field 2, a varint; false is the default and is never written.
        /// </summary>
        private bool isPresent_;

        /// <summary>Field number for the "signal_code" field.</summary>
        public const int SignalCodeFieldNumber = 1;
        /// <summary>
        /// Wire field 1; starts as "" rather than null so the Length checks elsewhere never see
        /// null, and the setter keeps it that way.
        /// </summary>
        private string signalCode_ = "";

        /// <summary>
        /// Shared parser built by the static field at the end of the class; each parse it runs
        /// starts from a fresh, all-default instance.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static MessageParser<SyncIncomingSignalStatus> Parser { get { return _parser; } }

        /// <summary>
        /// Index 1 in the DisplaySyncReflection message list; if messages are reordered in that
        /// descriptor, this index and the ones in the other classes must change with it.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static MessageDescriptor Descriptor
        {
            get { return DisplaySyncReflection.Descriptor.MessageTypes[1]; }
        }

        /// <summary>
        /// Explicit interface form so code holding a plain IMessage reaches the same static
        /// descriptor.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        MessageDescriptor IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public SyncIncomingSignalStatus()
        {
        }

        /// <summary>
        /// Copy constructor used by Clone; strings are immutable and the other two fields are value
        /// types, so sharing or copying them is enough, while the unknown fields are cloned so that
        /// the two instances do not share one set.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public SyncIncomingSignalStatus(SyncIncomingSignalStatus other) : this()
        {
            signalCode_ = other.signalCode_;
            isPresent_ = other.isPresent_;
            frequencyHz_ = other.frequencyHz_;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        /// <summary>
        /// Returns an independent copy through the copy constructor; later changes to either object
        /// do not show in the other.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public SyncIncomingSignalStatus Clone() { return new SyncIncomingSignalStatus(this); }

        /// <summary>
        /// The setter rejects null through ProtoPreconditions.CheckNotNull, which throws
        /// ArgumentNullException, so signalCode_ is always a non-null string; use "" to mean "no
        /// code".
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string SignalCode
        {
            get { return signalCode_; }
            set { signalCode_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool IsPresent
        {
            get { return isPresent_; }
            set { isPresent_ = value; }
        }

        /// <summary>
        /// Stored as-is; any double, including NaN or infinities, is accepted and written as eight
        /// bytes when it is not equal to 0.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public double FrequencyHz
        {
            get { return frequencyHz_; }
            set { frequencyHz_ = value; }
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other) { return Equals(other as SyncIncomingSignalStatus); }

        /// <summary>
        /// Field-by-field equality; strings use ordinal ==, the double uses bitwise comparison, and
        /// unknown fields must match too, so two messages with the same known fields but different
        /// extra wire data are not equal.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(SyncIncomingSignalStatus other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(other, this)) return true;
            if (SignalCode != other.SignalCode) return false;
            if (IsPresent != other.IsPresent) return false;
            // Bitwise comparison makes NaN equal to a NaN with the same bits, and keeps 0.0 and
            // -0.0 apart, unlike the == operator.
            if (!ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(FrequencyHz, other.FrequencyHz)) return false;
            return object.Equals(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// Starts at 1 and XORs in the hash of each field that is not at its default, so an
        /// all-default message hashes to 1; equal messages give equal hashes because Equals checks
        /// the same fields.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode() {
            int result = 1;
            if (SignalCode.Length != 0) result ^= SignalCode.GetHashCode();
            if (IsPresent != false) result ^= IsPresent.GetHashCode();
            if (FrequencyHz != 0D) result ^= ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(FrequencyHz);
            if (_unknownFields != null) {
                result ^= _unknownFields.GetHashCode();
            }
            return result;
        }

        /// <summary>
        /// JSON form used by the DebuggerDisplay attribute on the class and by logging; not meant
        /// as a stable wire format.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        /// <summary>
        /// Routes through WriteRawMessage, which calls InternalWriteTo below; callers writing a
        /// message body normally get the size from CalculateSize first.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        /// <summary>
        /// Writes fields in field-number order, each as a precomputed tag byte, (field number
        /// &lt;&lt; 3) | wire type, then the value.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void IBufferMessage.InternalWriteTo(ref WriteContext output) {
            if (SignalCode.Length != 0) {
                // 10 = field 1 << 3 | 2 (length-delimited): a length prefix, then the UTF-8 bytes.
                output.WriteRawTag(10);
                output.WriteString(SignalCode);
            }
            if (IsPresent != false) {
                // 16 = field 2 << 3 | 0 (varint); true goes out as the single byte 1.
                output.WriteRawTag(16);
                output.WriteBool(IsPresent);
            }
            if (FrequencyHz != 0D) {
                // 25 = field 3 << 3 | 1 (64-bit); -0.0 compares equal to 0D above and so is
                // skipped, although Equals tells it apart from 0.0.
                output.WriteRawTag(25);
                output.WriteDouble(FrequencyHz);
            }
            // Unknown fields go last, after all known ones, in the order they were read.
            if (_unknownFields != null) {
                _unknownFields.WriteTo(ref output);
            }
        }

        /// <summary>
        /// Must stay in step with InternalWriteTo: each branch adds the same bytes that the
        /// matching write branch emits, or the length prefixes of enclosing messages will be wrong.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            int size = 0;
            if (SignalCode.Length != 0) {
                // One tag byte plus the length varint plus the UTF-8 bytes; for "AB" that is 1 +
                // (1 + 2) = 4.
                size += 1 + CodedOutputStream.ComputeStringSize(SignalCode);
            }
            if (IsPresent != false) {
                // One tag byte plus one varint byte for true.
                size += 1 + 1;
            }
            if (FrequencyHz != 0D) {
                // One tag byte plus eight fixed bytes, whatever the value.
                size += 1 + 8;
            }
            if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        /// <summary>
        /// Overlays other onto this: only fields that are not at their default in other replace
        /// ours, so merging can never reset a field to "", false or 0; a null other does nothing.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(SyncIncomingSignalStatus other) {
            if (other == null) {
                return;
            }
            if (other.SignalCode.Length != 0) {
                SignalCode = other.SignalCode;
            }
            if (other.IsPresent != false) {
                IsPresent = other.IsPresent;
            }
            if (other.FrequencyHz != 0D) {
                FrequencyHz = other.FrequencyHz;
            }
            // Unknown fields from both sides are combined, not replaced.
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// Reads from a stream through ReadRawMessage, which lands in InternalMergeFrom; existing
        /// values stay unless the input carries the same field.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        /// <summary>
        /// Reads tag after tag until ReadTag returns 0, meaning the end of the input or of this
        /// message's length limit.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void IBufferMessage.InternalMergeFrom(ref ParseContext input) {
            uint tag;
            // A tag seen twice is not an error; for these scalar fields the last value read wins.
            while ((tag = input.ReadTag()) != 0) {
                switch(tag) {
                    default:
                        // Any tag without a case, including a known field number sent with a
                        // different wire type, is stored in _unknownFields instead of being
                        // dropped.
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    case 10: {
                        SignalCode = input.ReadString();
                        break;
                    }
                    case 16: {
                        IsPresent = input.ReadBool();
                        break;
                    }
                    case 25: {
                        FrequencyHz = input.ReadDouble();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Created once; the factory gives the parser a blank instance to merge each input into.
        /// </summary>
        private static readonly MessageParser<SyncIncomingSignalStatus> _parser = new MessageParser<SyncIncomingSignalStatus>(() => new SyncIncomingSignalStatus());
    }

    /// <summary>
    /// Message with a code string and two SyncTiming sub-messages, each of which may be absent;
    /// absent sub-messages are null, not empty instances, and they are skipped when writing.
    /// </summary>
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class SyncValidationIssue : IMessage<SyncValidationIssue>, IMessage, IEquatable<SyncValidationIssue>, IDeepCloneable<SyncValidationIssue>, IBufferMessage
    {
        /// <summary>
        /// Same role as in the other classes: keeps unrecognised wire fields so they survive a
        /// re-serialise.
        /// </summary>
        private UnknownFieldSet _unknownFields;

        /// <summary>Field number for the "code" field.</summary>
        public const int CodeFieldNumber = 1;
        /// <summary>
        /// Wire field 1; kept non-null by the setter, "" when unset.
        /// </summary>
        private string code_ = "";

        /// <summary>Field number for the "expected_timing" field.</summary>
        public const int ExpectedTimingFieldNumber = 2;
        /// <summary>
        /// Wire field 2; null means "not present", which differs from an empty SyncTiming, because
        /// an empty one is still written as a zero-length field.
        /// </summary>
        private SyncTiming expectedTiming_;

        /// <summary>Field number for the "actual_timing" field.</summary>
        public const int ActualTimingFieldNumber = 3;
        /// <summary>
        /// Wire field 3; same null-means-absent rule as expectedTiming_.
        /// </summary>
        private SyncTiming actualTiming_;

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static MessageParser<SyncValidationIssue> Parser { get { return _parser; } }

        /// <summary>
        /// Index 2 in the DisplaySyncReflection message list.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static MessageDescriptor Descriptor
        {
            get { return DisplaySyncReflection.Descriptor.MessageTypes[2]; }
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        MessageDescriptor IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public SyncValidationIssue()
        {
        }

        /// <summary>
        /// Deep copy: each SyncTiming is cloned when present, so editing the copy's sub-messages
        /// leaves the original untouched; null stays null.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public SyncValidationIssue(SyncValidationIssue other) : this()
        {
            code_ = other.code_;
            expectedTiming_ = other.expectedTiming_ != null ? other.expectedTiming_.Clone() : null;
            actualTiming_ = other.actualTiming_ != null ? other.actualTiming_.Clone() : null;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public SyncValidationIssue Clone() { return new SyncValidationIssue(this); }

        /// <summary>
        /// Null is rejected with ArgumentNullException; "" is the empty value and is not written.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string Code
        {
            get { return code_; }
            set { code_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        /// <summary>
        /// Setter takes the reference as-is with no copy and accepts null, which clears the field;
        /// the caller and this message then share the same SyncTiming.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public SyncTiming ExpectedTiming
        {
            get { return expectedTiming_; }
            set { expectedTiming_ = value; }
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public SyncTiming ActualTiming
        {
            get { return actualTiming_; }
            set { actualTiming_ = value; }
        }

        /// <summary>
        /// Falls back to false for any object that is not a SyncValidationIssue, including null.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other) { return Equals(other as SyncValidationIssue); }

        /// <summary>
        /// Sub-messages compare through object.Equals, so two nulls are equal, null and an empty
        /// SyncTiming are not, and otherwise SyncTiming's own Equals decides.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(SyncValidationIssue other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(other, this)) return true;
            if (Code != other.Code) return false;
            if (!object.Equals(ExpectedTiming, other.ExpectedTiming)) return false;
            if (!object.Equals(ActualTiming, other.ActualTiming)) return false;
            return object.Equals(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// XORs in the hashes of the code and of each present sub-message; an absent sub-message
        /// adds nothing, so it and a default field hash alike.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode() {
            int result = 1;
            if (Code.Length != 0) result ^= Code.GetHashCode();
            if (expectedTiming_ != null) result ^= ExpectedTiming.GetHashCode();
            if (actualTiming_ != null) result ^= ActualTiming.GetHashCode();
            if (_unknownFields != null) {
                result ^= _unknownFields.GetHashCode();
            }
            return result;
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        /// <summary>
        /// Sub-messages are written as length-delimited fields: the tag, then the nested size, then
        /// the nested bytes.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void IBufferMessage.InternalWriteTo(ref WriteContext output) {
            if (Code.Length != 0) {
                output.WriteRawTag(10);
                output.WriteString(Code);
            }
            if (expectedTiming_ != null) {
                // 18 = field 2 << 3 | 2; written whenever the reference is non-null, even if the
                // SyncTiming inside is all default.
                output.WriteRawTag(18);
                output.WriteMessage(ExpectedTiming);
            }
            if (actualTiming_ != null) {
                // 26 = field 3 << 3 | 2, same rule as the expected timing.
                output.WriteRawTag(26);
                output.WriteMessage(ActualTiming);
            }
            if (_unknownFields != null) {
                _unknownFields.WriteTo(ref output);
            }
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            int size = 0;
            if (Code.Length != 0) {
                size += 1 + CodedOutputStream.ComputeStringSize(Code);
            }
            if (expectedTiming_ != null) {
                // ComputeMessageSize covers the nested body and its length prefix; the leading 1
                // is the tag byte.
                size += 1 + CodedOutputStream.ComputeMessageSize(ExpectedTiming);
            }
            if (actualTiming_ != null) {
                size += 1 + CodedOutputStream.ComputeMessageSize(ActualTiming);
            }
            if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        /// <summary>
        /// Strings overwrite only when non-empty; sub-messages are merged field by field, not
        /// replaced, so values already in our SyncTiming survive unless other sets them.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(SyncValidationIssue other) {
            if (other == null) {
                return;
            }
            if (other.Code.Length != 0) {
                Code = other.Code;
            }
            if (other.expectedTiming_ != null) {
                // A missing target sub-message is created empty first so there is something to
                // merge into.
                if (expectedTiming_ == null) {
                    ExpectedTiming = new SyncTiming();
                }
                ExpectedTiming.MergeFrom(other.ExpectedTiming);
            }
            if (other.actualTiming_ != null) {
                if (actualTiming_ == null) {
                    ActualTiming = new SyncTiming();
                }
                ActualTiming.MergeFrom(other.ActualTiming);
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        /// <summary>
        /// Same read loop as the other classes; here the two sub-message cases merge into an
        /// existing instance instead of replacing it.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void IBufferMessage.InternalMergeFrom(ref ParseContext input) {
            uint tag;
            while ((tag = input.ReadTag()) != 0) {
                switch(tag) {
                    default:
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    case 10: {
                        Code = input.ReadString();
                        break;
                    }
                    case 18: {
                        // If the tag appears twice, the second occurrence merges into the first
                        // instead of discarding it, matching how protobuf treats repeated
                        // sub-message fields.
                        if (expectedTiming_ == null) {
                            ExpectedTiming = new SyncTiming();
                        }
                        // ReadMessage reads the length prefix and limits the nested parse to that
                        // many bytes.
                        input.ReadMessage(ExpectedTiming);
                        break;
                    }
                    case 26: {
                        if (actualTiming_ == null) {
                            ActualTiming = new SyncTiming();
                        }
                        input.ReadMessage(ActualTiming);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Static parser behind the Parser property; each parse starts from a blank message.
        /// </summary>
        private static readonly MessageParser<SyncValidationIssue> _parser = new MessageParser<SyncValidationIssue>(() => new SyncValidationIssue());
    }

    /// <summary>
    /// Flat message with three strings, a presence flag and two doubles; fields are declared out of
    /// number order, but every read, write, merge and compare handles them in field numbers 1
    /// through 6.
    /// </summary>
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class SyncUpstreamStatus : IMessage<SyncUpstreamStatus>, IMessage, IEquatable<SyncUpstreamStatus>, IDeepCloneable<SyncUpstreamStatus>, IBufferMessage
    {
        private UnknownFieldSet _unknownFields;

        /// <summary>Field number for the "comparison_code" field.</summary>
        public const int ComparisonCodeFieldNumber = 4;
        /// <summary>
        /// Wire field 4; "" when unset, never null.
        /// </summary>
        private string comparisonCode_ = "";

        /// <summary>Field number for the "is_present" field.</summary>
        public const int IsPresentFieldNumber = 2;
        private bool isPresent_;

        /// <summary>Field number for the "measured_frequency_hz" field.</summary>
        public const int MeasuredFrequencyHzFieldNumber = 5;
        /// <summary>
        /// Wire field 5, written as 64-bit fixed when not 0.
        /// </summary>
        private double measuredFrequencyHz_;

        /// <summary>Field number for the "signal_code" field.</summary>
        public const int SignalCodeFieldNumber = 1;
        /// <summary>
        /// Wire field 1; "" when unset, never null.
        /// </summary>
        private string signalCode_ = "";

        /// <summary>Field number for the "status_code" field.</summary>
        public const int StatusCodeFieldNumber = 3;

        /// <summary>Field number for the "target_frequency_hz" field.</summary>
        public const int TargetFrequencyHzFieldNumber = 6;
        /// <summary>
        /// Wire field 6, written as 64-bit fixed when not 0.
        /// </summary>
        private double targetFrequencyHz_;

        /// <summary>
        /// Wire field 3; declared apart from its field-number constant, but used like the other
        /// strings: non-null, "" when unset.
        /// </summary>
        private string statusCode_ = "";

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static MessageParser<SyncUpstreamStatus> Parser { get { return _parser; } }

        /// <summary>
        /// Index 3 in the DisplaySyncReflection message list.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static MessageDescriptor Descriptor
        {
            get { return DisplaySyncReflection.Descriptor.MessageTypes[3]; }
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        MessageDescriptor IMessage.Descriptor
        {
            get { return Descriptor; }
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public SyncUpstreamStatus()
        {
        }

        /// <summary>
        /// All six fields are strings or value types, so a plain copy of each is a full copy; only
        /// the unknown fields need an explicit clone.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public SyncUpstreamStatus(SyncUpstreamStatus other) : this()
        {
            signalCode_ = other.signalCode_;
            isPresent_ = other.isPresent_;
            statusCode_ = other.statusCode_;
            comparisonCode_ = other.comparisonCode_;
            measuredFrequencyHz_ = other.measuredFrequencyHz_;
            targetFrequencyHz_ = other.targetFrequencyHz_;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public SyncUpstreamStatus Clone() { return new SyncUpstreamStatus(this); }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string SignalCode
        {
            get { return signalCode_; }
            set { signalCode_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool IsPresent
        {
            get { return isPresent_; }
            set { isPresent_ = value; }
        }

        /// <summary>
        /// Same null check as the other string properties; assigning null throws instead of storing
        /// it.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string StatusCode
        {
            get { return statusCode_; }
            set { statusCode_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string ComparisonCode
        {
            get { return comparisonCode_; }
            set { comparisonCode_ = ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public double MeasuredFrequencyHz
        {
            get { return measuredFrequencyHz_; }
            set { measuredFrequencyHz_ = value; }
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public double TargetFrequencyHz
        {
            get { return targetFrequencyHz_; }
            set { targetFrequencyHz_ = value; }
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other) { return Equals(other as SyncUpstreamStatus); }

        /// <summary>
        /// Compares all six fields in field order; both doubles use bitwise comparison, so NaN
        /// values with the same bits count as equal.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(SyncUpstreamStatus other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(other, this)) return true;
            if (SignalCode != other.SignalCode) return false;
            if (IsPresent != other.IsPresent) return false;
            if (StatusCode != other.StatusCode) return false;
            if (ComparisonCode != other.ComparisonCode) return false;
            if (!ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(MeasuredFrequencyHz, other.MeasuredFrequencyHz)) return false;
            if (!ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(TargetFrequencyHz, other.TargetFrequencyHz)) return false;
            return object.Equals(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// Default fields (empty strings, false, 0) add nothing to the XOR, so a message with only
        /// defaults and no unknown fields hashes to 1.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode() {
            int result = 1;
            if (SignalCode.Length != 0) result ^= SignalCode.GetHashCode();
            if (IsPresent != false) result ^= IsPresent.GetHashCode();
            if (StatusCode.Length != 0) result ^= StatusCode.GetHashCode();
            if (ComparisonCode.Length != 0) result ^= ComparisonCode.GetHashCode();
            if (MeasuredFrequencyHz != 0D) result ^= ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(MeasuredFrequencyHz);
            if (TargetFrequencyHz != 0D) result ^= ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(TargetFrequencyHz);
            if (_unknownFields != null) {
                result ^= _unknownFields.GetHashCode();
            }
            return result;
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        /// <summary>
        /// Tags follow the (field &lt;&lt; 3) | wire-type rule: 10, 26 and 34 are length-delimited
        /// strings for fields 1, 3 and 4; 16 is the varint bool; 41 and 49 are 64-bit doubles for
        /// fields 5 and 6.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void IBufferMessage.InternalWriteTo(ref WriteContext output) {
            if (SignalCode.Length != 0) {
                output.WriteRawTag(10);
                output.WriteString(SignalCode);
            }
            if (IsPresent != false) {
                output.WriteRawTag(16);
                output.WriteBool(IsPresent);
            }
            if (StatusCode.Length != 0) {
                output.WriteRawTag(26);
                output.WriteString(StatusCode);
            }
            if (ComparisonCode.Length != 0) {
                output.WriteRawTag(34);
                output.WriteString(ComparisonCode);
            }
            if (MeasuredFrequencyHz != 0D) {
                output.WriteRawTag(41);
                output.WriteDouble(MeasuredFrequencyHz);
            }
            if (TargetFrequencyHz != 0D) {
                output.WriteRawTag(49);
                output.WriteDouble(TargetFrequencyHz);
            }
            if (_unknownFields != null) {
                _unknownFields.WriteTo(ref output);
            }
        }

        /// <summary>
        /// Mirrors InternalWriteTo branch by branch; for example SignalCode "X" with IsPresent true
        /// and only MeasuredFrequencyHz set gives (1 + 1 + 1) + (1 + 1) + (1 + 8) = 14 bytes.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            int size = 0;
            if (SignalCode.Length != 0) {
                size += 1 + CodedOutputStream.ComputeStringSize(SignalCode);
            }
            if (IsPresent != false) {
                size += 1 + 1;
            }
            if (StatusCode.Length != 0) {
                size += 1 + CodedOutputStream.ComputeStringSize(StatusCode);
            }
            if (ComparisonCode.Length != 0) {
                size += 1 + CodedOutputStream.ComputeStringSize(ComparisonCode);
            }
            if (MeasuredFrequencyHz != 0D) {
                size += 1 + 8;
            }
            if (TargetFrequencyHz != 0D) {
                size += 1 + 8;
            }
            if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        /// <summary>
        /// As in the other classes, only non-default values in other are copied over, so a merge
        /// can set but never clear a field.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(SyncUpstreamStatus other) {
            if (other == null) {
                return;
            }
            if (other.SignalCode.Length != 0) {
                SignalCode = other.SignalCode;
            }
            if (other.IsPresent != false) {
                IsPresent = other.IsPresent;
            }
            if (other.StatusCode.Length != 0) {
                StatusCode = other.StatusCode;
            }
            if (other.ComparisonCode.Length != 0) {
                ComparisonCode = other.ComparisonCode;
            }
            if (other.MeasuredFrequencyHz != 0D) {
                MeasuredFrequencyHz = other.MeasuredFrequencyHz;
            }
            if (other.TargetFrequencyHz != 0D) {
                TargetFrequencyHz = other.TargetFrequencyHz;
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        /// <summary>
        /// Reads until tag 0; each known tag sets its field, the last occurrence wins, and anything
        /// else is kept in _unknownFields.
        /// </summary>
        [DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void IBufferMessage.InternalMergeFrom(ref ParseContext input) {
            uint tag;
            while ((tag = input.ReadTag()) != 0) {
                switch(tag) {
                    default:
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    case 10: {
                        SignalCode = input.ReadString();
                        break;
                    }
                    case 16: {
                        IsPresent = input.ReadBool();
                        break;
                    }
                    case 26: {
                        StatusCode = input.ReadString();
                        break;
                    }
                    case 34: {
                        ComparisonCode = input.ReadString();
                        break;
                    }
                    // 41 = field 5 << 3 | 1 (64-bit); the measured frequency.
                    case 41: {
                        MeasuredFrequencyHz = input.ReadDouble();
                        break;
                    }
                    // 49 = field 6 << 3 | 1 (64-bit); the target frequency.
                    case 49: {
                        TargetFrequencyHz = input.ReadDouble();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Built once per type; the factory gives each parse a fresh all-default message.
        /// </summary>
        private static readonly MessageParser<SyncUpstreamStatus> _parser = new MessageParser<SyncUpstreamStatus>(() => new SyncUpstreamStatus());
    }
}
