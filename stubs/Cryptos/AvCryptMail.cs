// Stand-in for the signing device's library: signs XML with a local RSA key (an enveloped XML
// signature that carries its public key) instead of a hardware token.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Cryptos
{
    public class AvCmException : Exception
    {
        public int CmErrCode { get; private set; }
        public string CmErrMessage { get; private set; }

        public AvCmException(int code, string message) : base(message)
        {
            CmErrCode = code;
            CmErrMessage = message;
        }
    }

    public class AvCryptMail
    {
        /// <summary>The local key; it is made on the first Login when the file does not exist.</summary>
        public static string KeyFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cryptos", "key.xml");

        private RSA _key;

        public void Login()
        {
            try
            {
                var rsa = new RSACryptoServiceProvider(2048);
                if (File.Exists(KeyFile))
                {
                    rsa.FromXmlString(File.ReadAllText(KeyFile));
                }
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(KeyFile));
                    File.WriteAllText(KeyFile, rsa.ToXmlString(true));
                }
                _key = rsa;
            }
            catch (Exception e)
            {
                throw new AvCmException(1, "Ключ недоступен: " + e.Message);
            }
        }

        public string Sign(string xml)
        {
            if (_key == null) throw new AvCmException(2, "Вход в хранилище ключей не выполнен.");
            var document = new XmlDocument { PreserveWhitespace = true };
            try
            {
                document.LoadXml(xml);
            }
            catch (XmlException e)
            {
                throw new AvCmException(3, "Документ не является XML: " + e.Message);
            }
            var signed = new SignedXml(document) { SigningKey = _key };
            var reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signed.AddReference(reference);
            signed.KeyInfo = new KeyInfo();
            signed.KeyInfo.AddClause(new RSAKeyValue(_key));
            signed.ComputeSignature();
            document.DocumentElement.AppendChild(document.ImportNode(signed.GetXml(), true));
            return document.OuterXml;
        }

        public void Logout()
        {
            _key = null;
        }
    }
}
