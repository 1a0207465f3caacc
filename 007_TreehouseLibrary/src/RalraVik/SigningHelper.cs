/*
 * Holds internal enumerations whose explicit numbering fixes each member's integer value. UiChoice
 * and UnionChoice start at one and the others start at zero, with later members counting up by
 * one.
 */
namespace RalraVik
{
    internal enum UiChoice
    {
        All = 1,
        NoUI,
        NoBad,
        NoGood
    }
    internal enum RevocationCheckFlags
    {
        None = 0,
        WholeChain
    }
    internal enum UnionChoice
    {
        File = 1,
        Catalog,
        Blob,
        Signer,
        Cert
    }
    internal enum UIContext
    {
        Execute = 0,
        Install
    }
    internal enum StateAction
    {
        Ignore = 0,
        Verify,
        Close,
        AutoCache,
        AutoCacheFlush
    }
    internal enum AllocMethod
    {
        HGlobal = 0,
        CoTaskMem
    }
}
