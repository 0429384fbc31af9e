/*
 * Declares the two unary gRPC calls of the network configuration service and wires them to
 * protobuf marshalling. GetNicInfo takes Empty and returns GetNicInfoResponse; ConfigureNic takes
 * ConfigureNicRequest and returns Empty. Server code subclasses NetworkConfigurationServiceBase,
 * overrides the calls it supports and passes the instance to a BindService overload, which pairs
 * each Method descriptor with the matching virtual method.
 */
using grpc = global::Grpc.Core;
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;
using pbwkt = global::Google.Protobuf.WellKnownTypes;

namespace CynoRo.AdminService.Grpc;

public static class NetworkConfigurationService
{
	private static readonly string __ServiceName = "brasarix.hub.admin.NetworkConfigurationService";

	/// <summary>
	/// For IBufferMessage types, sets the payload length from CalculateSize, writes into the
	/// context's buffer writer and then calls Complete with no argument. Other messages are turned
	/// into a byte array and handed to Complete in one step.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
	private static void __Helper_SerializeMessage(pb::IMessage message, grpc::SerializationContext context)
	{
		if (message is pb::IBufferMessage)
		{
			context.SetPayloadLength(message.CalculateSize());
			pb::MessageExtensions.WriteTo(message, context.GetBufferWriter());
			context.Complete();
			return;
		}
		context.Complete(pb::MessageExtensions.ToByteArray(message));
	}

	[global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
	private static class __Helper_MessageCache<T>
	{
		/// <summary>
		/// Evaluated once for each closed generic type T when the nested class is first used, so
		/// the reflection check is not repeated on every call.
		/// </summary>
		public static readonly bool IsBufferMessage = typeof(pb::IBufferMessage).IsAssignableFrom(typeof(T));
	}

	/// <summary>
	/// Parses buffer-capable messages straight from the read-only payload sequence and all others
	/// from a newly allocated byte array.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
	private static T __Helper_DeserializeMessage<T>(grpc::DeserializationContext context, pb::MessageParser<T> parser) where T : pb::IMessage<T>
	{
		if (__Helper_MessageCache<T>.IsBufferMessage)
		{
			return parser.ParseFrom(context.PayloadAsReadOnlySequence());
		}
		return parser.ParseFrom(context.PayloadAsNewBuffer());
	}

	/// <summary>
	/// One marshaller per message type, each pairing the shared serialiser with that type's static
	/// Parser. The Empty marshaller is reused for GetNicInfo's request and for ConfigureNic's
	/// response.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
	private static readonly grpc::Marshaller<pbwkt::Empty> __Marshaller_google_protobuf_Empty =
		grpc::Marshallers.Create<pbwkt::Empty>(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, pbwkt::Empty.Parser));

	[global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
	private static readonly grpc::Marshaller<GetNicInfoResponse> __Marshaller_cynoro_admin_GetNicInfoResponse =
		grpc::Marshallers.Create<GetNicInfoResponse>(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, GetNicInfoResponse.Parser));

	[global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
	private static readonly grpc::Marshaller<ConfigureNicRequest> __Marshaller_cynoro_admin_ConfigureNicRequest =
		grpc::Marshallers.Create<ConfigureNicRequest>(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, ConfigureNicRequest.Parser));

	/// <summary>
	/// Unary call: exactly one request message and one response message, identified by the service
	/// name plus the method name.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
	private static readonly grpc::Method<pbwkt::Empty, GetNicInfoResponse> __Method_GetNicInfo = new grpc::Method<pbwkt::Empty, GetNicInfoResponse>(
		grpc::MethodType.Unary,
		__ServiceName,
		"GetNicInfo",
		__Marshaller_google_protobuf_Empty,
		__Marshaller_cynoro_admin_GetNicInfoResponse);

	[global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
	private static readonly grpc::Method<ConfigureNicRequest, pbwkt::Empty> __Method_ConfigureNic = new grpc::Method<ConfigureNicRequest, pbwkt::Empty>(
		grpc::MethodType.Unary,
		__ServiceName,
		"ConfigureNic",
		__Marshaller_cynoro_admin_ConfigureNicRequest,
		__Marshaller_google_protobuf_Empty);

	public static pbr::ServiceDescriptor Descriptor => NetworkReflection.Descriptor.Services[0];

	[grpc::BindServiceMethod(typeof(NetworkConfigurationService), "BindService")]
	public abstract class NetworkConfigurationServiceBase
	{
		[global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
		public virtual global::System.Threading.Tasks.Task<GetNicInfoResponse> GetNicInfo(pbwkt::Empty request, grpc::ServerCallContext context)
		{
			// Default for a call that is not overridden: the client receives status Unimplemented.
			throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
		}

		[global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
		public virtual global::System.Threading.Tasks.Task<pbwkt::Empty> ConfigureNic(ConfigureNicRequest request, grpc::ServerCallContext context)
		{
			throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
		}
	}

	/// <summary>
	/// Builds a standalone service definition from the two Method descriptors and the instance's
	/// handlers.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
	public static grpc::ServerServiceDefinition BindService(NetworkConfigurationServiceBase serviceImpl)
	{
		return grpc::ServerServiceDefinition.CreateBuilder()
			.AddMethod(__Method_GetNicInfo, serviceImpl.GetNicInfo)
			.AddMethod(__Method_ConfigureNic, serviceImpl.ConfigureNic)
			.Build();
	}

	[global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
	public static void BindService(grpc::ServiceBinderBase serviceBinder, NetworkConfigurationServiceBase serviceImpl)
	{
		// When serviceImpl is null the methods are still registered, but with null handlers.
		serviceBinder.AddMethod(__Method_GetNicInfo, serviceImpl == null ? null : new grpc::UnaryServerMethod<pbwkt::Empty, GetNicInfoResponse>(serviceImpl.GetNicInfo));
		serviceBinder.AddMethod(__Method_ConfigureNic, serviceImpl == null ? null : new grpc::UnaryServerMethod<ConfigureNicRequest, pbwkt::Empty>(serviceImpl.ConfigureNic));
	}
}
