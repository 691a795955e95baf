/*
 * Empty class in this namespace, marked CompilerGenerated, with no members or behaviour.
 */
using System.Runtime.CompilerServices;

namespace Talteto.HWApi.Interface.ConnectionBox
{
  [CompilerGenerated]
  class NamespaceDoc
  { }
}
