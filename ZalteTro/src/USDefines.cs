namespace ZalteTro.ZalteTro
{
    /// <summary>
    /// Constants and level names used by some probe files, under the names those files use.
    /// </summary>
    public static class USDefines
    {
        public const double DEGREE_TO_RADIANS = System.Math.PI / 180;
    }

    public static class USDefineHeader
    {
        public const float LINEAR_PROBE_DEAD_REGION = USProbe.LINEAR_PROBE_DEAD_REGION;
    }

    /// <summary>
    /// Index of the four per-zoom entries of the imaging tables.
    /// </summary>
    public enum USPixelsLength
    {
        USPixelsLengthSmall = 0,
        USPixelsLengthMiddle,
        USPixelsLengthLarge,
        USPixelsLengthHuge,
        USPixelsLengthCount,
    }

    public enum USDepthLevel
    {
        USDepthLevelShallow = 0,
        USDepthLevelMiddle,
        USDepthLevelDeep,
        USDepthLevelVeryDeep,
    }

    /// <summary>
    /// Enhancement modes that some probes give as their default.
    /// </summary>
    public enum End_Image_Enhance
    {
        IMAGE_ENHANCE_OFF = 0,
        IMAGE_ENHANCE_LOW,
        IMAGE_ENHANCE_MEDIUM,
    }

    public enum IMAGE_ENHANCE_LEVEL
    {
        IMAGING_ENHANCE_NONE = 0,
        IMAGING_ENHANCE_LOW,
    }

    /// <summary>
    /// Head of a probe with two transducers, as USProbe.TRANSDUCER_SELECTION_A.
    /// </summary>
    public static class RE5_TRANSDUCER
    {
        public const int RE5_TRANSDUCER_A = USProbe.TRANSDUCER_SELECTION_A;
    }

    /// <summary>
    /// How the UI stores examination settings; the numbers are keys in its settings file.
    /// </summary>
    public enum SaveMode
    {
        EXAM_TYPE_NOUSE = 0,
        EXAM_TYPE_MAN = 1,
        EXAM_TYPE_ANIMAL = 2,
        EXAM_TYPE_USERS = 3,
        EXAM_TYPE_VesselMode = 4,
    }
}

namespace DSConverter
{
    /// <summary>
    /// Where a display pixel lies in the raw frame: alpha, line and sample, and the fractions
    /// (0..255) towards the next line and sample. 10 bytes, as the scan conversion kernels read it.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 2)]
    public struct DSC_INDEX
    {
        public ushort uiAlpha;
        public ushort uiLine;
        public ushort uiSample;
        public ushort uiPartLine;
        public ushort uiPartSample;
    }
}

// Namespaces that probe and UI files import without using a type from them. A namespace reaches
// another assembly only with a type in it.
namespace ZalteTro.Util { }
namespace ZalteTro.Utils { }
namespace ZalteTro.Cal { }
namespace ZalteTro.ZalteTro.PICK { }
namespace CUDA { }
namespace NT.CDK.USImage { }
namespace ZalteTro.ZalteTro.Executable.Interfaces
{
    internal static class InterfacesNamespace
    {
    }
}
