// Stand-in for the framework's marker for enum fields edited as a set of flags (global namespace: its callers name it without a framework using).
using System;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class BitMaskAttribute : Attribute
{
}
