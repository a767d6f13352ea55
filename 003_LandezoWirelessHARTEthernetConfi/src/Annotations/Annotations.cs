/*
 * Two flag enumerations whose members combine bitwise to describe kinds and targets of implicit
 * use.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Landezo.WirelessHART_Ethernet_Configurator.Annotations {
[Flags()]
public enum ImplicitUseKindFlags {
/// <summary>
/// Seven combines Access, Assign and fixed-signature instantiation.
/// </summary>
Default = 7,
Access = 1,
Assign = 2,
InstantiatedWithFixedConstructorSignature = 4,
InstantiatedNoFixedConstructorSignature = 8,
}
[Flags()]
public enum ImplicitUseTargetFlags {
Default = 1,
Itself = 1,
Members = 2,
WithMembers = 3,
}
}
