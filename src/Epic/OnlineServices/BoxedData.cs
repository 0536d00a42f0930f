/*
 * Wraps any object in a reference type with sequential layout; Data can only be set by the
 * constructor.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal sealed class BoxedData
    {
        public object Data { get; private set; }

        public BoxedData(object data)
        {
            Data = data;
        }
    }
}
