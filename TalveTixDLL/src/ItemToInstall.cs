/*
 * Names the installable components; each member's integer value is its position, starting at zero.
 */
namespace TalveTixDLL
{
    public enum ItemToInstall
    {
        TalveTix,
        TorriNor2025,
        TorriNor2026,
        TsConnect,
        TeklaConnect,
        TorriNorScript,
        Reports,
        Scripts,
        Samples,
        Profiles,
    }
}
