/*
 * Empty class in the Diag namespace, marked CompilerGenerated and holding no members.
 */
using System.Runtime.CompilerServices;

namespace Talteto.HWApi.Interface.Diag
{
  [CompilerGenerated]
  class NamespaceDoc
  { }
}
