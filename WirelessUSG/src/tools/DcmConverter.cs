using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.IO;
using System.Numerics;
using System.Text;
using ZalteTro.ZalteTro;
using ZalteTro_CS.Model;

namespace ZalteTro_CS.tools
{
    /// <summary>
    /// Saves the shown image as a DICOM file (ultrasound secondary capture, RGB, explicit VR little
    /// endian) beside the JPEG images, with the patient and the frame's capture time, and tells the
    /// host.
    /// </summary>
    public class DcmConverter
    {
        private const string SecondaryCaptureImageStorage = "1.2.840.10008.5.1.4.1.1.7";
        private const string ExplicitVRLittleEndian = "1.2.840.10008.1.2.1";
        private const string ImplementationClassUID = "2.25.51466189555534546082793411250519130247";

        public static string SaveDICOM(Bitmap bitmap, USRawImage rawImage)
        {
            string folder = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\WirelessUSG\\" + Preset.DefaultPath;
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            // Names are unique only to the second. A second save within it gets the same path, and
            // WriteAllBytes replaces that file.
            string path = folder + "\\WirelessUSG" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".dcm";
            string patientJson = Patient.GetInstance().GetPatientJson();
            // JObject.Parse throws unless the patient JSON is an object, and then nothing is
            // written.
            File.WriteAllBytes(path, MakeDICOM(bitmap, rawImage.timeCap, JObject.Parse(patientJson)));
            WirelessUSGCallbackManager.GetInstance().OnSaveDcm(path, patientJson);
            return path;
        }

