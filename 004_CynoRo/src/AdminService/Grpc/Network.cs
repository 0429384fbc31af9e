/*
 * Defines two protobuf message classes for the admin network API: GetNicInfoResponse carries a
 * list of NicInfo messages, and ConfigureNicRequest carries an interface name, an optional new
 * name, addressing and DNS settings, and a list of DNS servers. Each class reads and writes the
 * protobuf binary wire format through IBufferMessage. WriteTo and MergeFrom(CodedInputStream) hand
 * off to InternalWriteTo and InternalMergeFrom. CalculateSize must agree byte for byte with what
 * InternalWriteTo emits, so callers can size buffers before writing. Tags the parser does not
 * handle are kept in _unknownFields and written back out, so those fields are not lost when a
 * message is parsed and then written again.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;

namespace CynoRo.AdminService.Grpc;

[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class GetNicInfoResponse : pb::IMessage<GetNicInfoResponse>, pb::IBufferMessage
{
	/// <summary>
	/// Shared parser whose factory makes a fresh empty instance for each parse. It is exposed
	/// through Parser and used by the gRPC marshallers and by the codec for nested NicInfo entries.
	/// </summary>
	private static readonly pb::MessageParser<GetNicInfoResponse> _parser = new pb::MessageParser<GetNicInfoResponse>(() => new GetNicInfoResponse());
	/// <summary>
	/// Holds wire fields whose tags this class does not handle. It stays null until such a field is
	/// seen, which is why every use checks for null first.
	/// </summary>
	private pb::UnknownFieldSet _unknownFields;

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public static pb::MessageParser<GetNicInfoResponse> Parser => _parser;

	/// <summary>
	/// Resolved by index into NetworkReflection.Descriptor.MessageTypes, so the index must match
	/// this message's position in that list.
	/// </summary>
	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public static pbr::MessageDescriptor Descriptor => NetworkReflection.Descriptor.MessageTypes[1];

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	pbr::MessageDescriptor pb::IMessage.Descriptor => Descriptor;

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public GetNicInfoResponse()
	{
	}

	/// <summary>
	/// Clones the repeated list instead of sharing it, so appending to the copy's NetworkInterfaces
	/// does not change this instance's list. Unknown fields are cloned the same way.
	/// </summary>
	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public GetNicInfoResponse(GetNicInfoResponse other) : this()
	{
		networkInterfaces_ = other.networkInterfaces_.Clone();
		_unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
	}

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public GetNicInfoResponse Clone() => new GetNicInfoResponse(this);

	public const int NetworkInterfacesFieldNumber = 1;
	/// <summary>
	/// Tag 10 is field 1 with wire type 2 (length-delimited): (1 &lt;&lt; 3) | 2 = 10. Each NicInfo
	/// is therefore written as its own length-prefixed submessage and read back with
	/// NicInfo.Parser.
	/// </summary>
	private static readonly pb::FieldCodec<NicInfo> _repeated_networkInterfaces_codec = pb::FieldCodec.ForMessage(10, NicInfo.Parser);
	/// <summary>
	/// The list is created once and is readonly, so it is changed in place and never replaced;
	/// NetworkInterfaces exposes this same instance.
	/// </summary>
	private readonly pbc::RepeatedField<NicInfo> networkInterfaces_ = new pbc::RepeatedField<NicInfo>();

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public pbc::RepeatedField<NicInfo> NetworkInterfaces => networkInterfaces_;

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public override bool Equals(object other) => Equals(other as GetNicInfoResponse);

	/// <summary>
	/// Compares the lists element by element, then the unknown fields. Two messages with equal
	/// lists but different unrecognised data are therefore not equal.
	/// </summary>
	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public bool Equals(GetNicInfoResponse other)
	{
		if (ReferenceEquals(other, null)) return false;
		if (ReferenceEquals(other, this)) return true;
		if (!networkInterfaces_.Equals(other.networkInterfaces_)) return false;
		return Equals(_unknownFields, other._unknownFields);
	}

	/// <summary>
	/// Starts from 1 and XORs in the hash of each part, so messages that are equal under Equals get
	/// equal hashes.
	/// </summary>
	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public override int GetHashCode()
	{
		int hash = 1;
		hash ^= networkInterfaces_.GetHashCode();
		if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
		return hash;
	}

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public override string ToString() => pb::JsonFormatter.ToDiagnosticString(this);

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public void WriteTo(pb::CodedOutputStream output)
	{
		// The stream's raw-message writer calls back into InternalWriteTo below.
		output.WriteRawMessage(this);
	}

	/// <summary>
	/// Writes the list first and unknown fields last. An empty list writes nothing, so an empty
	/// message with no unknown fields encodes to zero bytes.
	/// </summary>
	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
	{
		networkInterfaces_.WriteTo(ref output, _repeated_networkInterfaces_codec);
		if (_unknownFields != null) _unknownFields.WriteTo(ref output);
	}

	/// <summary>
	/// Mirrors InternalWriteTo step for step; for an empty list and no unknown fields it returns 0.
	/// </summary>
	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public int CalculateSize()
	{
		int size = 0;
		size += networkInterfaces_.CalculateSize(_repeated_networkInterfaces_codec);
		if (_unknownFields != null) size += _unknownFields.CalculateSize();
		return size;
	}

	/// <summary>
	/// Appends the other message's entries instead of replacing them. Merging a message with two
	/// interfaces into one that has one interface gives three. A null argument is ignored.
	/// </summary>
	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public void MergeFrom(GetNicInfoResponse other)
	{
		if (other == null) return;
		networkInterfaces_.Add(other.networkInterfaces_);
		_unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
	}

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public void MergeFrom(pb::CodedInputStream input)
	{
		input.ReadRawMessage(this);
	}

	/// <summary>
	/// Reads tag by tag until ReadTag returns 0 at the end of the input. Each tag 10 appends
	/// NicInfo entries; any other tag is stored in _unknownFields rather than dropped.
	/// </summary>
	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
	{
		uint tag;
		while ((tag = input.ReadTag()) != 0)
		{
			switch (tag)
			{
				default:
					_unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
					break;
				case 10:
					networkInterfaces_.AddEntriesFrom(ref input, _repeated_networkInterfaces_codec);
					break;
			}
		}
	}
}

/// <summary>
/// InterfaceName has no presence tracking and counts as unset when empty. NewName, IpAddress,
/// Gateway and SubnetMask track presence through a null backing field, so their HasX property tells
/// an explicit empty string apart from a missing value.
/// </summary>
[global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class ConfigureNicRequest : pb::IMessage<ConfigureNicRequest>, pb::IBufferMessage
{
	private static readonly pb::MessageParser<ConfigureNicRequest> _parser = new pb::MessageParser<ConfigureNicRequest>(() => new ConfigureNicRequest());
	private pb::UnknownFieldSet _unknownFields;

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public static pb::MessageParser<ConfigureNicRequest> Parser => _parser;

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public static pbr::MessageDescriptor Descriptor => NetworkReflection.Descriptor.MessageTypes[2];

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	pbr::MessageDescriptor pb::IMessage.Descriptor => Descriptor;

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public ConfigureNicRequest()
	{
	}

	/// <summary>
	/// Strings are assigned directly because they are immutable; the DNS list is cloned so the copy
	/// can be edited on its own. Null presence fields stay null in the copy, so its HasX results
	/// match this instance.
	/// </summary>
	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public ConfigureNicRequest(ConfigureNicRequest other) : this()
	{
		interfaceName_ = other.interfaceName_;
		newName_ = other.newName_;
		isDhcp_ = other.isDhcp_;
		ipAddress_ = other.ipAddress_;
		gateway_ = other.gateway_;
		subnetMask_ = other.subnetMask_;
		isDnsAuto_ = other.isDnsAuto_;
		dnsServers_ = other.dnsServers_.Clone();
		_unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
	}

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public ConfigureNicRequest Clone() => new ConfigureNicRequest(this);

	public const int InterfaceNameFieldNumber = 1;
	/// <summary>
	/// Starts as an empty string, and the setter rejects null, so InterfaceName is never null;
	/// empty means the field is not sent.
	/// </summary>
	private string interfaceName_ = "";

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public string InterfaceName
	{
		get { return interfaceName_; }
		set { interfaceName_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
	}

	public const int NewNameFieldNumber = 2;
	private static readonly string NewNameDefaultValue = "";
	/// <summary>
	/// Null means the field was never set. The getter then returns the empty default while
	/// HasNewName reports false.
	/// </summary>
	private string newName_;

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public string NewName
	{
		get { return newName_ ?? NewNameDefaultValue; }
		set { newName_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
	}

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public bool HasNewName => newName_ != null;

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public void ClearNewName()
	{
		// Resetting to null rather than to an empty string makes HasNewName false again and stops
		// the field from being written.
		newName_ = null;
	}

	public const int IsDhcpFieldNumber = 3;
	/// <summary>
	/// A plain bool with no presence: false is the default and is never written to the wire, so
	/// false and "not sent" cannot be told apart.
	/// </summary>
	private bool isDhcp_;

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public bool IsDhcp
	{
		get { return isDhcp_; }
		set { isDhcp_ = value; }
	}

	public const int IpAddressFieldNumber = 4;
	private static readonly string IpAddressDefaultValue = "";
	private string ipAddress_;

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public string IpAddress
	{
		get { return ipAddress_ ?? IpAddressDefaultValue; }
		set { ipAddress_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
	}

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public bool HasIpAddress => ipAddress_ != null;

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public void ClearIpAddress()
	{
		ipAddress_ = null;
	}

	public const int GatewayFieldNumber = 5;
	private static readonly string GatewayDefaultValue = "";
	private string gateway_;

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public string Gateway
	{
		get { return gateway_ ?? GatewayDefaultValue; }
		set { gateway_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
	}

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public bool HasGateway => gateway_ != null;

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public void ClearGateway()
	{
		gateway_ = null;
	}

	public const int SubnetMaskFieldNumber = 6;
	private static readonly string SubnetMaskDefaultValue = "";
	private string subnetMask_;

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public string SubnetMask
	{
		get { return subnetMask_ ?? SubnetMaskDefaultValue; }
		set { subnetMask_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
	}

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public bool HasSubnetMask => subnetMask_ != null;

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public void ClearSubnetMask()
	{
		subnetMask_ = null;
	}

	public const int IsDnsAutoFieldNumber = 7;
	private bool isDnsAuto_;

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public bool IsDnsAuto
	{
		get { return isDnsAuto_; }
		set { isDnsAuto_ = value; }
	}

	public const int DnsServersFieldNumber = 8;
	/// <summary>
	/// Tag 66 = (8 &lt;&lt; 3) | 2: field 8, length-delimited, written once for each DNS server
	/// string.
	/// </summary>
	private static readonly pb::FieldCodec<string> _repeated_dnsServers_codec = pb::FieldCodec.ForString(66);
	private readonly pbc::RepeatedField<string> dnsServers_ = new pbc::RepeatedField<string>();

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public pbc::RepeatedField<string> DnsServers => dnsServers_;

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public override bool Equals(object other) => Equals(other as ConfigureNicRequest);

	/// <summary>
	/// Compares through the public getters in field order, then the DNS list, then unknown fields.
	/// </summary>
	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public bool Equals(ConfigureNicRequest other)
	{
		if (ReferenceEquals(other, null)) return false;
		if (ReferenceEquals(other, this)) return true;
		if (InterfaceName != other.InterfaceName) return false;
		if (NewName != other.NewName) return false;
		if (IsDhcp != other.IsDhcp) return false;
		if (IpAddress != other.IpAddress) return false;
		if (Gateway != other.Gateway) return false;
		if (SubnetMask != other.SubnetMask) return false;
		if (IsDnsAuto != other.IsDnsAuto) return false;
		if (!dnsServers_.Equals(other.dnsServers_)) return false;
		return Equals(_unknownFields, other._unknownFields);
	}

	/// <summary>
	/// Mixes in only fields that would be written: InterfaceName when non-empty, presence fields
	/// when set and bools when true.
	/// </summary>
	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public override int GetHashCode()
	{
		int hash = 1;
		if (InterfaceName.Length != 0) hash ^= InterfaceName.GetHashCode();
		if (HasNewName) hash ^= NewName.GetHashCode();
		if (IsDhcp) hash ^= IsDhcp.GetHashCode();
		if (HasIpAddress) hash ^= IpAddress.GetHashCode();
		if (HasGateway) hash ^= Gateway.GetHashCode();
		if (HasSubnetMask) hash ^= SubnetMask.GetHashCode();
		if (IsDnsAuto) hash ^= IsDnsAuto.GetHashCode();
		hash ^= dnsServers_.GetHashCode();
		if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
		return hash;
	}

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public override string ToString() => pb::JsonFormatter.ToDiagnosticString(this);

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public void WriteTo(pb::CodedOutputStream output)
	{
		output.WriteRawMessage(this);
	}

	/// <summary>
	/// Emits fields in field-number order and skips defaults. Each raw tag is (field number
	/// &lt;&lt; 3) | wire type; for example, IsDhcp is field 3 varint, giving 24, and Gateway is
	/// field 5 length-delimited, giving 42. A request with only InterfaceName set writes tag 10 and
	/// the string, and nothing else.
	/// </summary>
	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
	{
		if (InterfaceName.Length != 0)
		{
			output.WriteRawTag(10);
			output.WriteString(InterfaceName);
		}
		if (HasNewName)
		{
			output.WriteRawTag(18);
			output.WriteString(NewName);
		}
		if (IsDhcp)
		{
			output.WriteRawTag(24);
			output.WriteBool(IsDhcp);
		}
		if (HasIpAddress)
		{
			output.WriteRawTag(34);
			output.WriteString(IpAddress);
		}
		if (HasGateway)
		{
			output.WriteRawTag(42);
			output.WriteString(Gateway);
		}
		if (HasSubnetMask)
		{
			output.WriteRawTag(50);
			output.WriteString(SubnetMask);
		}
		if (IsDnsAuto)
		{
			output.WriteRawTag(56);
			output.WriteBool(IsDnsAuto);
		}
		dnsServers_.WriteTo(ref output, _repeated_dnsServers_codec);
		if (_unknownFields != null) _unknownFields.WriteTo(ref output);
	}

	/// <summary>
	/// Adds one byte for each tag, because every tag here is below 128 and fits in a single varint
	/// byte. Strings also add their length prefix and bytes, and a true bool costs 1 + 1 bytes.
	/// This must stay in step with InternalWriteTo.
	/// </summary>
	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public int CalculateSize()
	{
		int size = 0;
		if (InterfaceName.Length != 0) size += 1 + pb::CodedOutputStream.ComputeStringSize(InterfaceName);
		if (HasNewName) size += 1 + pb::CodedOutputStream.ComputeStringSize(NewName);
		if (IsDhcp) size += 1 + 1;
		if (HasIpAddress) size += 1 + pb::CodedOutputStream.ComputeStringSize(IpAddress);
		if (HasGateway) size += 1 + pb::CodedOutputStream.ComputeStringSize(Gateway);
		if (HasSubnetMask) size += 1 + pb::CodedOutputStream.ComputeStringSize(SubnetMask);
		if (IsDnsAuto) size += 1 + 1;
		size += dnsServers_.CalculateSize(_repeated_dnsServers_codec);
		if (_unknownFields != null) size += _unknownFields.CalculateSize();
		return size;
	}

	/// <summary>
	/// Copies only the fields that are set in other: a non-empty InterfaceName, present optional
	/// strings and true bools. Because false is never copied, merging a request with IsDhcp false
	/// into one with IsDhcp true leaves it true. DNS servers are appended, not replaced.
	/// </summary>
	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public void MergeFrom(ConfigureNicRequest other)
	{
		if (other == null) return;
		if (other.InterfaceName.Length != 0) InterfaceName = other.InterfaceName;
		if (other.HasNewName) NewName = other.NewName;
		if (other.IsDhcp) IsDhcp = other.IsDhcp;
		if (other.HasIpAddress) IpAddress = other.IpAddress;
		if (other.HasGateway) Gateway = other.Gateway;
		if (other.HasSubnetMask) SubnetMask = other.SubnetMask;
		if (other.IsDnsAuto) IsDnsAuto = other.IsDnsAuto;
		dnsServers_.Add(other.dnsServers_);
		_unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
	}

	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	public void MergeFrom(pb::CodedInputStream input)
	{
		input.ReadRawMessage(this);
	}

	/// <summary>
	/// Scalar cases overwrite, so if a tag repeats in the input the last value wins; tag 66 appends
	/// to the DNS list. The optional strings are set through their properties, so their HasX
	/// becomes true even when the wire value is an empty string.
	/// </summary>
	[global::System.Diagnostics.DebuggerNonUserCode]
	[global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
	void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
	{
		uint tag;
		while ((tag = input.ReadTag()) != 0)
		{
			switch (tag)
			{
				default:
					_unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
					break;
				case 10:
					InterfaceName = input.ReadString();
					break;
				case 18:
					NewName = input.ReadString();
					break;
				case 24:
					IsDhcp = input.ReadBool();
					break;
				case 34:
					IpAddress = input.ReadString();
					break;
				case 42:
					Gateway = input.ReadString();
					break;
				case 50:
					SubnetMask = input.ReadString();
					break;
				case 56:
					IsDnsAuto = input.ReadBool();
					break;
				case 66:
					dnsServers_.AddEntriesFrom(ref input, _repeated_dnsServers_codec);
					break;
			}
		}
	}
}
