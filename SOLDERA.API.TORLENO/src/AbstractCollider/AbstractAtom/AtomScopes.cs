/*
 * Named integer codes for the kind of scope an atom belongs to; the values are not contiguous.
 */
namespace SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom
{
    public enum AtomScopes : int
    {
        None = 0,
        Element = 1,
        Attribute = 2,
        ScopeText = 3,
        Comment = 8,
        EndElement = 15
    }
}
