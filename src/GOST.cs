using System;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;

namespace TachoGOST
{
    /// <summary>
    /// Wraps one X.509 certificate and checks GOST R 34.10 signatures with its EC public key.
    /// </summary>
    class GOST
    {
        //открываем сертификат
        private System.Security.Cryptography.X509Certificates.X509Certificate2 msCert = null;
        //всю работу по крипте и сертификату выполняет BouncyCastle
        private Org.BouncyCastle.X509.X509Certificate bcCert = null;
        //открытый ключ сертификата
        private Org.BouncyCastle.Crypto.Parameters.ECPublicKeyParameters pk = null;

        private String msgErr = "";

        //Инициализация
        public GOST(byte[] Certificate)
        {
            //Читаем открытую часть сертификата
            msCert = new System.Security.Cryptography.X509Certificates.X509Certificate2(Certificate);

            //Передаём сертификат для работы с ним BouncyCastle
            bcCert = DotNetUtilities.FromX509Certificate(msCert);

            //Получаем открытый ключ сертификата
            pk = (Org.BouncyCastle.Crypto.Parameters.ECPublicKeyParameters)bcCert.GetPublicKey();
        }

        /// <summary>
        /// Never throws: any signer error gives false and leaves its message in MessageError. Sign
        /// needs at least 64 bytes. The signer hashes Data itself, so Data is the raw signed
        /// content.
        /// </summary>
        public Boolean VerifySign(byte[] Data, byte[] Sign)
        {
            msgErr = "";
            Boolean res = false;

            //Подпись в своей структуре представляет записанные подряд числа S,R, но алгоритм ожидает
            //переставленные в обратном порядке числа R,S. Поэтому переставляем их массиве Sign в
            //обратном порядке.
            byte[] newSign = new byte[64];
            for (int i = 0; i < 64; i++)
            {
                // Reversing every byte also flips the byte order inside each 32-byte number, e.g.
                // Sign[0] ends up at newSign[63].
                newSign[i] = Sign[(63 - i)];
            }
            //алгоритм определения подходит ли подпись Sign под Х хеш блока Data


            ISigner SigVer = null;

            try
            {
                SigVer = SignerUtilities.GetSigner("ECGOST3410");
                SigVer.Init(false, pk);
                SigVer.BlockUpdate(Data, 0, Data.Length);
                res = SigVer.VerifySignature(newSign);
            }
            catch (Exception Ex)
            {
                msgErr = Ex.Message;
            }
            return res;
        }

        /// <summary>
        /// Returns the 32-byte GOST R 34.11-94 digest of data.
        /// </summary>
        public byte[] GetHashFunction3411(byte[] data)
        {
            byte[] x = new byte[32];
            Org.BouncyCastle.Crypto.Digests.Gost3411Digest gs = new Org.BouncyCastle.Crypto.Digests.Gost3411Digest();
            gs.BlockUpdate(data, 0, data.Length);
            gs.DoFinal(x, 0);
            return x;
        }

        /// <summary>
        /// Holds the error from the last VerifySign call only; it is empty after a call that raised
        /// nothing.
        /// </summary>
        public string MessageError
        {
            get
            { return msgErr; }
        }
    }
}
