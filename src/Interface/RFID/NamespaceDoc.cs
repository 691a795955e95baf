/*
 * Empty class in the RFID namespace, flagged CompilerGenerated, with no members.
 */
using System.Runtime.CompilerServices;

namespace Talteto.HWApi.Interface.RFID
{
    [CompilerGenerated]
    class NamespaceDoc
    { }
}
