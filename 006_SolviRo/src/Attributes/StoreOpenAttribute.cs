/*
 * Marker attribute with no data for classes or methods; it is inherited and can be applied once.
 */
using System;

namespace SolviRo.Attributes;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
public class StoreOpenAttribute : Attribute;
