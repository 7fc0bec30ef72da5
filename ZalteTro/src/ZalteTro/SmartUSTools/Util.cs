/*
 * Adds a process-wide TLS server certificate check through ServicePointManager that accepts a
 * certificate only when no SSL policy errors were reported.
 */
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Net.Security;

namespace ZalteTro.SmartUSTools
{
    public static class Util
    {
        /// <summary>
        /// 设置证书验证策略
        /// </summary>
        public static void SetCertificatePolicy()
        {
            // Uses +=, so each call adds another copy of the handler.
            ServicePointManager.ServerCertificateValidationCallback += RemoteCertificateValidate;
        }
        /// <summary>
        /// 远程证书验证
        /// </summary>
        private static bool RemoteCertificateValidate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {
            return error == SslPolicyErrors.None;
        }

    }
}
