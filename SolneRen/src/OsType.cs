namespace SolneRen
{
    // shlwapi IsOS values for the XP editions.
    enum OsType : uint
    {
        OS_HOME = 19,
        OS_PROFESSIONAL = 20,
        OS_TABLETPC = 33,
        OS_MEDIACENTER = 35
    }
}
