/*
 * Declares C-calling-convention entry points into a native EI.dll for image enhancement,
 * enhancement level and mode settings, and scan-conversion index setup, plus a helper that raises
 * the system timer resolution. Each array passed to native code has its own length argument,
 * because the native side receives only a pointer.
 */
using DSConverter;
using System;
using System.Runtime.InteropServices;

namespace ZalteTro.ZalteTro
{
    class ImageEnhancer
    {
        /// <summary>
        /// A single static object shared across the process; no method in this class locks on it,
        /// so serialising the native calls depends on callers taking it.
        /// </summary>
        public static object EILock = new object();

        /// <summary>
        /// With SetLastError set, callers can read the native error code through
        /// Marshal.GetLastWin32Error after any of these calls.
        /// </summary>
        [DllImport("EI.dll", EntryPoint = "init", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 Init([MarshalAs(UnmanagedType.LPArray)] int[] psf, int psflength, int key);

        [DllImport("EI.dll", EntryPoint = "uninit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 Uninit();

        [DllImport("EI.dll", EntryPoint = "setEnhanceLevel", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetEnhanceLevel(int level);

        [DllImport("EI.dll", EntryPoint = "getEnhanceLevel", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetEnhanceLevel();

        [DllImport("EI.dll", EntryPoint = "setEnhanceMode", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetEnhanceMode(int mode);

        [DllImport("EI.dll", EntryPoint = "getEnhanceMode", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetEnhanceMode();

        /// <summary>
        /// A byte array is blittable, so it is pinned rather than copied, and the native code's
        /// writes appear directly in img_in_out.
        /// </summary>
        [DllImport("EI.dll", EntryPoint = "enhanceImage", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void EnhanceImage(byte[] img_in_out, int sampleCount, int lineCount);

        /// <summary>
        /// [In, Out] makes the marshaller copy the DSC_INDEX entries back after the call, so native
        /// changes to the index array reach the caller.
        /// </summary>
        [DllImport("EI.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void InitDSC_CL([In, Out] DSC_INDEX[] m_pDscIndex, int length, int m_nWidth, int m_nHeight, float m_dbScaleSample, float m_dbScalePixel, float m_dbDeadRgn, float m_dbSectorAngle, int m_nLineCnt, int m_nSampleCnt, float m_CenterDotdbX, float m_CenterDotdbY);

        [DllImport("EI.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void DSCstruct_CL(int[] mapTable, int m_length, [In, Out] DSC_INDEX[] dsc_index, int d_length, byte[] pRawData, int p_length,
            byte[] Image_copy, int i_length, int m_nWidth, int m_nHeight, int m_nPixelByteCnt, int m_nLineCnt, int m_nSampleCnt);

        [DllImport("EI.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetDSCindex([In, Out] DSC_INDEX[] dsc_index, int length);

        [DllImport("EI.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetMems(int[] mapTable, int m_length, uint[] pDscIndex, int p_length, byte[] dscedImage, int d_length);

        [DllImport("ntdll.dll")]
        public static extern void NtSetTimerResolution
        (
            uint DesiredResolution,
            bool SetResolution,
            ref uint CurrentResolution
        );

        /// <summary>
        /// Requests a resolution of 9000 in NtSetTimerResolution's 100-nanosecond units, which is
        /// 0.9 ms. The resolution actually granted is written into _HpetResolution, and the method
        /// then discards it.
        /// </summary>
        public static void Foo()
        {
            int DesiredResolution = 9000;
            bool SetResolution = true;
            uint _HpetResolution = 0;
            NtSetTimerResolution((uint)DesiredResolution, SetResolution, ref _HpetResolution);

        }

    }
}
