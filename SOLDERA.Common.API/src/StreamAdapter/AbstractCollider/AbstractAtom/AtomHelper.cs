/*
 * Maps each integer value of AtomScopeType to its enum member, built once on first use of the
 * class.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace SOLDERA.Common.API.StreamAdapter.AbstractCollider.AbstractAtom
{
    public static class AtomHelper
    {
        public static readonly IDictionary<int, AtomScopeType> ScopesValueMap = Enum.GetValues(typeof(AtomScopeType)).Cast<int>().ToDictionary(value => value, value => (AtomScopeType)value);
    }
}
