/*
 * File helpers that write text under a WirelessUSG folder in the application base directory,
 * creating the folder when it is absent. The four writers hold one static lock, so their calls in
 * this process run one at a time, and failures are rethrown to the caller. WriteImageData appends
 * and SaveString replaces a whole file. The two WriteImageDataWithFullname overloads write ASCII
 * files into a subfolder that is named either from the current time or by the caller.
 */
using System;
using System.IO;
using System.Text;

namespace ZalteTro.ZalteTro
{
    public class USLog
    {
        /// <summary>
        /// Shared by all four file writers, so only one of them works on the folder at a time
        /// within this process.
        /// </summary>
        private static object loglock = new object();
      
        public static void LogInfo(string strInf)
        {
        }

        public static void WriteImageData(string strInf, string filename)
        {
            lock (loglock)
            {
                try
                {
                    // Appends strInf plus a trailing space, so successive calls build one
                    // space-separated run of text in filename.txt.
                    string path = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\WirelessUSG";
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    string strLogFile = path + "\\" + filename + ".txt";
                    string content = strInf + " ";
                    File.AppendAllText(strLogFile, content);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 以字符串保存
        /// </summary>
        /// <param name="content"></param>
        /// <param name="filename"></param>
        public static void SaveString(string content, string filename)
        {
            lock (loglock)
            {
                try
                {
                    string path = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "\\WirelessUSG";
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    string strLogFile = path + "\\" + filename + ".txt";
                    // Replaces any existing content, unlike WriteImageData.
                    File.WriteAllText(strLogFile, content);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        public static void WriteImageDataWithFullname(string strInf, string fileFullName)
        {
            lock (loglock)
            {
                try
                {
                    string path = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "WirelessUSG\\";
                    // Each call uses a subfolder stamped with the current time to the second, so
                    // calls made in different seconds land in different folders. The timeFolder
                    // overload keeps files together.
                    string secFolder = DateTime.Now.ToString("yyyyMMdd hhmmss") + " Color_IQ_Datas\\";
                    path += secFolder;
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    // fileFullName is appended as given, so it must include any extension. ASCII
                    // encoding turns non-ASCII characters into question marks.
                    string strLogFile = path + fileFullName;
                    string content = strInf + " ";
                    File.WriteAllText(strLogFile, content, Encoding.ASCII);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        public static void WriteImageDataWithFullname(string strInf, string fileFullName, string timeFolder)
        {
            lock (loglock)
            {
                try
                {
                    string path = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "WirelessUSG\\";
                    // timeFolder is joined without a separator, so it must end with a backslash
                    // for fileFullName to land inside it.
                    path += timeFolder;
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    string strLogFile = path + fileFullName;
                    string content = strInf + " ";
                    File.WriteAllText(strLogFile, content, Encoding.ASCII);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
    }
}
