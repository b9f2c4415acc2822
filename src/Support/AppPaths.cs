namespace Support
{
	/// <summary>
	/// Paths set by AppController.Startup for the parts that read files of the data folder.
	/// </summary>
	internal static class AppPaths
	{
		/// <summary>The encrypted credentials file read by CredentialStore.</summary>
		internal static string CredentialsFilePath;
	}
}
