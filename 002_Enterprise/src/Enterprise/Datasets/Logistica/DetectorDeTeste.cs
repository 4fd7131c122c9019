/*
 * Reports whether a test framework is loaded by searching loaded assembly names,
 * case-insensitively, for any of three names.
 */
using System;
using System.Linq;

namespace Enterprise.Datasets.Logistica;

public static class DetectorDeTeste
{
    public static bool EmTeste()
    {
        string[] testFrameworks = new[] { "xunit", "nunit", "mstest" };
        var assemblies = AppDomain.CurrentDomain.GetAssemblies();

        // A null FullName yields null, and == true turns that into false; only assemblies already
        // loaded at call time count.
        return assemblies.Any(a =>
            testFrameworks.Any(tf => a.FullName?.ToLowerInvariant().Contains(tf) == true)
        );
    }
}
