/*
 * Declares a disposable, forward-moving reader that steps through atoms, each exposing a scope
 * type, name, value and indexed attributes, plus an enum of scope kinds.
 */
using System;

namespace SOLDERA.Common.API.StreamAdapter.AbstractCollider.AbstractAtom
{
    public interface IAtomFlowReader : IDisposable
    {
        //移动指针，读取下一行数据
        bool Forward();
        //当前原子类型
        int AtomScope { get; }
        //当前原子名称
        string ScopeName { get; }
        //当前原子值
        string ScopeValue { get; }
        //属性数量
        int AttributeCount { get; }
        //移动属性指针
        void MoveToAttribute(int index);
        //是否空
        bool IsEmptyScope { get; }
        //逃逸作用域
        void EscapeScope();

    }

    public enum AtomScopeType
    {
        None = 0,
        Element = 1,
        Attribute = 2,
        ScopeText = 3,
        Comment = 8,
        /// <summary>
        /// The enum values are not contiguous: there are gaps after 3 and after 8.
        /// </summary>
        EndElement = 15,
    }
}
