/*
 * Wraps another IAtomFlowReader and sends every member through a public delegate field, so one
 * behavior, such as Forward or Dispose, can be swapped without subclassing. The constructor fills
 * each field with a lambda that forwards to the wrapped reader. IDriver, IDriverInject and
 * IExtrusable fall back to null, a no-op and false when the wrapped reader lacks them. Reassigning
 * a field changes only that member. A field set to null makes its member throw
 * NullReferenceException when called.
 */
using System;

using SOLDERA.API.TORLENO.StatementUp;

namespace SOLDERA.API.TORLENO.AbstractCollider.AbstractAtom.ReadProviders
{
    /// <summary>
    /// open internal behavior of FlowReader:
    /// * move to next-level scope from current position inside current scope(scope can be Element/Text)
    /// * the return value of move means the reader is reach a tail or not
    /// * read the name and value of current scope which defined by a pair of start tag and end tag
    /// </summary>
    public class OpenBehaviorFlowReader
        : IAtomFlowReader
        , IExtrusable
        , IDriver
        , IDriverInject
    {
        private IAtomFlowReader baseReader;

        public OpenBehaviorFlowReader(IAtomFlowReader baseReader)
        {
            this.baseReader = baseReader;

            // Each lambda reads this.baseReader when it is invoked, not when it is created.
            FuncForward = () => this.baseReader.Forward();

            FuncAtomScope = () => this.baseReader.AtomScope;

            FuncScopeName = () => this.baseReader.ScopeName;

            FuncScopeValue = () => this.baseReader.ScopeValue;

            FuncAttributeCount = () => this.baseReader.AttributeCount;

            FuncMoveToAttribute = (index) =>
            {
                this.baseReader.MoveToAttribute(index);
                return;
            };

            FuncIsEmptyScope = () => this.baseReader.IsEmptyScope;

            FuncEscapeScope = () =>
            {
                this.baseReader.EscapeScope();
                return;
            };

            FuncDispose = () =>
            {
                this.baseReader.Dispose();
                return;
            };

            // Drivee is asked of the wrapped reader on every read, so a later Inject on that
            // reader shows up here at once.
            FuncDriverDrivee = () =>
            {
                if (this.baseReader is IDriver)
                    return ((IDriver)this.baseReader).Drivee;

                return null;
            };

            // An Inject aimed at a wrapped reader without IDriverInject is dropped silently.
            FuncDriverInject = (drivee) =>
            {
                if (this.baseReader is IDriverInject)
                    ((IDriverInject)this.baseReader).Inject(drivee);

                return;
            };

            // A wrapped reader that cannot report the end of input is treated as never having
            // reached it.
            FuncIsExtrusion = () =>
            {
                if (this.baseReader is IExtrusable)
                    return ((IExtrusable)this.baseReader).IsExtrusion;

                return false;
            };
        }

        #region base implemention
        /// <summary>
        /// The fields are public and mutable: for example FuncForward = () =&gt; false makes this
        /// reader report a tail at once, while every other member still forwards.
        /// </summary>
        public Func<bool> FuncForward = null;
        public bool Forward()
        { return FuncForward.Invoke(); }


        public Func<int> FuncAtomScope = null;
        public int AtomScope
        { get { return FuncAtomScope.Invoke(); } }


        public Func<string> FuncScopeName = null;
        public string ScopeName
        { get { return FuncScopeName.Invoke(); } }


        public Func<string> FuncScopeValue = null;
        public string ScopeValue
        { get { return FuncScopeValue.Invoke(); } }


        public Func<int> FuncAttributeCount = null;
        public int AttributeCount
        { get {return FuncAttributeCount.Invoke(); } }


        public Action<int> FuncMoveToAttribute = null;
        public void MoveToAttribute(int index)
        { FuncMoveToAttribute.Invoke(index); }


        public Func<bool> FuncIsEmptyScope = null;
        public bool IsEmptyScope
        { get { return FuncIsEmptyScope.Invoke(); } }


        public Action FuncEscapeScope = null;
        public void EscapeScope()
        { FuncEscapeScope.Invoke(); }


        public Action FuncDispose = null;
        public void Dispose()
        { FuncDispose.Invoke(); }
        #endregion base implemention



        #region IDriver implemention
        public Func<object> FuncDriverDrivee = null;
        /// <summary>
        /// This is an explicit interface member, reachable only through an IDriver cast, which is
        /// how CompileCSV checks whether a reader already holds a drivee.
        /// </summary>
        object IDriver.Drivee
        { get { return FuncDriverDrivee.Invoke(); } }
        #endregion IDriver implemention


        #region IDriverInject implemention
        public Action<object> FuncDriverInject = null;
        void IDriverInject.Inject(object drivee)
        { FuncDriverInject.Invoke(drivee); }
        #endregion IDriverInject implemention



        #region IExtrusable implemention
        public Func<bool> FuncIsExtrusion = null;
        bool IExtrusable.IsExtrusion
        { get { return FuncIsExtrusion.Invoke(); } }
        #endregion IExtrusable implemention

    }
}
