/*
 * Menu command codes that MainWindow.HandleMainCommand dispatches on.
 */
using Ash_Inet;

namespace VideoConverter.Classes
{
	public enum MainCommands
	{
		none = 0,
		settings = 4,
		exitprogram = 8,
		language = 16,
		helpabout = 18,
	}

}
