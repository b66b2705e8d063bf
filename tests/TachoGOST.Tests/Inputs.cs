/*
 * Builds a tachograph file and its parameter rows for the end-to-end tests, then runs the built
 * program on them. Each block call appends bytes to the file buffer and, with the offset Add
 * returns, a parameter row that places them. Write saves the rows and file into a fresh temporary
 * folder, and Run or Verify then start the program through Start. All callers share one random
 * source for keys, data and extra bytes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Org.BouncyCastle.Asn1.CryptoPro;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace TachoGOST.Tests
{
    // Makes a tachograph file, its GOST keys, certificates and signatures, and the parameter rows
    // that place its blocks; runs the built program on them as its caller does.
    public class Inputs
    {
        /// <summary>
        /// Shared by key generation, random data and signing.
        /// </summary>
        private static SecureRandom random = new SecureRandom();
        /// <summary>
        /// The file bytes. Offsets in the rows are indexes into this list, so it must only be
        /// appended to.
        /// </summary>
        private List<byte> ddd = new List<byte>();
        private StringBuilder rows = new StringBuilder();
        /// <summary>
        /// A random name under the temporary folder; nothing is created until Write.
        /// </summary>
        public string Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        /// <summary>
        /// The first two bytes of the file; the tests choose the file's kind by them.
        /// </summary>
        public Inputs(byte first, byte second)
        {
            ddd.Add(first);
            ddd.Add(second);
        }

        public static AsymmetricCipherKeyPair NewKey()
        {
            // A GOST R 34.10-2001 key on the CryptoPro A parameter set.
            ECKeyPairGenerator generator = new ECKeyPairGenerator("ECGOST3410");
            generator.Init(new ECKeyGenerationParameters(CryptoProObjectIdentifiers.GostR3410x2001CryptoProA, random));
            return generator.GenerateKeyPair();
        }

        public static byte[] Certificate(AsymmetricCipherKeyPair key)
        {
            // Self-signed: the subject and issuer match and the key signs its own certificate. It
            // is valid from a day ago to a year ahead.
            X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.One);
            generator.SetIssuerDN(new X509Name("CN=Test"));
            generator.SetSubjectDN(new X509Name("CN=Test"));
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(1));
            generator.SetPublicKey(key.Public);
            return generator.Generate(new Asn1SignatureFactory("GOST3411WITHECGOST3410", key.Private)).GetEncoded();
        }

        public static byte[] Data(int length)
        {
            byte[] data = new byte[length];
            random.NextBytes(data);
            return data;
        }

        // The signer's output reversed, as a file holds it; a tampered one has its first byte changed.
        private static byte[] Sign(AsymmetricCipherKeyPair key, byte[] data, bool tampered)
        {
            ISigner signer = SignerUtilities.GetSigner("ECGOST3410");
            signer.Init(true, key.Private);
            signer.BlockUpdate(data, 0, data.Length);
            byte[] sign = signer.GenerateSignature();
            Array.Reverse(sign);
            if (tampered)
            {
                // Flipping the lowest bit of the first byte is enough to break verification.
                sign[0] ^= 1;
            }
            return sign;
        }

        private int Add(byte[] data)
        {
            // The two header bytes come first, so the first block sits at 2. For example, a
            // 100-byte block returns 2, and the next returns 102.
            int position = ddd.Count;
            ddd.AddRange(data);
            return position;
        }

        public void Row(string row)
        {
            rows.Append(row).Append("\r\n");
        }

        // A driver card block; with a key, its signature record follows it.
        public void DriverBlock(int id, byte[] data, AsymmetricCipherKeyPair key = null, bool tampered = false)
        {
            // A row such as "1281:2:100;" gives the ID, offset and length.
            Row(id + ":" + Add(data) + ":" + data.Length + ";");
            if (key != null)
            {
                // Two zero bytes come before the signature. The signature row points at them, not
                // at the signature itself.
                int signPosition = Add(new byte[2]);
                Add(Sign(key, data, tampered));
                Row("01x" + id + ":" + signPosition + ";TIMESTAMPTS");
            }
        }

        // A vehicle unit block; with a key, the 128 bytes after it hold 38 bytes and the signature.
        public void VehicleBlock(int id, byte[] data, AsymmetricCipherKeyPair key = null, bool tampered = false)
        {
            Row("76x" + id + ";" + Add(data) + ";" + data.Length + ";" + (key != null ? 1 : 0) + ";TIMESTAMPTS");
            if (key != null)
            {
                // 70 bytes: the 32-byte GOST R 34.11-94 digest of the block at 0, then the 38
                // extra bytes at 32.
                byte[] signed = new byte[70];
                Gost3411Digest digest = new Gost3411Digest();
                digest.BlockUpdate(data, 0, data.Length);
                digest.DoFinal(signed, 0);
                byte[] extra = Data(38);
                Array.Copy(extra, 0, signed, 32, 38);
                Add(extra);
                Add(Sign(key, signed, tampered));
                // 38 extra bytes, a 64-byte signature and these 26 bytes fill the 128 bytes that
                // follow the block.
                Add(new byte[26]);
            }
        }

        public string Write()
        {
            Directory.CreateDirectory(Dir);
            // The secret is copied into the second half of a buffer twice its length, and the
            // first half stays zero. The window test reads the second half back as the program's
            // parameter bytes.
            byte[] secret = BlowFish.EncryptBlowFish(rows.ToString());
            byte[] parameters = new byte[secret.Length * 2];
            secret.CopyTo(parameters, secret.Length);
            File.WriteAllBytes(Path.Combine(Dir, "params"), parameters);
            string path = Path.Combine(Dir, "file.ddd");
            File.WriteAllBytes(path, ddd.ToArray());
            return path;
        }

        // Runs the program on the file, with the result folder named from the temporary folder.
        public void Run()
        {
            // The working directory is the temporary folder, so the bare folder name locates Dir.
            Start("\"" + Write() + "\"", Path.GetFileName(Dir), "result", "params");
            Assert.True(File.Exists(Path.Combine(Dir, "resultRUN")));
        }

        // Runs the program and gives the result as plain Blowfish CBC decrypts it, each block's time left out.
        public string Verify()
        {
            Run();
            Assert.True(File.Exists(Path.Combine(Dir, "resultOK")));
            IBufferedCipher cipher = CipherUtilities.GetCipher("Blowfish/CBC/NoPadding");
            cipher.Init(false, new ParametersWithIV(new KeyParameter(new byte[8]), new byte[8]));
            // NoPadding leaves trailing zero bytes, which TrimEnd strips before the text is
            // compared.
            string result = Encoding.ASCII.GetString(cipher.DoFinal(File.ReadAllBytes(Path.Combine(Dir, "result")))).TrimEnd('\0');
            // Drops a third field before each '|'. For example, "1281;1;T|" becomes "1281;1|",
            // because the match can only start at the ';' after which no other ';' comes before
            // the '|'.
            return System.Text.RegularExpressions.Regex.Replace(result, ";[^;|]*\\|", "|");
        }

        public static string Start(params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TachoGOST.exe");
            // Runs the built executable under mono. MONO_IOMAP=all lets the program's file paths
            // resolve regardless of case and separator.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args));
            info.WorkingDirectory = Path.GetTempPath();
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                // Fails the test if the program runs past 60 seconds, then returns everything it
                // printed.
                Assert.True(process.WaitForExit(60000));
                return output;
            }
        }
    }
}
