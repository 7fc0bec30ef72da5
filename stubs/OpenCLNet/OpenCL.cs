// Stand-in for the OpenCLNet binding of OpenCL. These machines have no GPU and no OpenCL
// driver: the stand-in reports no platform, so no device, context or kernel can be made.
using System;

namespace OpenCLNet
{
    public enum DeviceType
    {
        GPU,
    }

    public enum ContextProperties : long
    {
        PLATFORM = 0x1084,
    }

    public enum CommandQueueProperties
    {
        PROFILING_ENABLE = 2,
    }

    [Flags]
    public enum MemFlags
    {
        READ_WRITE = 1,
        COPY_HOST_PTR = 32,
    }

    public delegate void ContextNotify(string errInfo, byte[] privateInfo, IntPtr cb, IntPtr userData);

    public class OpenCLBuildException : Exception
    {
    }

    public static class OpenCL
    {
        /// <summary>
        /// Fills nothing and reports 0 platforms.
        /// </summary>
        public static void GetPlatformIDs(uint numEntries, IntPtr[] platforms, out uint numPlatforms)
        {
            numPlatforms = 0;
        }

        public static Platform GetPlatform(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index), "no OpenCL platform");
        }
    }

    public class Platform
    {
        public IntPtr PlatformID { get; private set; }

        public Device[] QueryDevices(DeviceType type)
        {
            return new Device[0];
        }

        public Context CreateContext(IntPtr[] properties, Device[] devices, ContextNotify notify, IntPtr userData)
        {
            throw new NotSupportedException("no OpenCL device");
        }
    }

    public class Device : IDisposable
    {
        public Platform Platform { get; private set; }

        public void Dispose()
        {
        }
    }

    public class Context : IDisposable
    {
        public CommandQueue CreateCommandQueue(Device device, CommandQueueProperties properties)
        {
            throw new NotSupportedException("no OpenCL device");
        }

        public Program CreateProgramWithSource(string source)
        {
            throw new NotSupportedException("no OpenCL device");
        }

        public Mem CreateBuffer(MemFlags flags, long size, IntPtr hostPtr)
        {
            throw new NotSupportedException("no OpenCL device");
        }

        public void Dispose()
        {
        }
    }

    public class Program : IDisposable
    {
        /// <summary>
        /// This always throws OpenCLBuildException, whereas a real build throws only when the
        /// driver's compiler rejects the source.
        /// </summary>
        public void Build()
        {
            throw new OpenCLBuildException();
        }

        public Kernel CreateKernel(string name)
        {
            throw new NotSupportedException("no OpenCL device");
        }

        public void Dispose()
        {
        }
    }

    public class Kernel
    {
        public void SetArg(int index, Mem value)
        {
        }

        public void SetArg(int index, int value)
        {
        }

        public void SetArg(int index, float value)
        {
        }
    }

    public class Mem : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class CommandQueue : IDisposable
    {
        /// <summary>
        /// This method and the other enqueue, read and SetArg calls here ignore their arguments and
        /// do nothing, so no kernel runs and the host memory at ptr is left unchanged. OpenCLNet
        /// passes these calls to the driver.
        /// </summary>
        public void EnqueueNDRangeKernel(Kernel kernel, uint workDim, int[] globalOffset, int[] globalSize, int[] localSize)
        {
        }

        public void EnqueueBarrier()
        {
        }

        public void EnqueueReadBuffer(Mem buffer, bool blocking, long offset, long size, IntPtr ptr)
        {
        }

        public void Finish()
        {
        }

        public void Dispose()
        {
        }
    }
}
