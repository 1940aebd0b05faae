
/// <summary>
/// What the cloud save asks of the game (Player's ExportCloudSave, ImportCloudSave, CompareSave,
/// GetSavePreview); CompareSave tells which of two saves to keep.
/// </summary>
public class CloudSave_GameInterface
{
	public enum CompareSaveResult
	{
		Local,	// the local save is ahead: send it
		Cloud,	// the cloud save is ahead: import it
		Equal,
		Error	// saves of two different games
	}
}
