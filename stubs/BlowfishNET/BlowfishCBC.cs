// Stand-in for the BlowfishNET library, which no package registry serves: only the members that
// TachoGOST calls. It does real Blowfish in CBC mode through BouncyCastle's BlowfishEngine. Whole
// 8-byte blocks go through CBC; a shorter tail is XORed with the encryption of the last ciphertext
// block (the IV where there is none), so that any length comes back whole.
using System;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace BlowfishNET
{
    public class BlowfishCBC
    {
        private BlowfishEngine encryptor = new BlowfishEngine();
        private BlowfishEngine decryptor = new BlowfishEngine();
        private byte[] iv = new byte[8];

        public BlowfishCBC(byte[] key, int ofs, int len)
        {
            encryptor.Init(true, new KeyParameter(key, ofs, len));
            decryptor.Init(false, new KeyParameter(key, ofs, len));
        }

        public void SetIV(byte[] iv, int ofs)
        {
            Array.Copy(iv, ofs, this.iv, 0, 8);
        }

        public void Encrypt(byte[] dataIn, int posIn, byte[] dataOut, int posOut, int count)
        {
            int whole = count - count % 8;
            for (int i = 0; i < whole; i += 8)
            {
                for (int j = 0; j < 8; j++)
                {
                    iv[j] ^= dataIn[posIn + i + j];
                }
                encryptor.ProcessBlock(iv, 0, dataOut, posOut + i);
                Array.Copy(dataOut, posOut + i, iv, 0, 8);
            }
            XorTail(dataIn, posIn + whole, dataOut, posOut + whole, count - whole);
        }

        public void Decrypt(byte[] dataIn, int posIn, byte[] dataOut, int posOut, int count)
        {
            int whole = count - count % 8;
            byte[] plain = new byte[8];
            for (int i = 0; i < whole; i += 8)
            {
                decryptor.ProcessBlock(dataIn, posIn + i, plain, 0);
                for (int j = 0; j < 8; j++)
                {
                    plain[j] ^= iv[j];
                }
                Array.Copy(dataIn, posIn + i, iv, 0, 8);
                Array.Copy(plain, 0, dataOut, posOut + i, 8);
            }
            XorTail(dataIn, posIn + whole, dataOut, posOut + whole, count - whole);
        }

        private void XorTail(byte[] dataIn, int posIn, byte[] dataOut, int posOut, int count)
        {
            byte[] pad = new byte[8];
            encryptor.ProcessBlock(iv, 0, pad, 0);
            for (int j = 0; j < count; j++)
            {
                dataOut[posOut + j] = (byte)(dataIn[posIn + j] ^ pad[j]);
            }
        }
    }
}
