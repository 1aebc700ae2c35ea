/*
 * Declares two identical assembly-level attributes in separate namespaces; each may repeat and
 * ignores its string argument.
 */
using System;
using System.Reflection;

namespace vc.cppcli.attributes.k
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string A_0)
        {
        }
    }
}

namespace vc.cppcli.attributes.aa
{
    /// <summary>
    /// Same shape as the one above, under namespace aa.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string A_0)
        {
        }
    }
}
