using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

[ExcludeFromCodeCoverage]
[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.5.119.9565")]
internal static class ThisAssembly
{
    internal const string AssemblyConfiguration = "Release";

    internal const string AssemblyFileVersion = "2.0.4.7453";

    internal const string AssemblyInformationalVersion = "2.0.4+1d1de21fab";

    internal const string AssemblyName = "AlroRex";

    internal const string AssemblyTitle = "AlroRex";

    internal const string AssemblyVersion = "2.0.4.7453";

    /// <summary>
    /// The git commit ID for the commit from which this assembly was built.
    /// </summary>
    internal const string GitCommitId = "1d1de21fab3f4a6abdd4c8f2bfaeb46b316adf4a";

    /// <summary>
    /// The UTC date of the git commit from which this assembly was built.
    /// </summary>
    internal static readonly DateTime GitCommitDate = new DateTime(638629385010000000L, DateTimeKind.Utc);

    internal const bool IsPrerelease = false;

    internal const bool IsPublicRelease = true;

    internal const string RootNamespace = "AlroRex";
}
