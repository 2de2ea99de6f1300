/*
 * Declares P/Invoke entry points into the KeyChk DLLs and user32, and the SecureCommBlock passed
 * by reference to KeyChk. KeyChk32 and KeyChk64 bind the same native entry point from two
 * different DLL names; the caller chooses which one to call. The block is laid out with Pack = 1
 * and a fixed Size of 512, so every field sits at an exact byte offset with no padding. Each
 * nested struct with an explicit Size reserves a run of bytes for a fixed-length buffer, of which
 * only the first byte is a named field.
 */
using System.Runtime.InteropServices;

namespace AltaRo.Framework
{

    internal static class NativeMethods
    {
        /// <summary>
        /// Passing by ref marshals the block in and back out, so any changes the native call makes
        /// show in the caller's struct.
        /// </summary>
        [DllImport("KeyChk.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "KeyChk")]
        public static extern void KeyChk32(ref SecureCommBlock scb);

        /// <summary>
        /// Uses the same KeyChk entry point, bound from the 64-bit DLL name; the distinct managed
        /// names let both declarations coexist.
        /// </summary>
        [DllImport("KeyChk64.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "KeyChk")]
        public static extern void KeyChk64(ref SecureCommBlock scb);

        /// <summary>
        /// Returns a 32-bit int; nIndex selects which window value is read, as in the Win32 API.
        /// </summary>
        [DllImport("USER32.DLL", EntryPoint = "GetWindowLong")]

        public static extern int GetWindowLong(nint hWnd, int nIndex);

        /// <summary>
        /// The attribute marshals the Win32 BOOL result to bool; true means the window was brought
        /// to the foreground.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAsAttribute(UnmanagedType.Bool)]
        internal static extern bool SetForegroundWindow(nint hWnd);

        /// <summary>
        /// nCmdShow is passed as the WindowShowStyle value, and the BOOL result is marshaled to
        /// bool.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAsAttribute(UnmanagedType.Bool)]
        internal static extern bool ShowWindow(nint hWnd, WindowShowStyle nCmdShow);
    }

    /// <summary>
    /// Offsets follow the field sizes exactly: err_code is at 0, err_status1 at 2, err_status2 at
    /// 4, func_code at 6 and scb_id at 7.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 512)]
    public struct SecureCommBlock
    {
        public ushort err_code;
        public ushort err_status1;
        public ushort err_status2;
        public byte func_code;
        /// <summary>
        /// Reserves 5 bytes at offsets 7 to 11; only the first of them is a named field.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential, Size = 5)]
        [System.Runtime.CompilerServices.UnsafeValueType()]
        public struct scb_id_e__FixedBuffer
        {
            public byte FixedElementField;
        }
        public scb_id_e__FixedBuffer scb_id;
        /// <summary>
        /// prod_id takes 9 bytes at offset 12, then reserved1 is at 21 and feature_flags at 22.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential, Size = 9)]
        [System.Runtime.CompilerServices.UnsafeValueType()]
        public struct prod_id_e__FixedBuffer
        {
            public byte FixedElementField;
        }
        public prod_id_e__FixedBuffer prod_id;
        public byte reserved1;
        public ushort feature_flags;
        /// <summary>
        /// prod_serial is at 24 and prod_pin at 28, 4 bytes each; the signed uses_limit is at 32
        /// and time_limit at 34.
        /// </summary>
        public uint prod_serial;
        public uint prod_pin;
        public short uses_limit;
        public ushort time_limit;
        /// <summary>
        /// ed_ascii takes 9 bytes at 36, and user_data follows with 16 bytes at 45.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential, Size = 9)]
        [System.Runtime.CompilerServices.UnsafeValueType()]
        public struct ed_ascii_e__FixedBuffer
        {
            public byte FixedElementField;
        }
        public ed_ascii_e__FixedBuffer ed_ascii;
        [StructLayoutAttribute(LayoutKind.Sequential, Size = 16)]
        [System.Runtime.CompilerServices.UnsafeValueType()]
        public struct user_data_e__FixedBuffer
        {
            public byte FixedElementField;
        }
        public user_data_e__FixedBuffer user_data;
        /// <summary>
        /// reserved2 covers 61 to 66 and lasered_id covers 67 to 74, then renew_used_count is at
        /// 75.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential, Size = 6)]
        [System.Runtime.CompilerServices.UnsafeValueType()]
        public struct reserved2_e__FixedBuffer
        {
            public byte FixedElementField;
        }
        public reserved2_e__FixedBuffer reserved2;
        [StructLayoutAttribute(LayoutKind.Sequential, Size = 8)]
        [System.Runtime.CompilerServices.UnsafeValueType()]
        public struct lasered_id_e__FixedBuffer
        {
            public byte FixedElementField;
        }
        public lasered_id_e__FixedBuffer lasered_id;
        public byte renew_used_count;
        /// <summary>
        /// reserved3 fills 76 to 79, so the three 64-byte buffers start at 80, 144 and 208.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential, Size = 4)]
        [System.Runtime.CompilerServices.UnsafeValueType()]
        public struct reserved3_e__FixedBuffer
        {
            public byte FixedElementField;
        }
        public reserved3_e__FixedBuffer reserved3;
        [StructLayoutAttribute(LayoutKind.Sequential, Size = 64)]
        [System.Runtime.CompilerServices.UnsafeValueType()]
        public struct reg_name_e__FixedBuffer
        {
            public byte FixedElementField;
        }
        public reg_name_e__FixedBuffer reg_name;
        [StructLayoutAttribute(LayoutKind.Sequential, Size = 64)]
        [System.Runtime.CompilerServices.UnsafeValueType()]
        public struct reg_company_e__FixedBuffer
        {
            public byte FixedElementField;
        }
        public reg_company_e__FixedBuffer reg_company;
        [StructLayoutAttribute(LayoutKind.Sequential, Size = 64)]
        [System.Runtime.CompilerServices.UnsafeValueType()]
        public struct reg_other_e__FixedBuffer
        {
            public byte FixedElementField;
        }
        public reg_other_e__FixedBuffer reg_other;
        /// <summary>
        /// expire_date is at 272 and expire_time at 304, 32 bytes each.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential, Size = 32)]
        [System.Runtime.CompilerServices.UnsafeValueType()]
        public struct expire_date_e__FixedBuffer
        {
            public byte FixedElementField;
        }
        public expire_date_e__FixedBuffer expire_date;
        [StructLayoutAttribute(LayoutKind.Sequential, Size = 32)]
        [System.Runtime.CompilerServices.UnsafeValueType()]
        public struct expire_time_e__FixedBuffer
        {
            public byte FixedElementField;
        }
        public expire_time_e__FixedBuffer expire_time;
        /// <summary>
        /// reserved4 spans 336 to 511; 336 + 176 = 512 matches the declared Size.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential, Size = 176)]
        [System.Runtime.CompilerServices.UnsafeValueType()]
        public struct reserved4_e__FixedBuffer
        {
            public byte FixedElementField;
        }
        public reserved4_e__FixedBuffer reserved4;
    }
}
