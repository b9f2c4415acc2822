/*
 * Reads the configuration and target framework attributes of its own assembly and joins them into
 * one text, using an empty part for any attribute the assembly lacks.
 */
using System.Reflection;
using System.Runtime.Versioning;

namespace Support
{
	internal static class BuildInfo
	{
		/// <summary>
		/// Build configuration and target framework of this assembly, e.g. "Release, .NET Framework 4.8".
		/// </summary>
		internal static string GetDescription()
		{
			Assembly assembly = typeof(BuildInfo).Assembly;
			AssemblyConfigurationAttribute configuration = assembly.GetCustomAttribute<AssemblyConfigurationAttribute>();
			TargetFrameworkAttribute framework = assembly.GetCustomAttribute<TargetFrameworkAttribute>();
			// With neither attribute present the result is just ", "; the framework's display name
			// is used, and its raw name only when the display name is empty.
			return (configuration != null ? configuration.Configuration : string.Empty) + ", "
				+ (framework != null ? (string.IsNullOrEmpty(framework.FrameworkDisplayName) ? framework.FrameworkName : framework.FrameworkDisplayName) : string.Empty);
		}
	}
}
