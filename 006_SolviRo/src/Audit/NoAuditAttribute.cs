using System;
using System.Diagnostics.CodeAnalysis;

namespace SolviRo.Audit;

/// <summary>
/// Indica que uma rota específica não deve ser auditada pelo middleware.
/// Exemplos de uso: health check, swagger, endpoints muito ruidosos.
/// </summary>
[ExcludeFromCodeCoverage] 
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
public sealed class NoAuditAttribute : Attribute
{
}
