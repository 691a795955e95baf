/*
 * Empty class in the TypeLabel namespace, marked CompilerGenerated, holding no members.
 */
using System.Runtime.CompilerServices;

namespace Talteto.HWApi.Interface.TypeLabel
{
    [CompilerGenerated]
    class NamespaceDoc
    { }
}
