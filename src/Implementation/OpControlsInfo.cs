/*
 * Immutable record of a control's type and name, both fixed by the constructor and exposed through
 * read-only properties.
 */
using Talteto.HWApi.Interface.OpControls;

namespace Talteto.HWApi.Implementation
{
    internal class OpControlsInfo : IOpControlsInfo
    {
        private OpControlsType mType;
        private string mName;

        public OpControlsInfo(OpControlsType type, string name)
        {
            mType = type;
            mName = name;
        }

        public OpControlsType Type => mType;

        public string Name => mName;
    }
}