        /// <summary>
        /// The whole file: 128-byte preamble, "DICM", the file meta group and the data set.
        /// </summary>
        public static byte[] MakeDICOM(Bitmap bitmap, DateTime captured, JObject patient)
        {
            // The same UID goes in both the meta group (0002,0003) and the data set (0008,0018),
            // which must match.
            string instanceUID = NewUID();
            var meta = new MemoryStream();
            var metaWriter = new BinaryWriter(meta);
            WriteElement(metaWriter, 0x0002, 0x0001, "OB", new byte[] { 0, 1 });
            WriteElement(metaWriter, 0x0002, 0x0002, "UI", SecondaryCaptureImageStorage);
            WriteElement(metaWriter, 0x0002, 0x0003, "UI", instanceUID);
            WriteElement(metaWriter, 0x0002, 0x0010, "UI", ExplicitVRLittleEndian);
            WriteElement(metaWriter, 0x0002, 0x0012, "UI", ImplementationClassUID);

            var file = new MemoryStream();
            var writer = new BinaryWriter(file);
            writer.Write(new byte[128]);
            writer.Write(Encoding.ASCII.GetBytes("DICM"));
            // The group length counts the meta elements that follow, so they are built in their
            // own stream first to know it.
            WriteElement(writer, 0x0002, 0x0000, "UL", BitConverter.GetBytes((uint)meta.Length));
            writer.Write(meta.ToArray());

            // A missing or unparseable birth date is written as an empty, zero-length element.
            string birth = "";
            if (DateTime.TryParse(patient["Patient_Birth"]?.ToString(), out DateTime birthDate))
            {
                birth = birthDate.ToString("yyyyMMdd");
            }
            // Declares UTF-8, which the text overload of WriteElement encodes with.
            WriteElement(writer, 0x0008, 0x0005, "CS", "ISO_IR 192");
            // Tags must rise in order within the data set, so new elements go in their sorted
            // place and pixel data stays last.
            WriteElement(writer, 0x0008, 0x0016, "UI", SecondaryCaptureImageStorage);
            WriteElement(writer, 0x0008, 0x0018, "UI", instanceUID);
            WriteElement(writer, 0x0008, 0x0020, "DA", captured.ToString("yyyyMMdd"));
            WriteElement(writer, 0x0008, 0x0030, "TM", captured.ToString("HHmmss"));
            WriteElement(writer, 0x0008, 0x0060, "CS", "US");
            WriteElement(writer, 0x0008, 0x0064, "CS", "WSD");
            WriteElement(writer, 0x0010, 0x0010, "PN", patient["Patient_Name"]?.ToString() ?? "");
            WriteElement(writer, 0x0010, 0x0020, "LO", patient["Patient_ID"]?.ToString() ?? "");
            WriteElement(writer, 0x0010, 0x0030, "DA", birth);
            // Only "1" gives M. Anything else, including a missing value, gives F.
            WriteElement(writer, 0x0010, 0x0040, "CS", patient["Patient_Gender"]?.ToString() == "1" ? "M" : "F");
            // New study and series UIDs make each saved image its own study and series.
            WriteElement(writer, 0x0020, 0x000D, "UI", NewUID());
            WriteElement(writer, 0x0020, 0x000E, "UI", NewUID());
            WriteElement(writer, 0x0028, 0x0002, "US", BitConverter.GetBytes((ushort)3));
            WriteElement(writer, 0x0028, 0x0004, "CS", "RGB");
            // Planar configuration 0 means R, G, B per pixel, as the loop below lays them out.
            WriteElement(writer, 0x0028, 0x0006, "US", BitConverter.GetBytes((ushort)0));
            // Cast to ushort, so sizes over 65535 wrap.
            WriteElement(writer, 0x0028, 0x0010, "US", BitConverter.GetBytes((ushort)bitmap.Height));
            WriteElement(writer, 0x0028, 0x0011, "US", BitConverter.GetBytes((ushort)bitmap.Width));
            WriteElement(writer, 0x0028, 0x0100, "US", BitConverter.GetBytes((ushort)8));
            WriteElement(writer, 0x0028, 0x0101, "US", BitConverter.GetBytes((ushort)8));
            WriteElement(writer, 0x0028, 0x0102, "US", BitConverter.GetBytes((ushort)7));
            WriteElement(writer, 0x0028, 0x0103, "US", BitConverter.GetBytes((ushort)0));
            // For example, 640 x 480 gives 921,600 bytes. An odd total gets a zero pad byte in
            // WriteElement.
            byte[] pixels = new byte[bitmap.Width * bitmap.Height * 3];
            int i = 0;
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    // GetPixel's alpha is dropped.
                    Color color = bitmap.GetPixel(x, y);
                    pixels[i++] = color.R;
                    pixels[i++] = color.G;
                    pixels[i++] = color.B;
                }
            }
            WriteElement(writer, 0x7FE0, 0x0010, "OB", pixels);
            return file.ToArray();
        }

        /// <summary>
        /// A UID under the 2.25 root, made from a random UUID.
        /// </summary>
        private static string NewUID()
        {
            byte[] bytes = Guid.NewGuid().ToByteArray();
            // The zero high byte keeps BigInteger from reading the 16 bytes as negative. At most
            // 39 digits keeps the UID within 44 characters, under the 64 limit.
            Array.Resize(ref bytes, 17);
            return "2.25." + new BigInteger(bytes);
        }

        private static void WriteElement(BinaryWriter writer, ushort group, ushort element, string vr, string value)
        {
            // Text is UTF-8 (ISO_IR 192). Odd lengths are padded: UIDs with a zero byte, text with a
            // space.
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            if (bytes.Length % 2 == 1)
            {
                bytes = Encoding.UTF8.GetBytes(value + (vr == "UI" ? "\0" : " "));
            }
            WriteElement(writer, group, element, vr, bytes);
        }

        private static void WriteElement(BinaryWriter writer, ushort group, ushort element, string vr, byte[] value)
        {
            // Byte values pad with a zero byte, and the written length includes the pad.
            if (value.Length % 2 == 1)
            {
                Array.Resize(ref value, value.Length + 1);
            }
            // BinaryWriter is little endian, matching the transfer syntax.
            writer.Write(group);
            writer.Write(element);
            writer.Write(Encoding.ASCII.GetBytes(vr));
            // OB takes two reserved bytes and a 4-byte length. Other VRs take a 2-byte length, so
            // their values must stay under 64 KiB.
            if (vr == "OB")
            {
                writer.Write((ushort)0);
                writer.Write((uint)value.Length);
            }
            else
            {
                writer.Write((ushort)value.Length);
            }
            writer.Write(value);
        }
    }
}
