// Stand-in for the Ixtetor.Vcp framework's string extensions.
namespace System;

public static class VcpStringExtensions
{
    public static bool IsNullOrEmpty(this string? value) => string.IsNullOrEmpty(value);
}
