/*
 * Decides what the application opens from its launch arguments. When the command line is empty,
 * Run falls back to the AppDomain's activation data. No arguments opens MainWindow without a
 * patient, and a parsable patient string opens it with a USPayload. Anything else shuts the
 * application down with exit code -1. TryParsePatient turns the pipe-separated patient string into
 * that payload.
 */
using Telvevan.Core;
using Telvevan.Core.Logging;
using log4net;
using System;
using System.Windows;
namespace Telvevan.FSConnect.US
{
    class BootStrapper
    {
        public static ILog Log { get; } = LogManager.GetLogger("Telvevan.FSConnect.US");

        /// <summary>
        /// Wraps the static log4net logger; App reads this property after Run to log its own
        /// events.
        /// </summary>
        public ILogger Logger { get; internal set; } = new ESLogger(Log);

        internal void Run(string[] args)
        {
            try
            {
                if (args == null || args.Length == 0)
                {
                    // Any link in this chain may be null, so args can still be null afterwards,
                    // which the next check treats as no arguments.
                    args = AppDomain.CurrentDomain?.SetupInformation?.ActivationArguments?.ActivationData;
                }
                Logger?.Info(args);
                if (args == null || args.Length == 0)
                {
                    var mainWindow = new MainWindow(Logger, null);
                    mainWindow.Show();
                    return;
                }
                else if (TryParsePatient(args, out var payload))
                {
                    Logger?.Info(payload.ToPatientJson());
                    var mainWindow = new MainWindow(Logger, payload);
                    mainWindow.Show();
                    return;
                }
                else
                {
                    // Only a second argument gives text to show; a single argument that fails to
                    // parse shuts down without a message.
                    if (args.Length > 1)
                    {
                        var msg = "Invalid patient info. " + args[1];
                        MessageBox.Show(msg);
                        Logger?.Warning(msg);
                    }
                    Application.Current.Shutdown(-1);
                }
            }
            catch (Exception ex)
            {
                Logger?.Error(ex);
                MessageBox.Show(ex.ToString());
                // Any exception, including one thrown while building MainWindow, is shown and ends
                // the application with -1.
                Application.Current.Shutdown(-1);
            }
        }
        /// <summary>
        /// Accepts either "-p &lt;text&gt;" or a single &lt;text&gt;; any other argument shape
        /// leaves segs null and returns false. The text must split on '|' into exactly five fields.
        /// For example, "X|1|2000-01-02|42|D:\ws\" gives Gender 1, Birth 2 Jan 2000, PatientID "42"
        /// and that workspace. Empty or unparsable fields stay null while the method still returns
        /// true, so only the field count decides success.
        /// </summary>
        private bool TryParsePatient(string[] args, out USPayload payload)
        {
            payload = new USPayload();
            // 兼容本地调试
            string[] segs = null;
            if (args.Length == 2 && args[0] == "-p")
            {
                segs = args[1].Split('|');
            }
            else if (args.Length == 1)
            {
                segs = args[0].Split('|');
            }
            //name|gender|birthday|id|U:\workspace\
            if (segs != null && segs.Length == 5)
            {
                payload.Name = segs[0];
                if (!string.IsNullOrEmpty(segs[1]))
                {
                    if (int.TryParse(segs[1], out int gender))
                    {
                        payload.Gender = gender;
                    }
                }
                if (!string.IsNullOrEmpty(segs[2]))
                {
                    if (DateTime.TryParse(segs[2], out DateTime dateTime))
                    {
                        payload.Birth = dateTime;
                    }
                }
                if (!string.IsNullOrEmpty(segs[3]))
                {
                    payload.PatientID = segs[3];
                }
                if (!string.IsNullOrEmpty(segs[4]))
                {
                    payload.WorkspaceLocation = segs[4];
                }
                return true;
            }
            return false;
        }
    }
}
