/*
 * Assembly attribute, repeatable, whose constructor ignores its string argument and stores
 * nothing.
 */
using System;
using System.Reflection;

namespace vc.cppcli.attributes.r
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string A_0)
        {
        }
    }
}
