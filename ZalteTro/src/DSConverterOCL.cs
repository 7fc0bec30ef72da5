/*
 * Maps a fan of lines and samples onto a pixel image on an OpenCL GPU. The Init_DSCINDEX kernel
 * gives each left-half output pixel a line, a sample, two fractions and an alpha.
 * vector_DSCstruct_gpu then uses that table to blend four raw samples through a lookup table into
 * a grey pixel, and also writes its mirror on the right half. One DSConverterOCL, reached through
 * GetInstance, picks a GPU, compiles the kernel source once and keeps device buffers in fields
 * between calls. SetMems and SetDSCindex must run before DSCstruct_CL, which uploads one raw
 * frame, runs the kernel and reads the image back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using OpenCLNet;
using Oraycn.MPlayer;
using Oraycn.MFile;

namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Extension methods that return the host address of an array's data, which is passed to
    /// CreateBuffer and EnqueueReadBuffer. For a null or empty array the fixed statement yields a
    /// null pointer, so they return IntPtr.Zero.
    /// </summary>
    static class Extend
    {
        /// <summary>
        /// Returns the address of the array's first element, taken inside a fixed block. The
        /// address stays valid only while the caller holds the array pinned (a GCHandle), until
        /// the OpenCL call that copies or reads the data has finished.
        /// </summary>
        public unsafe static IntPtr ToIntPtr(this int[] obj)
        {
            var ptr = IntPtr.Zero;
            unsafe
            {
                fixed (int* ip = obj)
                {
                    return new IntPtr(ip);
                }
            }
        }

        /// <summary>
        /// Same as the int[] overload; SetMems uses it for the index array it uploads at 4 bytes
        /// per element.
        /// </summary>
        public unsafe static IntPtr ToIntPtr(this uint[] obj)
        {
            var ptr = IntPtr.Zero;
            unsafe
            {
                fixed (uint* ip = obj)
                {
                    return new IntPtr(ip);
                }
            }
        }

        /// <summary>
        /// Same pattern for ushort arrays, where a buffer would take 2 bytes per element.
        /// </summary>
        public unsafe static IntPtr ToIntPtr(this ushort[] obj)
        {
            var ptr = IntPtr.Zero;
            unsafe
            {
                fixed (ushort* ip = obj)
                {
                    return new IntPtr(ip);
                }
            }
        }
        /// <summary>
        /// Used for the raw frame, the initial image and the read-back target, where the byte count
        /// equals the array length.
        /// </summary>
        public unsafe static IntPtr ToIntPtr(this byte[] obj)
        {
            var ptr = IntPtr.Zero;
            unsafe
            {
                fixed (byte* ip = obj)
                {
                    return new IntPtr(ip);
                }
            }
        }

        /// <summary>
        /// Used for index tables, whose buffers are sized at 10 bytes per element to match the five
        /// unsigned shorts of the DSC_INDEX struct in CLCode.
        /// </summary>
        internal unsafe static IntPtr ToIntPtr(this DSConverter.DSC_INDEX[] obj)
        {
            var ptr = IntPtr.Zero;
            unsafe
            {
                fixed (DSConverter.DSC_INDEX* ip = obj)
                {
                    return new IntPtr(ip);
                }
            }
        }
    }

    

    /// <summary>
    /// Owns one GPU device, its context, an in-order command queue, the compiled kernels and device
    /// buffers kept across calls. Each upload method disposes the buffer it replaces before
    /// creating a new one, so each field holds only the latest upload.
    /// </summary>
    class DSConverterOCL
    {        
        /// <summary>
        /// The single shared instance, created by the first GetInstance call.
        /// </summary>
        private static DSConverterOCL enhancer = null;
        private Device oclDevice = null;
        private Context oclContext = null;
        /// <summary>
        /// Compiled kernels keyed by their function names in CLCode; filled once in the
        /// constructor.
        /// </summary>
        private Dictionary<string, Kernel> Kernels = null;
        private CommandQueue oclCQ = null;

      

        /// <summary>
        /// Raw frame bytes, replaced on every DSCstruct_CL call.
        /// </summary>
        private Mem npRawData;
        /// <summary>
        /// Index table buffer used only by InitDSC_CL and replaced on each call.
        /// </summary>
        private Mem npRawdsc;

        //进行处理过程中的内存
        private Mem memMapTable;
        /// <summary>
        /// Output image buffer, created by SetMems from the caller's image and written in place by
        /// each DSCstruct_CL run. Bytes the kernel does not write, such as the colour of alpha-0
        /// pixels and the row padding, keep their earlier contents.
        /// </summary>
        private Mem nm_pDSCedImage;
        private Mem npDscIndexuiAlpha;
        /// <summary>
        /// Index table for vector_DSCstruct_gpu, set by SetDSCindex: one 10-byte entry per
        /// left-half pixel, in work-item order.
        /// </summary>
        private Mem memDSCIndex;


        /// <summary>
        /// Lazily creates the instance. Both GlobalUtil registrations run only on the call that
        /// builds it, before the constructor.
        /// </summary>
        public static DSConverterOCL GetInstance()
        {
            if (enhancer == null)
            {
                Oraycn.MPlayer.GlobalUtil.SetAuthorizedUser("YOUR_LICENSE_USER", "YOUR_LICENSE_PASSWORD");
                Oraycn.MFile.GlobalUtil.SetAuthorizedUser("YOUR_LICENSE_USER", "YOUR_LICENSE_PASSWORD");

                // If the constructor throws, enhancer stays null and the next GetInstance call
                // tries again.
                enhancer = new DSConverterOCL();          
            }

            return enhancer;
        }

        /// <summary>
        /// Returns true without doing any work; the GPU setup happens in the private constructor
        /// reached through GetInstance.
        /// </summary>
        public bool InitEnhancer()
        {           
            return true;
        }

        
       
        /// <summary>
        /// Picks a GPU, makes a context and a command queue for it, compiles CLCode and creates the
        /// five named kernels. Everything the other methods use is ready once it returns.
        /// </summary>
        private DSConverterOCL()
        {
            uint numPlatforms;



            // Asks for up to 32 platform IDs; numPlatforms reports how many exist, and each
            // platform is then opened by index.
            OpenCL.GetPlatformIDs(32, new IntPtr[32], out numPlatforms);

            List<Device> lstDevices = new List<Device>();

            // Collects only GPU devices, from every platform in turn.
            for (int i = 0; i < numPlatforms; ++i)
            {
                lstDevices.AddRange(OpenCL.GetPlatform(i).QueryDevices(DeviceType.GPU));
            }

            #region 选择gpu

            // The last GPU found, taking platforms in order, becomes the device.
            try
            {
                //选择GPU设备
                oclDevice = lstDevices.Last();

            }
            catch (Exception ex)
            {
                oclDevice = lstDevices.First();
            }



            // Disposes every device except the last one, which is the chosen device.
            for (int i = 0; i < lstDevices.Count - 1; ++i)
            {
                lstDevices[i].Dispose();
            }
            #endregion


            // The property list pairs PLATFORM with the device's own platform and is
            // zero-terminated; the error callback is empty.
            oclContext = oclDevice.Platform.CreateContext(new IntPtr[]
                          { new IntPtr((long)ContextProperties.PLATFORM),
                    oclDevice.Platform.PlatformID,
                    IntPtr.Zero,
                IntPtr.Zero },
                 new Device[] { oclDevice },
                (string errInfo, byte[] privateInfo, IntPtr cb, IntPtr userData) => { },
              IntPtr.Zero);



            // Without the out-of-order flag the queue runs commands in the order they are
            // enqueued, which the later methods rely on between kernel and read-back. Profiling is
            // enabled on the queue.
            oclCQ = oclContext.CreateCommandQueue(oclDevice, CommandQueueProperties.PROFILING_ENABLE);
            Kernels = new Dictionary<string, Kernel>();
            // All five kernels come from this one source string.
            OpenCLNet.Program program = oclContext.CreateProgramWithSource(CLCode);



            try
            {
                program.Build();
            }
            catch (OpenCLBuildException bldEx)
            {

            }



            // Each name must match a __kernel function in CLCode, and later methods look kernels
            // up by these keys.
            foreach (var f in new string[] { "vector_add_gpu", "vector_revertcolor_gpu", "vector_DSCnofor_gpu", "vector_DSCstruct_gpu", "Init_DSCINDEX" })
                Kernels.Add(f, program.CreateKernel(f));

            // Each kernel holds its own reference to the built program, so disposing the program
            // here leaves them usable.
            program.Dispose();


        }

        /// <summary>
        /// Replaces the lookup table, index data and output image buffers with fresh copies of the
        /// given arrays. It must run before DSCstruct_CL, and again whenever any of these arrays
        /// change.
        /// </summary>
        public void SetMems(int[] mapTable, uint[] pDscIndex, byte[] dscedImage)
        {
            if (memMapTable != null) { memMapTable.Dispose(); }
            if (nm_pDSCedImage != null) { nm_pDSCedImage.Dispose();}
            if (npDscIndexuiAlpha != null) { npDscIndexuiAlpha.Dispose(); }

            //固定映射表缓存
            GCHandle pin = GCHandle.Alloc(mapTable, GCHandleType.Pinned);
            // mapTable is uploaded as 4-byte ints. The kernel indexes it by raw byte values, so it
            // needs 256 entries to cover every byte.
            memMapTable = oclContext.CreateBuffer(MemFlags.READ_WRITE | MemFlags.COPY_HOST_PTR, mapTable.Length * 4, mapTable.ToIntPtr());
            // COPY_HOST_PTR makes OpenCL copy the data inside CreateBuffer, so the pin can be
            // freed as soon as the call returns.
            pin.Free();

            //直接缓存标识信息
            pin = GCHandle.Alloc(pDscIndex, GCHandleType.Pinned);
            npDscIndexuiAlpha = oclContext.CreateBuffer(MemFlags.READ_WRITE | MemFlags.COPY_HOST_PTR, pDscIndex.Length*4, pDscIndex.ToIntPtr());
            pin.Free();

            pin = GCHandle.Alloc(dscedImage, GCHandleType.Pinned);
            // This size fixes the output buffer; DSCstruct_CL writes into it and reads back from
            // its start.
            nm_pDSCedImage = oclContext.CreateBuffer(MemFlags.READ_WRITE | MemFlags.COPY_HOST_PTR, dscedImage.Length, dscedImage.ToIntPtr());
            pin.Free();
        }

        /// <summary>
        /// Uploads the first length entries of the index table for DSCstruct_CL, at 10 bytes each,
        /// so length must not exceed the array length. The kernel reads entry i for work item i,
        /// which means width/2*height entries are read.
        /// </summary>
        public void SetDSCindex(DSConverter.DSC_INDEX[] dsc_index, int length)
        {
            if (memDSCIndex != null) { memDSCIndex.Dispose(); }
            GCHandle pin = GCHandle.Alloc(dsc_index, GCHandleType.Pinned);
            memDSCIndex = oclContext.CreateBuffer(MemFlags.READ_WRITE | MemFlags.COPY_HOST_PTR, length*5*2, dsc_index.ToIntPtr());
            pin.Free();
        }

        /// <summary>
        /// Converts one raw frame using the buffers set by SetMems and SetDSCindex, which must both
        /// have run. It returns Image_copy filled from the device image.
        /// </summary>
        public byte[] DSCstruct_CL(int[] mapTable, DSConverter.DSC_INDEX[] dsc_index, byte[] pRawData, byte[] Image_copy,int m_nWidth,int m_nHeight,int m_nPixelByteCnt,int m_nLineCnt,int m_nSampleCnt)
        {
           
           
            //输入数据
            if (npRawData != null) { npRawData.Dispose(); }
            GCHandle pin = GCHandle.Alloc(pRawData, GCHandleType.Pinned);
            // The raw frame goes into a new buffer on every call. Because of COPY_HOST_PTR the pin
            // can end right after creation.
            npRawData = oclContext.CreateBuffer(MemFlags.READ_WRITE | MemFlags.COPY_HOST_PTR, pRawData.Length, pRawData.ToIntPtr());
            pin.Free();

            // For one left-half pixel the kernel reads entry idxCL and blends four raw neighbours
            // (line-1 or line, sample-1 or sample), each mapped through the table. It blends first
            // along samples with uiPartSample and >>8, then across lines with uiPartLine and >>16,
            // and clamps the result to 255. For example, four table values of 25600 with zero
            // fractions give 25600*255>>8 = 25500, then 25500*255>>16 = 99. Neighbours off the
            // data, such as line-1 when uiLine is 0, count as 0.
            Kernels["vector_DSCstruct_gpu"].SetArg(0, memMapTable);

            Kernels["vector_DSCstruct_gpu"].SetArg(1, memDSCIndex);
            // pRawData is read as one row of m_nSampleCnt bytes per line, at index
            // line*m_nSampleCnt+sample, so it needs m_nLineCnt*m_nSampleCnt bytes for entries
            // whose line and sample lie within the counts.
            Kernels["vector_DSCstruct_gpu"].SetArg(2, npRawData);
            // Output rows are padded to a multiple of 4 bytes: width 101 at 3 bytes per pixel
            // gives (303+3)/4*4 = 304. The grey value goes in bytes 0 to 2 and uiAlpha in byte 3;
            // an entry with alpha 0 sets only byte 3, to 255, on both pixels.
            Kernels["vector_DSCstruct_gpu"].SetArg(3, nm_pDSCedImage);
            Kernels["vector_DSCstruct_gpu"].SetArg(4, m_nWidth);
            Kernels["vector_DSCstruct_gpu"].SetArg(5, m_nHeight);
            Kernels["vector_DSCstruct_gpu"].SetArg(6, m_nPixelByteCnt);
            Kernels["vector_DSCstruct_gpu"].SetArg(7, m_nLineCnt);
            Kernels["vector_DSCstruct_gpu"].SetArg(8, m_nSampleCnt);


            // One work item per left-half pixel, since each item also writes the mirrored
            // right-half pixel. For an odd width, width/2 truncates in each row, so no item maps
            // past the last row.
            oclCQ.EnqueueNDRangeKernel(Kernels["vector_DSCstruct_gpu"], 1, new int[1], new int[] { m_nWidth / 2 * m_nHeight }, null);
            // The queue runs in order, so the read below sees the kernel's writes. Both the
            // blocking read and Finish complete before the pin on Image_copy is freed.
            oclCQ.EnqueueBarrier();
            pin = GCHandle.Alloc(Image_copy, GCHandleType.Pinned);
            // Reads Image_copy.Length bytes from the start of the output buffer, so Image_copy
            // must be no longer than the image given to SetMems.
            oclCQ.EnqueueReadBuffer(nm_pDSCedImage, true, 0, Image_copy.Length, Image_copy.ToIntPtr());
            oclCQ.Finish();
            pin.Free();

            // Returns the same array that was passed in, now filled.
            return Image_copy;

        }




         /// <summary>
         /// Fills the index table on the GPU for the left half of the image: which line and sample
         /// each pixel maps to, its fractional weights, and its alpha. m_pDscIndex needs at least
         /// width*height/2 entries and is overwritten and returned; an entry outside the sector
         /// gets only alpha 0 and keeps its other fields. The angles must be in the same
         /// units as atan (radians). A negative dead region flips the radius and angle signs before
         /// mapping.
         /// </summary>
         public DSConverter.DSC_INDEX[] InitDSC_CL(DSConverter.DSC_INDEX[] m_pDscIndex,
            int m_nWidth, int m_nHeight, float m_dbScaleSample, float m_dbScalePixel,
            float m_dbDeadRgn, float m_dbSectorAngle, int m_nLineCnt, int m_nSampleCnt, float m_CenterDotdbX, float m_CenterDotdbY)
         {

            //调入显存

            if (npRawdsc != null) { npRawdsc.Dispose(); }
            // Entries are 10 bytes each, and the same size is used for the read-back below.
            // The array stays pinned until the read-back below has finished.
            GCHandle pin = GCHandle.Alloc(m_pDscIndex, GCHandleType.Pinned);
            npRawdsc = oclContext.CreateBuffer(MemFlags.READ_WRITE | MemFlags.COPY_HOST_PTR, m_pDscIndex.Length * 5*2, m_pDscIndex.ToIntPtr());

            // Work item i takes the pixel at column i % (width/2) and row i / (width/2), measured
            // from the centre point and scaled by m_dbScalePixel. The sample index is (radius -
            // dead region) / m_dbScaleSample. The line index is (sector/2 + atan(dx/dy)) divided
            // by sector/(lines-1). For example, with 129 lines, angle 0 gives line index 64, and
            // angles of -sector/2 and +sector/2 give 0 and 128.
            Kernels["Init_DSCINDEX"].SetArg(0, npRawdsc);
            Kernels["Init_DSCINDEX"].SetArg(1, m_nWidth);
            Kernels["Init_DSCINDEX"].SetArg(2, m_nHeight);
            Kernels["Init_DSCINDEX"].SetArg(3, m_dbScaleSample);
            Kernels["Init_DSCINDEX"].SetArg(4, m_dbScalePixel);
            Kernels["Init_DSCINDEX"].SetArg(5, m_dbDeadRgn);
            Kernels["Init_DSCINDEX"].SetArg(6, m_dbSectorAngle);
            Kernels["Init_DSCINDEX"].SetArg(7, m_nLineCnt);
            Kernels["Init_DSCINDEX"].SetArg(8, m_nSampleCnt);
            Kernels["Init_DSCINDEX"].SetArg(9, m_CenterDotdbX);
            Kernels["Init_DSCINDEX"].SetArg(10, m_CenterDotdbY);

            // Each index is shifted by +1 and truncated, so uiLine-1 and uiSample-1 are the floor
            // positions that vector_DSCstruct_gpu uses as its lower neighbours. The fractions are
            // scaled to 0 to 255: line index 3.25 gives uiLine 4 and uiPartLine 63. Alpha is 255
            // only when uiLine and uiSample are above 0 and below their counts. In the other
            // branch all four corner weights are 0, so alpha comes out 0.
            oclCQ.EnqueueNDRangeKernel(Kernels["Init_DSCINDEX"], 1, new int[1], new int[] { m_nWidth / 2 * m_nHeight }, null);
            oclCQ.EnqueueBarrier();


            // Blocking read of the whole buffer into the pinned array, so entries past
            // width/2*height come back as they were uploaded.
            oclCQ.EnqueueReadBuffer(npRawdsc, true, 0, m_pDscIndex.Length*5*2, m_pDscIndex.ToIntPtr());

             oclCQ.Finish();
            // The pin is freed only after Finish, since the blocking read writes through this
            // array's address.
            pin.Free();

            return m_pDscIndex;

        }


       

        /// <summary>
        /// Releases the device buffers first, then the queue, the context and the device, each only
        /// if it was created.
        /// </summary>
        ~DSConverterOCL()
        {

              if (npRawData != null) { npRawData.Dispose(); }
              if (npRawdsc != null) { npRawdsc.Dispose(); }
              if (memMapTable != null) {memMapTable.Dispose(); }
              if (nm_pDSCedImage != null) {nm_pDSCedImage.Dispose(); }
              if (npDscIndexuiAlpha != null) {npDscIndexuiAlpha.Dispose(); }
            if (memDSCIndex != null) { memDSCIndex.Dispose(); }

            if (oclCQ != null) { oclCQ.Dispose(); }
            if (oclContext != null) { oclContext.Dispose(); }
            if (oclDevice != null) { oclDevice.Dispose(); }
    }

        #region CL源码
        /// <summary>
        /// Kernel source compiled by the constructor. vector_add_gpu adds two int arrays element by
        /// element, and vector_revertcolor_gpu writes 255 minus each byte. vector_DSCnofor_gpu does
        /// the same blend as vector_DSCstruct_gpu but reads the index as a flat uint array, five
        /// per entry, with the fields at offsets 0 to 4. DSC_INDEX holds five unsigned shorts, 10
        /// bytes, ordered alpha, line, sample, line fraction and sample fraction, which the host
        /// buffer sizes must match.
        /// </summary>
        static string CLCode = @"
__kernel void vector_add_gpu(__global int* src_a, __global int* src_b, __global int* res)
{
    const int idx = get_global_id(0);
    res[idx] =src_a[idx] + src_b[idx];
}
__kernel void vector_revertcolor_gpu(__global uchar* src_a, __global uchar* res)
{
    const int idx = get_global_id(0);
    res[idx] =255-src_a[idx];
}


struct DSC_INDEX
{
     unsigned short uiAlpha;
     unsigned short uiLine;
     unsigned short uiSample;
     unsigned short uiPartLine;
     unsigned short uiPartSample;
};

__kernel void  vector_DSCnofor_gpu(__global int* m_nHeightarr,
__global unsigned int* pDscIndex,int escindexwidth,
__global unsigned char* pRawData,
__global unsigned char* m_pDSCedImage,int m_nWidth, int  m_nHeight, int m_nPixelByteCnt, int m_nLineCnt, int m_nSampleCnt)
        {
            const int idxCL = get_global_id(0);

            int nDscIndexPos = 0;
            int nImagePos = 0;

int hw=(m_nWidth/2);
int rowIdx=idxCL/hw;
int remainder=idxCL%hw;

int idx=rowIdx*m_nWidth+remainder;

                int offset=idx%m_nWidth;

                nImagePos = (m_nWidth * m_nPixelByteCnt + 3) / 4 * 4 * (idx/m_nWidth); 
                int nLeftPos = nImagePos;
                int nRightPos = nImagePos + (m_nWidth - 1) * m_nPixelByteCnt;

                nLeftPos =nImagePos+ offset*m_nPixelByteCnt;
                nRightPos = nRightPos-offset*m_nPixelByteCnt;
                //for (int x = 0; x < m_nWidth / 2; x++)
                {
                  
                int index=idx/m_nWidth*m_nWidth/2+offset;

                    if (pDscIndex[index*5+0] == 0)
                    {
                        m_pDSCedImage[nRightPos + 3] = 255;
                        m_pDSCedImage[nLeftPos + 3] = 255;

                    }

                    else
                    {

                        unsigned int tl, tr, bl, br;
                        unsigned int l, r;
                        unsigned int gray;
                        {
                            br = (unsigned int)(pDscIndex[index*5+1] * m_nSampleCnt + pDscIndex[index*5+2]);
                            bl = (unsigned int)(br - m_nSampleCnt);
                            tr = br - 1;
                            tl = tr - (unsigned  int)m_nSampleCnt;
                            if (pDscIndex[index*5+1] == 0)
                            {
                                tl = bl = 0xFFFFFFFF;
                            }
                            if (pDscIndex[index*5+2] == 0)
                            {
                                tl = tr = 0xFFFFFFFF;
                            }
                            else if (pDscIndex[index*5+2] >= m_nSampleCnt)
                            {
                                bl = br = 0xFFFFFFFF;
                            }
                            tl = (tl == 0xFFFFFFFF) ? (unsigned int)0 : (unsigned int)m_nHeightarr[pRawData[tl]];
                            tr = (tr == 0xFFFFFFFF) ? (unsigned int)0 : (unsigned int)m_nHeightarr[pRawData[tr]];
                            bl = (bl == 0xFFFFFFFF) ? (unsigned int)0 : (unsigned int)m_nHeightarr[pRawData[bl]];
                            br = (br == 0xFFFFFFFF) ? (unsigned int)0 : (unsigned int)m_nHeightarr[pRawData[br]];
                            l = (tl * (255 - pDscIndex[index*5+4]) + bl * pDscIndex[index*5+4]) >> 8;
                            r = (tr * (255 - pDscIndex[index*5+4]) + br * pDscIndex[index*5+4]) >> 8;
                            gray = l * (255 - pDscIndex[index*5+3]) + r * pDscIndex[index*5+3];
                            gray >>= 16;
                            if (gray > 255)
                            {
                                gray = 255;
                            }

                            m_pDSCedImage[nLeftPos + 3] = (unsigned char)pDscIndex[index*5+0];
                            m_pDSCedImage[nLeftPos] = (unsigned char)gray;
                            m_pDSCedImage[nLeftPos + 1] = (unsigned char)gray;
                            m_pDSCedImage[nLeftPos + 2] = (unsigned char)gray;
                        }
                        {
                            br = (unsigned  int)((m_nLineCnt - 1 - pDscIndex[index*5+1]) * m_nSampleCnt + pDscIndex[index*5+2]);
                            bl = (unsigned  int)(br + m_nSampleCnt);
                            tr = br - 1;
                            tl = (unsigned  int)(tr + m_nSampleCnt);

                            if (pDscIndex[index*5+1] == 0)
                            {
                                tl = bl = 0xFFFFFFFF;
                            }
                            if (pDscIndex[index*5+2] == 0)
                            {
                                tl = tr = 0xFFFFFFFF;
                            }
                            else if (pDscIndex[index*5+2] >= m_nSampleCnt)
                            {
                                bl = br = 0xFFFFFFFF;
                            }

                            tl = (tl == 0xFFFFFFFF) ? (unsigned int)0 : (unsigned int)m_nHeightarr[pRawData[tl]];
                            tr = (tr == 0xFFFFFFFF) ? (unsigned int)0 : (unsigned int)m_nHeightarr[pRawData[tr]];
                            bl = (bl == 0xFFFFFFFF) ? (unsigned int)0 : (unsigned int)m_nHeightarr[pRawData[bl]];
                            br = (br == 0xFFFFFFFF) ? (unsigned int)0 : (unsigned int)m_nHeightarr[pRawData[br]];

                            l = (tl * (255 - pDscIndex[index*5+4]) + bl * pDscIndex[index*5+4]) >> 8;
                            r = (tr * (255 - pDscIndex[index*5+4]) + br * pDscIndex[index*5+4]) >> 8;
                            gray = (l * (255 - pDscIndex[index*5+3]) + r * pDscIndex[index*5+3]) >> 16;
                            if (gray > 255)
                            {
                                gray = 255;
                            }

                            m_pDSCedImage[nRightPos + 3] = (unsigned char)pDscIndex[index*5+0];
                            m_pDSCedImage[nRightPos] = (unsigned char)gray;
                            m_pDSCedImage[nRightPos + 1] = (unsigned char)gray;
                            m_pDSCedImage[nRightPos + 2] = (unsigned char)gray;

                        }
                    }
                    
                }
        }


__kernel void  vector_DSCstruct_gpu(__global int* m_nHeightarr,
__global struct DSC_INDEX* pDscIndex,
__global unsigned char* pRawData,
__global unsigned char* m_pDSCedImage,int m_nWidth, int  m_nHeight, int m_nPixelByteCnt, int m_nLineCnt, int m_nSampleCnt)
        {
            const int idxCL = get_global_id(0);

            int nDscIndexPos = 0;
            int nImagePos = 0;

            int hw=(m_nWidth/2);
            int rowIdx=idxCL/hw;
            int remainder=idxCL%hw;

            int idx=rowIdx*m_nWidth+remainder;

                int offset=idx%m_nWidth;

                nImagePos = (m_nWidth * m_nPixelByteCnt + 3) / 4 * 4 * (idx/m_nWidth); 
                int nLeftPos = nImagePos;
                int nRightPos = nImagePos + (m_nWidth - 1) * m_nPixelByteCnt;

                nLeftPos =nImagePos+ offset*m_nPixelByteCnt;
                nRightPos = nRightPos-offset*m_nPixelByteCnt;
                //for (int x = 0; x < m_nWidth / 2; x++)
                {
                  
                int index=idx/m_nWidth*m_nWidth/2+offset;

                    if (pDscIndex[idxCL].uiAlpha == 0)
                    {
                        m_pDSCedImage[nRightPos + 3] = 255;
                        m_pDSCedImage[nLeftPos + 3] = 255;

                    }

                    else
                    {

                        unsigned int tl, tr, bl, br;
                        unsigned int l, r;
                        unsigned int gray;
                        {
                            br = (unsigned int)(pDscIndex[idxCL].uiLine * m_nSampleCnt + pDscIndex[idxCL].uiSample);
                            bl = (unsigned int)(br - m_nSampleCnt);
                            tr = br - 1;
                            tl = tr - (unsigned  int)m_nSampleCnt;
                            if (pDscIndex[idxCL].uiLine == 0)
                            {
                                tl = bl = 0xFFFFFFFF;
                            }
                            if (pDscIndex[idxCL].uiSample == 0)
                            {
                                tl = tr = 0xFFFFFFFF;
                            }
                            else if (pDscIndex[idxCL].uiSample >= m_nSampleCnt)
                            {
                                bl = br = 0xFFFFFFFF;
                            }
                            tl = (tl == 0xFFFFFFFF) ? (unsigned int)0 : (unsigned int)m_nHeightarr[pRawData[tl]];
                            tr = (tr == 0xFFFFFFFF) ? (unsigned int)0 : (unsigned int)m_nHeightarr[pRawData[tr]];
                            bl = (bl == 0xFFFFFFFF) ? (unsigned int)0 : (unsigned int)m_nHeightarr[pRawData[bl]];
                            br = (br == 0xFFFFFFFF) ? (unsigned int)0 : (unsigned int)m_nHeightarr[pRawData[br]];
                            l = (tl * (255 - pDscIndex[idxCL].uiPartSample) + bl * pDscIndex[idxCL].uiPartSample) >> 8;
                            r = (tr * (255 - pDscIndex[idxCL].uiPartSample) + br * pDscIndex[idxCL].uiPartSample) >> 8;
                            gray = l * (255 - pDscIndex[idxCL].uiPartLine) + r * pDscIndex[idxCL].uiPartLine;
                            gray >>= 16;
                            if (gray > 255)
                            {
                                gray = 255;
                            }

                            m_pDSCedImage[nLeftPos + 3] = (unsigned char)pDscIndex[idxCL].uiAlpha ;
                            m_pDSCedImage[nLeftPos] = (unsigned char)gray;
                            m_pDSCedImage[nLeftPos + 1] = (unsigned char)gray;
                            m_pDSCedImage[nLeftPos + 2] = (unsigned char)gray;
                        }
                        {
                            br = (unsigned  int)((m_nLineCnt - 1 - pDscIndex[idxCL].uiLine) * m_nSampleCnt + pDscIndex[idxCL].uiSample);
                            bl = (unsigned  int)(br + m_nSampleCnt);
                            tr = br - 1;
                            tl = (unsigned  int)(tr + m_nSampleCnt);

                            if (pDscIndex[idxCL].uiLine == 0)
                            {
                                tl = bl = 0xFFFFFFFF;
                            }
                            if (pDscIndex[idxCL].uiSample == 0)
                            {
                                tl = tr = 0xFFFFFFFF;
                            }
                            else if (pDscIndex[idxCL].uiSample >= m_nSampleCnt)
                            {
                                bl = br = 0xFFFFFFFF;
                            }

                            tl = (tl == 0xFFFFFFFF) ? (unsigned int)0 : (unsigned int)m_nHeightarr[pRawData[tl]];
                            tr = (tr == 0xFFFFFFFF) ? (unsigned int)0 : (unsigned int)m_nHeightarr[pRawData[tr]];
                            bl = (bl == 0xFFFFFFFF) ? (unsigned int)0 : (unsigned int)m_nHeightarr[pRawData[bl]];
                            br = (br == 0xFFFFFFFF) ? (unsigned int)0 : (unsigned int)m_nHeightarr[pRawData[br]];

                            l = (tl * (255 - pDscIndex[idxCL].uiPartSample) + bl * pDscIndex[idxCL].uiPartSample) >> 8;
                            r = (tr * (255 - pDscIndex[idxCL].uiPartSample) + br * pDscIndex[idxCL].uiPartSample) >> 8;
                            gray = (l * (255 - pDscIndex[idxCL].uiPartLine) + r * pDscIndex[idxCL].uiPartLine) >> 16;
                            if (gray > 255)
                            {
                                gray = 255;
                            }

                            m_pDSCedImage[nRightPos + 3] = (unsigned char)pDscIndex[idxCL].uiAlpha ;
                            m_pDSCedImage[nRightPos] = (unsigned char)gray;
                            m_pDSCedImage[nRightPos + 1] = (unsigned char)gray;
                            m_pDSCedImage[nRightPos + 2] = (unsigned char)gray;

                        }
                    }
                    
                }
        }

__kernel void
  Init_DSCINDEX(
       __global struct DSC_INDEX* m_pDscIndex,
       int m_nWidth, int  m_nHeight,
       float m_dbScaleSample,float m_dbScalePixel,
       float m_dbDeadRgn, float m_dbSectorAngle,
       int m_nLineCnt, int m_nSampleCnt,
       float m_CenterDotdbX,float m_CenterDotdbY
  )
{
   const int idxCL = get_global_id(0);

            int nDscIndexPos = 0;
            int nImagePos = 0;

            int hw=(m_nWidth/2);
            int rowIdx=idxCL/hw;
            int remainder=idxCL%hw;

            int idx=rowIdx*m_nWidth+remainder;
            
                    float imgDotdbX = (float)remainder;
                    float imgDotdbY = (float)rowIdx;

                    float dbX = (imgDotdbX - m_CenterDotdbX) * m_dbScalePixel;
                    float dbY = (imgDotdbY - m_CenterDotdbY) * m_dbScalePixel;
                    float radius = sqrt(dbX * dbX + dbY * dbY);
                    float angle = atan(dbX / dbY);
                    if(m_dbDeadRgn<0) {radius =-radius;angle = -angle; }
                    float sampleindex = (radius - m_dbDeadRgn) / m_dbScaleSample;
                    float lineindex = (m_dbSectorAngle / 2.0 + angle) / (m_dbSectorAngle / (float)(m_nLineCnt - 1.0));
                    //SAMPLE_DOT sampDot = new SAMPLE_DOT();
                    float smpDotdbLineIndex = lineindex;
                    float smpDotdbSampleIndex = sampleindex;
                    
                    if ((smpDotdbLineIndex <= -1.0)
                        || (smpDotdbLineIndex >= (float)m_nLineCnt)
                        || (smpDotdbSampleIndex <= -1.0)
                        || (smpDotdbSampleIndex >= (float)m_nSampleCnt)
                        )
                    {
                        m_pDscIndex[idxCL].uiAlpha = 0;
                        return;
                    }
                    smpDotdbLineIndex += 1.0;
                    smpDotdbSampleIndex += 1.0;
                    m_pDscIndex[idxCL].uiLine = (unsigned short)(smpDotdbLineIndex); 

                    m_pDscIndex[idxCL].uiSample = (unsigned short)(smpDotdbSampleIndex);
                    float partline = smpDotdbLineIndex - (float)(m_pDscIndex[idxCL].uiLine);
                    float partsample = smpDotdbSampleIndex - (float)(m_pDscIndex[idxCL].uiSample);
                    m_pDscIndex[idxCL].uiPartLine = (unsigned short)(partline * 255.999999);
                    m_pDscIndex[idxCL].uiPartSample = (unsigned short)(partsample * 255.999999);
                    if (m_pDscIndex[idxCL].uiLine > 0
                        && m_pDscIndex[idxCL].uiLine < m_nLineCnt
                        && m_pDscIndex[idxCL].uiSample > 0
                        && m_pDscIndex[idxCL].uiSample < m_nSampleCnt
                        )
                    {
                        m_pDscIndex[idxCL].uiAlpha = 255;
                    }
                    else
                    {
                        float tl, tr, bl, br;
                        tl = tr = bl = br = 0;
                        if (m_pDscIndex[idxCL].uiLine <= 0)
                        {
                            tl = bl = 0.0;
                        }
                        if (m_pDscIndex[idxCL].uiSample <= 0)
                        {
                            tl = tr = 0.0;
                        }
                        else if (m_pDscIndex[idxCL].uiSample >= m_nSampleCnt)
                        {
                            bl = br = 0.0;
                        }
                        float alpha = (tl * (1.0 - partline) + tr * partline) * (1.0 - partsample)
                                    + (bl * (1.0 - partline) + br * partline) * partsample;
                        alpha *= 255.9999;
                        if (alpha < 0.0)
                        {
                            m_pDscIndex[idxCL].uiAlpha = 0;
                        }
                        else if (alpha > 255.0)
                        {
                            m_pDscIndex[idxCL].uiAlpha = 255;
                        }
                        else
                        {
                            m_pDscIndex[idxCL].uiAlpha = (unsigned short)alpha;
                        }
                    }
}
";
        #endregion
    }
}
