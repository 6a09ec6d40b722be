using System;

/// <summary>
/// A list of assembly attributes that can be set in the version.json file to modify
/// the compiled assembly.
/// </summary>
[System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.6.139.59561")]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    /// <summary>
    /// The configuration (e.g. Debug, Release) used to build the assembly.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";
    /// <summary>
    /// The version of the assembly being built, in the form {Major}.{Minor}.{Build}.{Revision}.
    /// </summary>
    internal const string AssemblyFileVersion = "2.16.1.1";
    /// <summary>
    /// The semantic version of the assembly being built.
    /// </summary>
    internal const string AssemblyInformationalVersion = "2.16.1.1+53f9e92aa0";
    /// <summary>
    /// The name of the assembly being built.
    /// </summary>
    internal const string AssemblyName = "CMS.Unit.DataConfig.Abstractions";
    /// <summary>
    /// The title of the assembly being built.
    /// </summary>
    internal const string AssemblyTitle = @"CMS.Unit.DataConfig.Abstractions";
    /// <summary>
    /// The simple version of the assembly being built. This is typically for compatibility with .NET Frameworks/platforms that only support simple formats, and is always just {Major}.{Minor}.{Build}.{Revision}. For prerelease/development versions, this will be 0.0.0.0.
    /// </summary>
    internal const string AssemblyVersion = "2.16.0.0";
    /// <summary>
    /// The full Git commit hash from which the assembly is built.
    /// </summary>
    internal const string GitCommitId = "53f9e92aa0d7ef3e0de5c8ef7836f2865cc098e7";
    /// <summary>
    /// Whether this build is a prerelease.
    /// </summary>
    internal const bool IsPrerelease = false;
    /// <summary>
    /// Whether this build is a public release.
    /// </summary>
    internal const bool IsPublicRelease = true;
    /// <summary>
    /// The name of the project from which this assembly was built.
    /// </summary>
    internal const string RootNamespace = @"CMS.Unit.DataConfig.Abstractions";
    /// <summary>
    /// The UTC date the Git commit was created.
    /// </summary>
    internal static readonly DateTime GitCommitDate = new DateTime(638584512980000000, DateTimeKind.Utc);
}
