/// <summary>
/// Builds one shared ResourceManager for the "ressources" base name in this class's assembly, once,
/// in the static constructor.
/// </summary>
public class PSTStationBackupRessources
{
    private static System.Globalization.CultureInfo currCult;
    private static System.Resources.ResourceManager resources;

    public PSTStationBackupRessources()
    {
    }

    static PSTStationBackupRessources()
    {
        PSTStationBackupRessources.resources = new System.Resources.ResourceManager("ressources", typeof(PSTStationBackupRessources).Module.Assembly);
    }
}
