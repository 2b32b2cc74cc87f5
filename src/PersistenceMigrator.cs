/// <summary>
/// Brings a save written by an older version of the game up to the current layout before anything
/// else reads it. A step from one version to the next would rename or convert keys through the
/// service; the current layout is the first one, so there are no steps yet and a save is only
/// stamped with the current version.
/// </summary>
public static class PersistenceMigrator
{
	public const int CURRENT_VERSION = 1;

	public static void Migrate(IPersistenceService service)
	{
		// A fresh install and a save from before versioning both read as 0. A save from a newer
		// build is left as it is.
		if (Persistence.PersistenceVersionNumber < CURRENT_VERSION)
		{
			Persistence.PersistenceVersionNumber = CURRENT_VERSION;
		}
	}
}
