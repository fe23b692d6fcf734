/*
 * Implements layered settings as a linked chain. OpenSession appends a new object at the deepest
 * nextObj, while NewSession returns a detached object whose baseObj points back here. Reads start
 * at the deepest open object and fall back along baseObj to the first non-default value. Writes go
 * only to the deepest object.
 */
namespace SOLDERA.Common.API
{
    using System;
    using System.Collections.Generic;
    public abstract class SessionManager : IDisposable
    {
        protected SessionManager nextObj;
        protected SessionManager baseObj;


        protected abstract SessionManager CreateOpenSession(object value);
        protected abstract SessionManager CreateNewSession(object value);

        public IDisposable OpenSession()
        {
            return OpenSession(null);
        }
        /// <summary>
        /// Recurses to the end of the chain, so two calls on A give A -&gt; B -&gt; C. It returns
        /// this, so disposing the result closes from A downward, not just the newest session.
        /// </summary>
        public IDisposable OpenSession(object value)
        {
            if (nextObj != null)
                nextObj.OpenSession(value);
            else
            {
                nextObj = CreateOpenSession(value);
                nextObj.baseObj = this;
            }
            return this;
        }

        public IDisposable NewSession()
        {
            return NewSession(null);
        }
        /// <summary>
        /// The new object's baseObj is this, but this gets no link to it, so it is never read
        /// through or closed from here.
        /// </summary>
        public IDisposable NewSession(object value)
        {
            var newSession = CreateNewSession(value);
            newSession.baseObj = this;
            return newSession;
        }
        /// <summary>
        /// Also clears baseObj, which detaches this object from whatever it fell back to.
        /// </summary>
        public virtual void CloseSession()
        {
            if (nextObj != null && nextObj != null)
                nextObj.CloseSession();

            nextObj = null;
            baseObj = null;
        }

        public void Dispose() { CloseSession(); }


        private T GetNextValue<T>(Func<SessionManager, bool, T> read, out SessionManager top)
        {
            if (nextObj == null)
            {
                top = this;
                return read(this, baseObj == null);
            }

            return nextObj.GetNextValue<T>(read, out top);
        }


        /// <summary>
        /// Returns the first non-default value walking toward the root. The root's value is
        /// returned even when it is default, with read told that it is at the end.
        /// </summary>
        private T GetBaseValue<T>(Func<SessionManager, bool, T> read, Func<SessionManager, T, bool> isDefaultVal)
        {
            if (baseObj == null)
                return read(this, true);

            T newValue = read(this, false);

            if (isDefaultVal(this, newValue) == false)
                return newValue;

            return baseObj.GetBaseValue<T>(read, isDefaultVal);
        }

        /// <summary>
        /// Null or equal to default(T) counts as unset. An int 0 or false in a session therefore
        /// falls through to the base value, but an empty string does not.
        /// </summary>
        private static bool IsDefault<T>(SessionManager obj, T value)
        {
            var isDefault = false;
            if (value == null) { isDefault = true; }
            else { isDefault = value.Equals(default(T)); }
            return isDefault;
        }

        protected T GetValue<T>(Func<SessionManager, T> read, Func<SessionManager, T, bool> isDefaultVal = null)
        {
            return GetValue<T>((obj, end) => { return read(obj); }, isDefaultVal);
        }
        /// <summary>
        /// Reads the deepest object first. If that value is unset, walks back from it along
        /// baseObj, which can pass beyond this object to its own base.
        /// </summary>
        protected T GetValue<T>(Func<SessionManager, bool, T> read, Func<SessionManager, T, bool> isDefaultVal = null)
        {
            #region Set Defaults for Func

            isDefaultVal = isDefaultVal ?? IsDefault<T>;

            #endregion

            SessionManager topValue;
            var topResult = GetNextValue<T>(read, out topValue);
            if (isDefaultVal(this, topResult) == false)
                return topResult;

            return topValue.GetBaseValue<T>(read, isDefaultVal);
        }


        protected T SetValue<T>(Func<SessionManager, T> write)
        {
            if (nextObj == null)
                return write(this);

            else
                return nextObj.SetValue<T>(write);
        }
        protected void SetValue(Action<SessionManager> write)
        {
            SetValue<bool>((obj) =>
            {
                write(obj);
                return true;
            });
        }

        /// <summary>
        /// Lazily yields the deepest object first, then each baseObj back to the root.
        /// </summary>
        protected IEnumerable<SessionManager> ReadTraverse()
        {
            var endObj = this;
            for (var current = endObj; current != null; current = current.nextObj)
                endObj = current;

            for (; endObj != null; endObj = endObj.baseObj)
                yield return endObj;
        }
    }

}
