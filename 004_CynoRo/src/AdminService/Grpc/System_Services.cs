using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace CynoRo.AdminService.Grpc {
    /// <summary>
    /// Sets the start type of a Windows service without changing its running state.
    /// </summary>
    [DebuggerDisplay("{ToString(),nq}")]
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public sealed class ConfigureServiceStartTypeRequest : IMessage<ConfigureServiceStartTypeRequest>, IEquatable<ConfigureServiceStartTypeRequest>, IDeepCloneable<ConfigureServiceStartTypeRequest>, IBufferMessage {
        private static readonly MessageParser<ConfigureServiceStartTypeRequest> _parser =
            new MessageParser<ConfigureServiceStartTypeRequest>(() => new ConfigureServiceStartTypeRequest());

        public const int ServiceNameFieldNumber = 1;
        public const int StartModeFieldNumber = 2;

        private UnknownFieldSet _unknownFields;
        private string serviceName_ = "";
        private ServiceStartMode startMode_;

        public static MessageParser<ConfigureServiceStartTypeRequest> Parser => _parser;

        public static MessageDescriptor Descriptor => ServicesReflection.Descriptor.MessageTypes[4];

        MessageDescriptor IMessage.Descriptor => Descriptor;

        public ConfigureServiceStartTypeRequest() {
        }

        public ConfigureServiceStartTypeRequest(ConfigureServiceStartTypeRequest other) : this() {
            serviceName_ = other.serviceName_;
            startMode_ = other.startMode_;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        public ConfigureServiceStartTypeRequest Clone() => new ConfigureServiceStartTypeRequest(this);

        public string ServiceName {
            get => serviceName_;
            set => serviceName_ = ProtoPreconditions.CheckNotNull(value, "value");
        }

        public ServiceStartMode StartMode {
            get => startMode_;
            set => startMode_ = value;
        }

        public override bool Equals(object other) => Equals(other as ConfigureServiceStartTypeRequest);

        public bool Equals(ConfigureServiceStartTypeRequest other) {
            if (other == null) {
                return false;
            }
            if (ReferenceEquals(other, this)) {
                return true;
            }
            if (ServiceName != other.ServiceName) {
                return false;
            }
            if (StartMode != other.StartMode) {
                return false;
            }
            return Equals(_unknownFields, other._unknownFields);
        }

        public override int GetHashCode() {
            int hash = 1;
            if (ServiceName.Length != 0) {
                hash ^= ServiceName.GetHashCode();
            }
            if (StartMode != default(ServiceStartMode)) {
                hash ^= StartMode.GetHashCode();
            }
            if (_unknownFields != null) {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        public override string ToString() => JsonFormatter.ToDiagnosticString(this);

        public void WriteTo(CodedOutputStream output) {
            output.WriteRawMessage(this);
        }

        void IBufferMessage.InternalWriteTo(ref WriteContext output) {
            if (ServiceName.Length != 0) {
                output.WriteRawTag(10);
                output.WriteString(ServiceName);
            }
            if (StartMode != default(ServiceStartMode)) {
                output.WriteRawTag(16);
                output.WriteEnum((int)StartMode);
            }
            if (_unknownFields != null) {
                _unknownFields.WriteTo(ref output);
            }
        }

        public int CalculateSize() {
            int size = 0;
            if (ServiceName.Length != 0) {
                size += 1 + CodedOutputStream.ComputeStringSize(ServiceName);
            }
            if (StartMode != default(ServiceStartMode)) {
                size += 1 + CodedOutputStream.ComputeEnumSize((int)StartMode);
            }
            if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        public void MergeFrom(ConfigureServiceStartTypeRequest other) {
            if (other == null) {
                return;
            }
            if (other.ServiceName.Length != 0) {
                ServiceName = other.ServiceName;
            }
            if (other.StartMode != default(ServiceStartMode)) {
                StartMode = other.StartMode;
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        public void MergeFrom(CodedInputStream input) {
            input.ReadRawMessage(this);
        }

        void IBufferMessage.InternalMergeFrom(ref ParseContext input) {
            uint tag;
            while ((tag = input.ReadTag()) != 0) {
                switch (tag) {
                    case 10:
                        ServiceName = input.ReadString();
                        break;
                    case 16:
                        StartMode = (ServiceStartMode)input.ReadEnum();
                        break;
                    default:
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                }
            }
        }
    }

    [DebuggerDisplay("{ToString(),nq}")]
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public sealed class ConfigureServiceStartTypeResponse : IMessage<ConfigureServiceStartTypeResponse>, IEquatable<ConfigureServiceStartTypeResponse>, IDeepCloneable<ConfigureServiceStartTypeResponse>, IBufferMessage {
        private static readonly MessageParser<ConfigureServiceStartTypeResponse> _parser =
            new MessageParser<ConfigureServiceStartTypeResponse>(() => new ConfigureServiceStartTypeResponse());

        public const int SuccessFieldNumber = 1;

        private UnknownFieldSet _unknownFields;
        private bool success_;

        public static MessageParser<ConfigureServiceStartTypeResponse> Parser => _parser;

        public static MessageDescriptor Descriptor => ServicesReflection.Descriptor.MessageTypes[5];

        MessageDescriptor IMessage.Descriptor => Descriptor;

        public ConfigureServiceStartTypeResponse() {
        }

        public ConfigureServiceStartTypeResponse(ConfigureServiceStartTypeResponse other) : this() {
            success_ = other.success_;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        public ConfigureServiceStartTypeResponse Clone() => new ConfigureServiceStartTypeResponse(this);

        /// <summary>
        /// True if the start type change succeeded.
        /// </summary>
        public bool Success {
            get => success_;
            set => success_ = value;
        }

        public override bool Equals(object other) => Equals(other as ConfigureServiceStartTypeResponse);

        public bool Equals(ConfigureServiceStartTypeResponse other) {
            if (other == null) {
                return false;
            }
            if (ReferenceEquals(other, this)) {
                return true;
            }
            if (Success != other.Success) {
                return false;
            }
            return Equals(_unknownFields, other._unknownFields);
        }

        public override int GetHashCode() {
            int hash = 1;
            if (Success) {
                hash ^= Success.GetHashCode();
            }
            if (_unknownFields != null) {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        public override string ToString() => JsonFormatter.ToDiagnosticString(this);

        public void WriteTo(CodedOutputStream output) {
            output.WriteRawMessage(this);
        }

        void IBufferMessage.InternalWriteTo(ref WriteContext output) {
            if (Success) {
                output.WriteRawTag(8);
                output.WriteBool(Success);
            }
            if (_unknownFields != null) {
                _unknownFields.WriteTo(ref output);
            }
        }

        public int CalculateSize() {
            int size = 0;
            if (Success) {
                size += 2;
            }
            if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        public void MergeFrom(ConfigureServiceStartTypeResponse other) {
            if (other == null) {
                return;
            }
            if (other.Success) {
                Success = other.Success;
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        public void MergeFrom(CodedInputStream input) {
            input.ReadRawMessage(this);
        }

        void IBufferMessage.InternalMergeFrom(ref ParseContext input) {
            uint tag;
            while ((tag = input.ReadTag()) != 0) {
                if (tag == 8) {
                    Success = input.ReadBool();
                } else {
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                }
            }
        }
    }

    /// <summary>
    /// Starts a service, optionally with a start type to configure first.
    /// </summary>
    [DebuggerDisplay("{ToString(),nq}")]
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public sealed class StartServiceRequest : IMessage<StartServiceRequest>, IEquatable<StartServiceRequest>, IDeepCloneable<StartServiceRequest>, IBufferMessage {
        private static readonly MessageParser<StartServiceRequest> _parser =
            new MessageParser<StartServiceRequest>(() => new StartServiceRequest());

        private static readonly ServiceStartMode StartModeDefaultValue = ServiceStartMode.Auto;

        public const int ServiceNameFieldNumber = 1;
        public const int StartModeFieldNumber = 2;

        private UnknownFieldSet _unknownFields;
        private int _hasBits0;
        private string serviceName_ = "";
        private ServiceStartMode startMode_;

        public static MessageParser<StartServiceRequest> Parser => _parser;

        public static MessageDescriptor Descriptor => ServicesReflection.Descriptor.MessageTypes[6];

        MessageDescriptor IMessage.Descriptor => Descriptor;

        public StartServiceRequest() {
        }

        public StartServiceRequest(StartServiceRequest other) : this() {
            _hasBits0 = other._hasBits0;
            serviceName_ = other.serviceName_;
            startMode_ = other.startMode_;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        public StartServiceRequest Clone() => new StartServiceRequest(this);

        public string ServiceName {
            get => serviceName_;
            set => serviceName_ = ProtoPreconditions.CheckNotNull(value, "value");
        }

        public ServiceStartMode StartMode {
            get => (_hasBits0 & 1) != 0 ? startMode_ : StartModeDefaultValue;
            set {
                _hasBits0 |= 1;
                startMode_ = value;
            }
        }

        public bool HasStartMode => (_hasBits0 & 1) != 0;

        public void ClearStartMode() {
            _hasBits0 &= ~1;
        }

        public override bool Equals(object other) => Equals(other as StartServiceRequest);

        public bool Equals(StartServiceRequest other) {
            if (other == null) {
                return false;
            }
            if (ReferenceEquals(other, this)) {
                return true;
            }
            if (ServiceName != other.ServiceName) {
                return false;
            }
            if (StartMode != other.StartMode) {
                return false;
            }
            return Equals(_unknownFields, other._unknownFields);
        }

        public override int GetHashCode() {
            int hash = 1;
            if (ServiceName.Length != 0) {
                hash ^= ServiceName.GetHashCode();
            }
            if (HasStartMode) {
                hash ^= StartMode.GetHashCode();
            }
            if (_unknownFields != null) {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        public override string ToString() => JsonFormatter.ToDiagnosticString(this);

        public void WriteTo(CodedOutputStream output) {
            output.WriteRawMessage(this);
        }

        void IBufferMessage.InternalWriteTo(ref WriteContext output) {
            if (ServiceName.Length != 0) {
                output.WriteRawTag(10);
                output.WriteString(ServiceName);
            }
            if (HasStartMode) {
                output.WriteRawTag(16);
                output.WriteEnum((int)StartMode);
            }
            if (_unknownFields != null) {
                _unknownFields.WriteTo(ref output);
            }
        }

        public int CalculateSize() {
            int size = 0;
            if (ServiceName.Length != 0) {
                size += 1 + CodedOutputStream.ComputeStringSize(ServiceName);
            }
            if (HasStartMode) {
                size += 1 + CodedOutputStream.ComputeEnumSize((int)StartMode);
            }
            if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        public void MergeFrom(StartServiceRequest other) {
            if (other == null) {
                return;
            }
            if (other.ServiceName.Length != 0) {
                ServiceName = other.ServiceName;
            }
            if (other.HasStartMode) {
                StartMode = other.StartMode;
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        public void MergeFrom(CodedInputStream input) {
            input.ReadRawMessage(this);
        }

        void IBufferMessage.InternalMergeFrom(ref ParseContext input) {
            uint tag;
            while ((tag = input.ReadTag()) != 0) {
                switch (tag) {
                    case 10:
                        ServiceName = input.ReadString();
                        break;
                    case 16:
                        StartMode = (ServiceStartMode)input.ReadEnum();
                        break;
                    default:
                        _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                }
            }
        }
    }

    [DebuggerDisplay("{ToString(),nq}")]
    [DebuggerNonUserCode]
    [GeneratedCode("protoc", null)]
    public sealed class StartServiceResponse : IMessage<StartServiceResponse>, IEquatable<StartServiceResponse>, IDeepCloneable<StartServiceResponse>, IBufferMessage {
        private static readonly MessageParser<StartServiceResponse> _parser =
            new MessageParser<StartServiceResponse>(() => new StartServiceResponse());

        public const int SuccessFieldNumber = 1;

        private UnknownFieldSet _unknownFields;
        private bool success_;

        public static MessageParser<StartServiceResponse> Parser => _parser;

        public static MessageDescriptor Descriptor => ServicesReflection.Descriptor.MessageTypes[7];

        MessageDescriptor IMessage.Descriptor => Descriptor;

        public StartServiceResponse() {
        }

        public StartServiceResponse(StartServiceResponse other) : this() {
            success_ = other.success_;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        public StartServiceResponse Clone() => new StartServiceResponse(this);

        public bool Success {
            get => success_;
            set => success_ = value;
        }

        public override bool Equals(object other) => Equals(other as StartServiceResponse);

        public bool Equals(StartServiceResponse other) {
            if (other == null) {
                return false;
            }
            if (ReferenceEquals(other, this)) {
                return true;
            }
            if (Success != other.Success) {
                return false;
            }
            return Equals(_unknownFields, other._unknownFields);
        }

        public override int GetHashCode() {
            int hash = 1;
            if (Success) {
                hash ^= Success.GetHashCode();
            }
            if (_unknownFields != null) {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        public override string ToString() => JsonFormatter.ToDiagnosticString(this);

        public void WriteTo(CodedOutputStream output) {
            output.WriteRawMessage(this);
        }

        void IBufferMessage.InternalWriteTo(ref WriteContext output) {
            if (Success) {
                output.WriteRawTag(8);
                output.WriteBool(Success);
            }
            if (_unknownFields != null) {
                _unknownFields.WriteTo(ref output);
            }
        }

        public int CalculateSize() {
            int size = 0;
            if (Success) {
                size += 2;
            }
            if (_unknownFields != null) {
                size += _unknownFields.CalculateSize();
            }
            return size;
        }

        public void MergeFrom(StartServiceResponse other) {
            if (other == null) {
                return;
            }
            if (other.Success) {
                Success = other.Success;
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        public void MergeFrom(CodedInputStream input) {
            input.ReadRawMessage(this);
        }

        void IBufferMessage.InternalMergeFrom(ref ParseContext input) {
            uint tag;
            while ((tag = input.ReadTag()) != 0) {
                if (tag == 8) {
                    Success = input.ReadBool();
                } else {
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                }
            }
        }
    }
}
