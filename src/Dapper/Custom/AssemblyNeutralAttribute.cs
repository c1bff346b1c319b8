/*
 * Declares an empty marker attribute for classes, structs and interfaces, applied once and not
 * inherited.
 */
using System;

namespace Binarytree.Data.Dapper.Custom
{
    [AssemblyNeutral]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
    sealed class AssemblyNeutralAttribute : Attribute
    {
    }
}
