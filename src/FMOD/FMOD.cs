/*
 * Thin wrappers over the native FMOD Ex library named in VERSION.dll. Factory.System_Create calls
 * the native create function and wraps the returned handle in the managed System class. TAG
 * mirrors a native struct field by field, so its layout must match the native one.
 */
using System;
using System.Runtime.InteropServices;

namespace FMOD
{
    public class VERSION
    {
        public const int number = 0x00043803;

        public const string dll = "fmodex";
    }

    public class DELAYTYPE_UTILITY
    {
        /// <summary>
        /// The carry is detected through unsigned wraparound in an unchecked context. For example,
        /// lo1 = 0xFFFFFFFF plus lo2 = 1 wraps to 0, which is less than lo1, so hi1 gains 1.
        /// </summary>
        private void FMOD_64BIT_ADD(ref uint hi1, ref uint lo1, uint hi2, uint lo2)
        {
            hi1 += hi2 + ((lo1 + lo2 < lo1) ? 1u : 0u);
            lo1 += lo2;
        }

        private void FMOD_64BIT_SUB(ref uint hi1, ref uint lo1, uint hi2, uint lo2)
        {
            // A borrow shows as the wrapped difference exceeding lo1. For example, 0 - 1 gives
            // 0xFFFFFFFF, so 1 extra is taken from hi1.
            hi1 -= hi2 + ((lo1 - lo2 > lo1) ? 1u : 0u);
            lo1 -= lo2;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TAG
    {
        public TAGTYPE type;
        public TAGDATATYPE datatype;
        public IntPtr namePtr;
        public IntPtr data;
        public uint datalen;
        public bool updated;
        /// <summary>
        /// Reads the name as an ANSI string from the native pointer each time it is accessed.
        /// </summary>
        public string name
        {
            get
            {
                return Marshal.PtrToStringAnsi(namePtr);
            }
        }
    }

    public class Factory
    {
        [DllImport(VERSION.dll)]
        private static extern RESULT FMOD_System_Create(ref IntPtr system);

        public static RESULT System_Create(ref System system)
        {
            // If pointers are not 4 bytes, meaning the process is not 32-bit, it returns
            // ERR_FILE_BAD without calling native code.
            if (IntPtr.Size != 4)
            {
                return RESULT.ERR_FILE_BAD;
            }
            RESULT result = RESULT.OK;
            IntPtr raw = new IntPtr();
            System newSystem = null;
            result = FMOD_System_Create(ref raw);
            // On failure the caller's system reference is left unchanged, and the native error
            // code is passed back.
            if (result != RESULT.OK)
            {
                return result;
            }
            newSystem = new System();
            newSystem.setRaw(raw);
            system = newSystem;
            return result;
        }
    }
}
