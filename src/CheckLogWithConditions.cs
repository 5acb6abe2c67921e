/*
 * Predicate signature deciding whether a given Log satisfies some conditions.
 */
namespace Log_DataNet2
{
    public delegate bool CheckLogWithConditions(Log log);
}
