/// <summary>
/// Exposes the assembly's identity and build metadata as compile-time string constants, usable in
/// attributes and code without reflection; the private constructor prevents creating instances.
/// </summary>
internal sealed class ThisAssembly
{
	internal const string AssemblyVersion = "4.2.0.0";
	internal const string AssemblyFileVersion = "4.2.1.33";
	internal const string AssemblyInformationalVersion = "4.2.1-beta0+b7439712b9";
	internal const string AssemblyName = "SharpDX.Mathematics";
	internal const string AssemblyTitle = "SharpDX.Mathematics";
	internal const string AssemblyConfiguration = "Release";
	internal const string GitCommitId = "b7439712b93793f5f5480c16f5d3fa73973ff1c4";
	internal const string RootNamespace = "SharpDX.Mathematics";
	private ThisAssembly()
	{
	}
}
