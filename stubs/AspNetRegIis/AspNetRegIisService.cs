// Stand-in for the project's wrapper around aspnet_regiis.exe -px, which exports an RSA key container of the
// Windows machine key store, private key included, as XML to a file. Here the container is read from Mono's
// machine key store (CspProviderFlags.UseMachineKeyStore, kept under /usr/share/.mono/keypairs). As with
// aspnet_regiis, a container that does not exist writes no file.
using System.IO;
using System.Security.Cryptography;

namespace AspNetRegIisService
{
    public class AspNetRegIisService
    {
        public void ExportRsaPpkContainer(string containerName, string fileName)
        {
            var parameters = new CspParameters
            {
                KeyContainerName = containerName,
                Flags = CspProviderFlags.UseMachineKeyStore | CspProviderFlags.UseExistingKey
            };
            try
            {
                using (var rsa = new RSACryptoServiceProvider(parameters))
                {
                    File.WriteAllText(fileName, rsa.ToXmlString(true));
                }
            }
            catch (CryptographicException)
            {
                // The container does not exist: nothing to export.
            }
        }
    }
}
