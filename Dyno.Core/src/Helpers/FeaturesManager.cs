using System.Net.NetworkInformation;
using System.Security.Cryptography;

namespace Dyno.Core.Helpers
{
    public class FeaturesManager
    {
        public static string GetMacAddress()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                .Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault()!;
        }

        public static bool HasFeature(string feature, string code)
        {
            var codeGenerated = CreateCode(feature);
            return code == codeGenerated;
        }
        
        public static string CreateCode(string feature)
        {
            var toBeEncoded = feature + GetMacAddress();

            var data = string.Empty;

            using (var sha512 = SHA512.Create())
            {
                data = BitConverter.ToString(sha512.ComputeHash(System.Text.Encoding.UTF8.GetBytes(toBeEncoded))).Replace("-", "");
            }

            return data;
        }

        public static void GenerateKeys()
        {
            using var csp = new RSACryptoServiceProvider(2048);
            var pubKey = csp.ExportCspBlob(false);
            var pubKeyString = Convert.ToBase64String(pubKey);
            var privKey = csp.ExportCspBlob(true);
            var privKeyString = Convert.ToBase64String(privKey);
        }

        public static string? SignData(string message, string privateKey)
        {
            byte[]? signedData;

            using (var rsaCsp = new RSACryptoServiceProvider(2048))
            {
                var dataBytes = new System.Text.UTF8Encoding().GetBytes(message);
                try
                {
                    rsaCsp.ImportCspBlob(Convert.FromBase64String(privateKey));

                    signedData = rsaCsp.SignData(dataBytes, CryptoConfig.MapNameToOID("SHA512"));
                }
                catch (CryptographicException e)
                {
                    Console.WriteLine(e.Message);
                    return null;
                }
                finally
                {
                    rsaCsp.PersistKeyInCsp = false;
                }
            }
            return Convert.ToBase64String(signedData);
        }

        public static bool VerifyData(string originalMessage, string signedMessage, string publicKey)
        {
            var success = false;
            using (var rsaCsp = new RSACryptoServiceProvider(2048))
            {
                var bytesToVerify = System.Text.Encoding.UTF8.GetBytes(originalMessage);
                var signedBytes = Convert.FromBase64String(signedMessage);

                try
                {
                    rsaCsp.ImportCspBlob(Convert.FromBase64String(publicKey));

                    success = rsaCsp.VerifyData(bytesToVerify, CryptoConfig.MapNameToOID("SHA512"), signedBytes);
                }
                catch (CryptographicException e)
                {
                    Console.WriteLine(e.Message);
                }
                finally
                {
                    rsaCsp.PersistKeyInCsp = false;
                }
            }
            return success;
        }
    }
}
