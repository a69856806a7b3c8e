// Stand-in for Easy Save 2 (ES2): ES2Settings, which says whether a writer or reader works on a file or on bytes in memory.
public class ES2Settings
{
	public SaveLocation saveLocation = SaveLocation.File;

	public enum SaveLocation
	{
		File,
		Bytes
	}
}
