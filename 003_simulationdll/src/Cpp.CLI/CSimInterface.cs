/*
 * Allocates a zero-filled native CSim block in the constructor. Destroy frees it and sets the
 * pointer to null, so calling Destroy again frees nothing.
 */
using System.Runtime.InteropServices;

namespace Cpp.CLI {
   public partial class CSimInterface
   {
        public unsafe CSimInterface()
        {
            _impl = (CSim*)NativeMemory.AllocZeroed((nuint)sizeof(CSim));
        }

        private unsafe void Destroy()
        {
            NativeMemory.Free(_impl);
            _impl = null;
        }
   }
}
