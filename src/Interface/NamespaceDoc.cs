/*
 * Empty class in the Interface namespace, flagged CompilerGenerated, with no members.
 */
using System.Runtime.CompilerServices;

namespace Talteto.HWApi.Interface
{
  [CompilerGenerated]
  class NamespaceDoc
  { }
}
