namespace cliext.impl {
[System.Reflection.DefaultMember("Item")]
internal class PairTreeSet : PairTreeBase, System.Collections.Generic.ICollection<Microsoft.VisualC.StlClr.GenericPair<string, bool>>, System.Collections.Generic.IEnumerable<Microsoft.VisualC.StlClr.GenericPair<string, bool>>
{ // set constructor
public PairTreeSet(cliext.impl.PairTreeSet _Right) : base(_Right)
{ // construct from compatible set
}

public PairTreeSet() : base()
{ // construct empty set from defaults
}

 int System.Collections.Generic.ICollection<Microsoft.VisualC.StlClr.GenericPair<string, bool>>.Count    
{ // return length of sequence
get
{ // return length of sequence
 return (this._Mysize); }}

 bool System.Collections.Generic.ICollection<Microsoft.VisualC.StlClr.GenericPair<string, bool>>.IsReadOnly    
{ // test if read only
get
{ // test if read only
 return (false); }}

 void System.Collections.Generic.ICollection<Microsoft.VisualC.StlClr.GenericPair<string, bool>>.CopyTo(Microsoft.VisualC.StlClr.GenericPair<string, bool>[] _Dest, int _First)
{ // copy sequence to [_Dest, <end>)
// _Myhead is the sentinel, so stepping back from it first reaches the last entry and the walk runs
// from largest to smallest.
PairTreeNode _Pnode = this._Myhead;
// Filling indexes downward keeps ascending order in _Dest: with 3 entries and _First 2, slots 4,
// 3, 2 get last, middle, first.
for (int _Idx = this._Mysize - 1; 0 <= _Idx; --_Idx)
{ // copy a node value
 _Pnode = _Pnode.prev_node();
 _Dest[_Idx + _First] = _Pnode._Value; }
}

 System.Collections.Generic.IEnumerator<Microsoft.VisualC.StlClr.GenericPair<string, bool>> System.Collections.Generic.IEnumerable<Microsoft.VisualC.StlClr.GenericPair<string, bool>>.GetEnumerator()
{ // return enumerator for the controlled sequence
return (new Microsoft.VisualC.StlClr.TreeEnumerator<string, Microsoft.VisualC.StlClr.GenericPair<string, bool>>(this._Myhead._Left));
}

 void System.Collections.Generic.ICollection<Microsoft.VisualC.StlClr.GenericPair<string, bool>>.Add(Microsoft.VisualC.StlClr.GenericPair<string, bool> _Val)
{ // insert element _Val
// The insert result is discarded because ICollection.Add returns nothing.
Microsoft.VisualC.StlClr.GenericPair<PairTreeNode, bool> _Res = default(Microsoft.VisualC.StlClr.GenericPair<PairTreeNode, bool>);
insert_node(ref _Res, _Val);
}

 void System.Collections.Generic.ICollection<Microsoft.VisualC.StlClr.GenericPair<string, bool>>.Clear()
{ // erase all elements
this.clear();
}

 bool System.Collections.Generic.ICollection<Microsoft.VisualC.StlClr.GenericPair<string, bool>>.Contains(Microsoft.VisualC.StlClr.GenericPair<string, bool> _Val)
{ // test if equal to _Val
// Linear scan matching key and flag together, so an entry with the same key but another flag is
// not found.
for (PairTreeNode _Pnode = this._Myhead._Left; _Pnode != this._Myhead; _Pnode = _Pnode.next_node())
{ // test for key match
if (_Val.Equals(_Pnode._Value))
{ // found, return true
return (true);
}
}
return (false);
}

 bool System.Collections.Generic.ICollection<Microsoft.VisualC.StlClr.GenericPair<string, bool>>.Remove(Microsoft.VisualC.StlClr.GenericPair<string, bool> _Val)
{ // test if equal to _Val
for (PairTreeNode _Pnode = this._Myhead._Left; _Pnode != this._Myhead; _Pnode = _Pnode.next_node())
{ // test for key match
if (_Val.first.Equals(_Pnode._Value.first) && _Val.second.Equals(_Pnode._Value.second))
{ // found, remove it
// Returning right after erasing avoids stepping on from the removed node; only the first match
// goes.
this.erase_node(_Pnode);
return (true);
}
}
return (false);
}

 };
}
