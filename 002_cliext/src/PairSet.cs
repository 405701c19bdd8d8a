/*
 * Concrete pair set whose Clone returns a new PairSet built by the copy constructor from this one.
 */
namespace cliext {
[System.Reflection.DefaultMember("Item")]
internal class PairSet : cliext.impl.PairTreeSetImpl
{
public PairSet(cliext.PairSet _Right) : base(_Right) { }
public PairSet() : base() { }
public override object Clone()
{ // copy an object
return new PairSet(this);
}
}
}
