/*
 * Marks a method or class, inherited by subclasses, with audit body settings: redaction off and
 * the full limit on by default, plus an optional character limit.
 */
using System;

namespace SolviRo.Audit;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
public sealed class FullAuditBodyAttribute : Attribute
{
    public bool DisableRedaction { get; init; } = true;
    public bool UseFullLimit { get; init; } = true;
    public int? MaxBodyCharsOverride { get; init; }
}
