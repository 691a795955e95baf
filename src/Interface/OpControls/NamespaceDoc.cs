/*
 * Empty class in the OpControls namespace, marked CompilerGenerated, holding no members.
 */
using System.Runtime.CompilerServices;

namespace Talteto.HWApi.Interface.OpControls
{
  [CompilerGenerated]
  class NamespaceDoc
  { }
}
