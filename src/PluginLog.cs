/*
 * A static front for one PluginLogFile. Each level forwards text, or an exception with text, to
 * the stored log file.
 */
namespace Loupedeck.TellaLia
{
    using System;

    internal static class PluginLog
    {
		/// <summary>
		/// Stays null until Init. Each method uses ?., so logging before Init is silently dropped.
		/// </summary>
		private static PluginLogFile _pluginLogFile;

		public static void Init(PluginLogFile pluginLogFile)
		{
			// Checks the argument before storing it. A later Init replaces the earlier log file.
			pluginLogFile.CheckNullArgument(nameof(pluginLogFile));

			_pluginLogFile = pluginLogFile;
		}

		public static void Verbose(String text) => _pluginLogFile?.Verbose(text);

		public static void Verbose(Exception ex, String text) => _pluginLogFile?.Verbose(ex, text);

		public static void Info(String text) => _pluginLogFile?.Info(text);

		public static void Info(Exception ex, String text) => _pluginLogFile?.Info(ex, text);

		public static void Warning(String text) => _pluginLogFile?.Warning(text);

		public static void Warning(Exception ex, String text) => _pluginLogFile?.Warning(ex, text);

		public static void Error(String text) => _pluginLogFile?.Error(text);

		public static void Error(Exception ex, String text) => _pluginLogFile?.Error(ex, text);
	}
}
