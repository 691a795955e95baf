/*
 * Empty class in the root namespace, flagged CompilerGenerated, with no members.
 */
using System.Runtime.CompilerServices;

namespace Talteto.HWApi
{
  [CompilerGenerated]
  class NamespaceDoc
  { }
}
