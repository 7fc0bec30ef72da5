/*
 * Exercises the licence gate and the login routes of the shared service, which runs without a
 * licence, and also calls LicenseValidator directly. Licence builds the dot-joined text from a
 * JSON body and an RSA key. Certificate wraps the public half of the same key in a self-signed
 * certificate assembled with Der and Bytes, so the validator gets as far as comparing signatures.
 * Post sends JSON through the fixture's Json helper and parses the reply as an object.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Telvevan.Core.Licensing;
using Telvevan.Core.Licensing.License;
using Xunit;
using static Program.Tests.Service.ServiceFixture;

namespace Program.Tests.Service
{
    /// <summary>
    /// The licence gate, sign-in and the account routes. No licence can pass here (no certificate is embedded):
    /// the licences below are signed with keys the tests make, and each must be refused.
    /// </summary>
    [Collection("Service")]
    public class LicenceAndLoginTests
    {
        private readonly ServiceFixture _service;

        public LicenceAndLoginTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task LicenceInfoWithoutALicenceSaysNotValid()
        {
            var info = JObject.Parse(await _service.Client.GetStringAsync("licenseinfo"));
            // The enum is compared as an int because the JSON holds its number.
            Assert.Equal((int)LicenseStatus.NotFound, (int)info["Status"]);
            Assert.False((bool)info["IsActivated"]);
            // With no stored licence, the raw route serializes null.
            Assert.Equal("null", await _service.Client.GetStringAsync("licenseraw"));
        }

        [Fact]
        public async Task SetLicenseRefusesALicenceSignedByAnotherKeyAndWritesNothing()
        {
            // A fresh key the service has never seen; the expected message shows that it has no
            // certificate to check against.
            using (var key = RSA.Create())
            {
                var response = await _service.Client.PostAsync("setlicense", new StringContent(Licence(key, "{\"IssueTo\":\"x\"}")));
                var result = JObject.Parse(await response.Content.ReadAsStringAsync());
                Assert.False((bool)result["IsActivated"]);
                Assert.Equal("The public certificate is missing.", (string)result["Message"]);
            }
            // Searches the whole workspace, subfolders included, so a licence file written
            // anywhere fails the test.
            Assert.Empty(Directory.GetFiles(_service.Workspace, "License.lic*", SearchOption.AllDirectories));
            var info = JObject.Parse(await _service.Client.GetStringAsync("licenseinfo"));
            Assert.Equal((int)LicenseStatus.NotFound, (int)info["Status"]);
        }

        [Fact]
        public void TheValidatorRefusesUnsignedWronglySignedAndAlteredLicences()
        {
            using (var maker = RSA.Create())
            using (var other = RSA.Create())
            {
                var certificate = Certificate(maker);
                // After the split, signed[0] is the Base64 JSON alone and signed[1] is its
                // signature.
                var signed = Licence(maker, "{\"IssueTo\":\"x\",\"FibroScanDevices\":\"\"}").Split('.');
                // The maker's signature on different JSON: only the content changes, so its
                // refusal must come from the signature check.
                var altered = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"IssueTo\":\"y\",\"FibroScanDevices\":\"\"}")) + "." + signed[1];
                // Three refusals: the body with no signature, a licence signed by another key, and
                // the altered body.
                foreach (var licence in new[] { signed[0], Licence(other, "{\"IssueTo\":\"x\"}"), altered })
                {
                    var result = LicenseValidator.Validate<FibroViewLiteLicense>(licence, certificate);
                    Assert.Equal(LicenseStatus.Invalid, result.Status);
                    Assert.Null(result.License);
                    Assert.False(result.IsActivated);
                }
                // The message is checked only for the altered licence, whose format and key are
                // otherwise right.
                Assert.Contains("signature does not match", LicenseValidator.Validate<FibroViewLiteLicense>(altered, certificate).Message);
            }
        }

        [Fact]
        public async Task SignInIsRefusedAsUnlicensedAndLeavesNoSession()
        {
            // The account and password are expected to be valid; the refusal is the licence one,
            // with StatusId 0.
            var result = await Post("api/Login/SignIn", new { Account = "admin", Password = "admin" });
            Assert.Equal(0, (int)result["StatusId"]);
            Assert.Equal("非法License", (string)result["Message"]);
            var user = JObject.Parse(await _service.Client.GetStringAsync("api/Login/GetLoginUser"));
            // Data is JSON null, so no user is signed in after the refusal.
            Assert.Equal(JTokenType.Null, user["Data"].Type);
        }

        [Fact]
        public async Task PasswordResetWithAWrongOldPasswordIsRefused()
        {
            foreach (var route in new[] { "api/Login/ResetPassword", "api/Login/ResetPasswordDesktop" })
            {
                var result = await Post(route, new { Account = "admin", OldPassword = "wrong", Password = "new", PasswordConfirm = "new" });
                Assert.Equal(0, (int)result["StatusId"]);
            }
            // The password is still "admin": sign-in passes it and stops at the licence.
            Assert.Equal("非法License", (string)(await Post("api/Login/SignIn", new { Account = "admin", Password = "admin" }))["Message"]);
        }

        [Fact]
        public async Task ManagementRoutesAnswer401WithoutASession()
        {
            // A new HttpClient has its own cookie store, so no session from the shared client goes
            // with this request.
            using (var client = new HttpClient { BaseAddress = new Uri(_service.Url) })
                Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("api/RoleManager/GetAll")).StatusCode);
        }

        private async Task<JObject> Post(string route, object body)
        {
            var response = await _service.Client.PostAsync(route, Json(body));
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        /// <summary>The licence format: Base64(JSON) "." Base64(RSA SHA-256 signature over the JSON).</summary>
        private static string Licence(RSA key, string json)
        {
            var payload = Encoding.UTF8.GetBytes(json);
            // SHA-256 with PKCS#1 v1.5 padding; the Base64 signature follows the dot.
            return Convert.ToBase64String(payload) + "." + Convert.ToBase64String(key.SignData(payload, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        /// <summary>A self-signed X.509 certificate (DER) of the test's own key, so that the signature check is reached.</summary>
        private static byte[] Certificate(RSA key)
        {
            // Only the public parts, modulus and exponent, are exported.
            var p = key.ExportParameters(false);
            var sha256WithRsa = Der(0x30, Der(0x06, Bytes(0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0B)), Der(0x05));
            var name = Der(0x30, Der(0x31, Der(0x30, Der(0x06, Bytes(0x55, 0x04, 0x03)), Der(0x0C, Encoding.ASCII.GetBytes("test")))));
            var validity = Der(0x30, Der(0x17, Encoding.ASCII.GetBytes("200101000000Z")), Der(0x17, Encoding.ASCII.GetBytes("400101000000Z")));
            var rsaKey = Der(0x30, Der(0x06, Bytes(0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01)), Der(0x05));
            // The modulus gets a leading zero byte so the DER integer reads as positive; the bit
            // string opens with a zero count of unused bits.
            var publicKey = Der(0x30, rsaKey, Der(0x03, Bytes(0), Der(0x30, Der(0x02, Bytes(0), p.Modulus), Der(0x02, p.Exponent))));
            // Issuer and subject are the same name, so the certificate is self-signed; the outer
            // signature below is made by the same key over these exact bytes.
            var tbs = Der(0x30, Der(0x02, Bytes(1)), sha256WithRsa, name, validity, name, publicKey);
            return Der(0x30, tbs, sha256WithRsa, Der(0x03, Bytes(0), key.SignData(tbs, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)));
        }

        private static byte[] Der(int tag, params byte[][] parts)
        {
            var body = parts.SelectMany(b => b).ToArray();
            // DER length: below 0x80 one byte; below 0x100 the byte 0x81 then the length;
            // otherwise 0x82 and two bytes, high then low. A 300-byte body gives 0x82, 0x01, 0x2C.
            var length = body.Length < 0x80 ? Bytes(body.Length) : body.Length < 0x100 ? Bytes(0x81, body.Length) : Bytes(0x82, body.Length >> 8, body.Length & 0xFF);
            return Bytes(tag).Concat(length).Concat(body).ToArray();
        }

        /// <summary>
        /// Each int is cut to its low byte.
        /// </summary>
        private static byte[] Bytes(params int[] values) => values.Select(v => (byte)v).ToArray();
    }
}
