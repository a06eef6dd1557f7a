// Stands in for the UniPasteBoard plug-in: the device's clipboard, kept in memory.
public static class UniPasteBoard
{
	private static string clipBoard = string.Empty;

	public static void SetClipBoardString(string text)
	{
		clipBoard = text;
	}
}
