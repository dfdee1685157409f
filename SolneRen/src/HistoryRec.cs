/*
 * A plain record class with a single string array field, m_saNodeInfo, and no behavior.
 */
namespace SolneRen
{
    class HistoryRec
    {
        public string[] m_saNodeInfo;
    }
}
