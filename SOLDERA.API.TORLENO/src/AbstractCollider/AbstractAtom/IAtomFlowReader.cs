/*
 * A disposable reader contract: Forward steps to the next atom, AtomScope reports its kind as an
 * int, and attribute members read names and values by index.
 */
using System;

namespace SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom
{
    public interface IAtomFlowReader : IDisposable
    {
        bool Forward();
        bool IsEmptyScope { get; }
        void EscapeScope();
        int AtomScope { get; }
        #region AttribueRead
        int AttributeCount { get; }
        string ScopeName { get; }
        void MoveToAttribute(int index);
        string ScopeValue { get; }
        #endregion
    }
}
