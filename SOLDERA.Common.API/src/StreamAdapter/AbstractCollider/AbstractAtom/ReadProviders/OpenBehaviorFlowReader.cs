/*
 * Wraps another IAtomFlowReader and exposes each reader, driver and extrusion member through a
 * public delegate field. The constructor points every delegate at the wrapped reader, so the
 * wrapper behaves exactly like it until a caller replaces a field. A replacement can capture the
 * previous delegate and call it, extending a behavior instead of replacing it. Members of the
 * optional interfaces fall back to harmless defaults when the wrapped reader does not implement
 * them.
 */
using System;
using SOLDERA.Common.API.StreamAdapter.StatementUp;

namespace SOLDERA.Common.API.StreamAdapter.AbstractCollider.AbstractAtom.ReadProviders
{
    /// <summary>
    /// 中转其他 IAtomFlowReader 实现，但 可单次或多次调用 委托进行 多载操作
    /// </summary>
    public class OpenBehaviorFlowReader : IAtomFlowReader, IExtrusable, IDriver, IDriverInject
    {
        #region Base IAtomFlowReader Delegation Behavior Tranfer
        /// <summary>
        /// Each member invokes whatever delegate the field holds at call time, so a replacement
        /// made mid-read takes effect on the next call; a field set to null throws
        /// NullReferenceException.
        /// </summary>
        public bool Forward()
        {
            return FuncForward();
        }
        public Func<bool> FuncForward;
        public int AtomScope
        {
            get { return FuncAtomScope();}
        }
        public Func<int> FuncAtomScope;

        public string ScopeName
        {
            get { return FuncScopeName(); }
        }
        public Func<string> FuncScopeName;

        public string ScopeValue
        {
            get { return FuncScopeValue(); }
        }
        public Func<string> FuncScopeValue;

        public int AttributeCount
        {
            get { return FuncAttributeCount(); }
        }
        public Func<int> FuncAttributeCount;


        public void MoveToAttribute(int index)
        {
            FuncMoveToAttribute(index);
        }
        public Action<int> FuncMoveToAttribute;
 
        public bool IsEmptyScope
        {
            get { return FuncIsEmptyScope(); }
        }
        public Func<bool> FuncIsEmptyScope;

        public void EscapeScope()
        {
            FuncEscapeScope();
        }
        public Action FuncEscapeScope;

        public void Dispose()
        {
            FuncDispose();
        }
        public Action FuncDispose;

        /// <summary>
        /// IDriver.Drivee
        /// </summary>
        object IDriver.Drivee
        {
            // Explicit interface members are reachable only through an IDriver or IDriverInject
            // reference, yet their behavior is still set through the public delegate fields.
            get { return FuncDriverDrivee(); }
        }
        public Func<object> FuncDriverDrivee;

        /// <summary>
        /// IDriverInject.Inject(object drivee)
        /// </summary>
        void IDriverInject.Inject(object drivee)
        {
            FuncDriverInject(drivee);
        }
        public Action<object> FuncDriverInject;
        #endregion

        bool IExtrusable.IsExtrusion
        {
            get { return FuncIsExtrusion(); }
        }
        public Func<bool> FuncIsExtrusion;
        IAtomFlowReader baseReader;
        /// <summary>
        /// The lambdas read this.baseReader each time they run instead of a copy taken here.
        /// </summary>
        public OpenBehaviorFlowReader(IAtomFlowReader baseReader)
        {
            this.baseReader = baseReader;
            FuncForward = () => this.baseReader.Forward();
            FuncAtomScope = () => this.baseReader.AtomScope;
            FuncScopeName = () => this.baseReader.ScopeName;
            FuncScopeValue = () => this.baseReader.ScopeValue;
            FuncAttributeCount = () => this.baseReader.AttributeCount;
            FuncMoveToAttribute = (int index) =>
            {
                this.baseReader.MoveToAttribute(index);
            };
            FuncIsEmptyScope = () => this.baseReader.IsEmptyScope;
            FuncEscapeScope = () =>
            {
                this.baseReader.EscapeScope();
            };
            FuncDispose = () =>
            {
                this.baseReader.Dispose();
            };
            // Returns null when the wrapped reader does not implement IDriver.
            FuncDriverDrivee = () => this.baseReader is IDriver ? ((IDriver)this.baseReader).Drivee : null;
            FuncDriverInject = (object drivee) =>
            {
                // Injection is silently ignored when the wrapped reader cannot accept a drivee.
                if (this.baseReader is IDriverInject)
                {
                    ((IDriverInject)this.baseReader).Inject(drivee);
                }
            };
            // Reports false when the wrapped reader does not implement IExtrusable.
            FuncIsExtrusion = () => this.baseReader is IExtrusable && ((IExtrusable)this.baseReader).IsExtrusion;
        }
    }
}
