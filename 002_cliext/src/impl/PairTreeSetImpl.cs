/*
 * Adds only pass-through constructors, forwarding empty and copy construction to PairTreeSet.
 */
namespace cliext.impl {
[System.Reflection.DefaultMember("Item")]
internal class PairTreeSetImpl : cliext.impl.PairTreeSet
{
public PairTreeSetImpl(cliext.impl.PairTreeSetImpl _Right) : base(_Right) { }
public PairTreeSetImpl() : base() { }
}
}
