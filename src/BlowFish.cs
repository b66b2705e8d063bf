/*
 * Turns text into Blowfish-CBC ciphertext and back, using one static key and IV shared by both
 * directions. ParamFile decrypts the parameter bytes through Decrypt, and ResultFile writes its
 * report through Encrypt.
 */
using System;
using System.Linq;
using System.Text;
using BlowfishNET;



namespace TachoGOST
{
    public class BlowFish
    { 
        public static byte[] Encrypt(string text)
        {     
            byte[] Text = System.Text.Encoding.ASCII.GetBytes(text);
            // Rounds the length up to a multiple of the 8-byte cipher block; for 13 ASCII bytes,
            // (13+7)/8*8 = 16, and Array.Resize fills the 3 extra bytes with zeros.
            int blockZize = (Text.Length + 7) / 8 * 8;
            Array.Resize(ref Text, blockZize);
            byte[] encResult = new byte[blockZize];
            BlowfishCBC blowfish = new BlowfishCBC(Key, 0, 8);
            blowfish.SetIV(Vec, 0);
            blowfish.Encrypt(Text, 0, encResult, 0, blockZize);
            return encResult;
        }
       
        public static string Decrypt(byte[] data)
        { 
            int blockZize = data.Length;
            byte[] decData = new byte[blockZize];
            BlowfishCBC blowfish = new BlowfishCBC(Key, 0, 8);
            blowfish.SetIV(Vec, 0);
            blowfish.Decrypt(data, 0, decData, 0, blockZize);
            // All decrypted bytes are decoded, so any zero padding added by Encrypt comes back as
            // trailing '\0' characters.
            return System.Text.Encoding.ASCII.GetString(decData,0,blockZize);
        }

        public static byte[] EncryptBlowFish(string content)
        {                    
               return BlowFish.Encrypt(content);            
        }

      
        private static byte[] Key = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        private static byte[] Vec = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        

        public string ByteToString(byte[] data)
        {
            if (data == null) return "";
            if (data.Length <= 0) return "";
            System.Text.StringBuilder result = new StringBuilder();            
            string a = "";
            foreach (byte b in data)
            {
                // {0:X} gives a single digit for values below 16, so a 0 is prepended; {0x0A,
                // 0xFF} becomes "0A FF ".
                a = String.Format("{0:X}", b);
                if (a.Length == 1) a = a.Insert(0, "0");
                result.Append(a+" ");
            }
            return result.ToString();
        }        
    }
}
