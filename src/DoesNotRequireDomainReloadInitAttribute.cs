using System;

/// <summary>
/// Marks a static member whose value needs no reset when the engine skips the domain reload.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public sealed class DoesNotRequireDomainReloadInitAttribute : Attribute
{
}
