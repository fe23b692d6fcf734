/*
 * Builds a lookup from each integer value of AtomScopes back to its enum member, so the integer
 * AtomScope a reader reports can be switched on as an enum.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom
{
    public static class AtomHelper
    {
        public static readonly IDictionary<int, AtomScopes> ScopesValueMap
            = Enum.GetValues(typeof(AtomScopes))
                .Cast<int>()
                .ToDictionary(
                    value => value,
                    value => (AtomScopes)value
           );
    }
}
