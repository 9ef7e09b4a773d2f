namespace Core.Networking.Rest.Internal
{
  using System;
  using System.Reflection;

  using Core.Networking.Rest.Internal.Entities;
  using Core.Types;

  /// <summary>
  /// Looks up service and method call details for a client call interface. The contract annotation
  /// ties both outputs to the result: both are non-null on true and null on false.
  /// </summary>
  internal interface IClientCallMethodRepository
  {
    /// <summary>
    /// Tries to get method details
    /// </summary>
    /// <param name="serviceType">
    /// type with client call interface
    /// </param>
    /// <param name="mi">
    /// method info to get details for
    /// </param>
    /// <param name="serviceName">
    /// service name as defined in attribute <see cref="Core.Networking.Rest.Attributes.ServiceContractAttribute"/>
    /// </param>
    /// <param name="methodCallInfo">
    /// method details
    /// </param>
    /// <returns>
    /// true on succes and returning serviceName and methodCallInfo,
    /// else false and serviceName and methodCallInfo set to null
    /// </returns>
    [ContractAnnotation("=>true,serviceName:notnull,methodCallInfo:notnull; =>false, serviceName:null,methodCallInfo:null")]
    bool TryGet(Type serviceType, [NotNull] MethodInfo mi, [CanBeNull] out string serviceName, [CanBeNull] out MethodCallInfo methodCallInfo);
  }
}
