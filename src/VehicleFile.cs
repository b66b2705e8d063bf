/*
 * Checks the signed blocks of a vehicle DDD file with a single GOST certificate taken from the
 * file itself. VerifyFile takes the block list from ParamFile.GetVehicleBlocks and loads the
 * certificate block. For each block flagged as signed, it rebuilds the signed data from a GOST
 * 34.11 hash of the block plus header bytes that follow the block, then verifies the 64-byte
 * signature stored after those bytes. Results go into the shared GOSTFile fields as in DriverFile,
 * and progress is marshalled to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace TachoGOST
{
    class VehicleFile:GOSTFile
    {

        private List<int> mandatoryBlocks = new List<int>();
        private List<int> mandatroySignedBlocks = new List<int>();

        private void setMandatory()
        {
            mandatoryBlocks.Clear();
            mandatroySignedBlocks.Clear();
            mandatoryBlocks.Add(Convert.ToInt32("0501", 16));//MemberStateCertificate
            mandatroySignedBlocks.Add(Convert.ToInt32("0501", 16));
        }

        private delegate void ProgressBarSetMax(ProgressBar progres, int value);
        private delegate void ProgressBarSetValue(ProgressBar progres, int value);

        /// <summary>
        /// Like DriverFile.VerifyFile, this depends on Program.paramsBytes and
        /// Program.DigitalFilePath having been set.
        /// </summary>
        public void VerifyFile(ProgressBar progressBar)
        {
            ResultString = string.Empty;
            List<Block> blocks = ParamFile.GetVehicleBlocks();
            FileStream dddFile = new FileStream(Program.DigitalFilePath, FileMode.Open);

            byte[] MSCertificate = null, domesticCertificate = null;

            bool msCertificateRead = false;
            bool domesticCertificateRead = false;
            IsOk = true;


            foreach (Block bl in blocks)
            {
                // The block with ID 30337 supplies the certificate bytes; once it has been read,
                // the loop stops early.
                if (bl.ID == 30337)
                {
                    MSCertificate = new byte[bl.Lenght];
                    dddFile.Position = bl.Position;
                    dddFile.Read(MSCertificate, 0, bl.Lenght);
                    msCertificateRead = true;
                }

                if (bl.ID == 30337)
                {
                    domesticCertificate = new byte[bl.Lenght];
                    dddFile.Position = bl.Position;
                    dddFile.Read(domesticCertificate, 0, bl.Lenght);
                    domesticCertificateRead = true;
                }

                if (msCertificateRead && domesticCertificateRead) break;
            }

            if (MSCertificate == null && domesticCertificate == null)
            {
                ErrorString = "ERROR:20";
                IsOk = false;
                dddFile.Close();
                return;
            }

            GOST gostMSCert = null;            

            // The certificate is built from MSCertificate when present, otherwise from
            // domesticCertificate; a parse failure aborts with ERROR:25 before any block is
            // checked.
            try
            {
                if (MSCertificate != null)
                {
                    gostMSCert = new GOST(MSCertificate);                   
                }
                else if (domesticCertificate != null)
                {
                    gostMSCert = new GOST(domesticCertificate);
                }
            }
            catch
            {
                ErrorString = "ERROR:25";
                IsOk = false;
                dddFile.Close();
                return;
            }

            System.Text.StringBuilder myResults = new System.Text.StringBuilder(); //строчка с результатами проверки подписей блоков и порядком их следования
            int i = 0; //Номер блока, подпись которого проверяем
            SetProgressMax(progressBar, blocks.Count);
            foreach (Block b in blocks)
            {
                // The signature record is taken to start right after the block: Position 200 with
                // Lenght 300 gives SignPoss 500.
                b.SignPoss = b.Position + b.Lenght;
                SetProgressValue(progressBar, i+1);
                i++;
                if (b.IsSignature)
                {
                    byte[] blockData = new byte[b.Lenght];
                    byte[] blockSign = new byte[64];
                    dddFile.Position = b.Position;
                    dddFile.Read(blockData, 0, b.Lenght);

                    // GetHashFunction3411 returns a 32-byte digest, which becomes the first part
                    // of the data whose signature is checked.
                    byte[] data3411 = gostMSCert.GetHashFunction3411(blockData);

                    byte[] hash = new byte[6];
                    byte[] notUsed = new byte[8];
                    byte[] reserve = new byte[8];
                    byte[] empty2 = new byte[16];
                    
                    // The signed data is 32 + 6 + 8 + 8 + 16 = 70 bytes long: the block hash
                    // followed by the first 38 bytes of the record.
                    int leader = data3411.Length + hash.Length + notUsed.Length + reserve.Length + empty2.Length;

                    byte[] dataSign = new byte[leader];
                    byte[] dataSign2 = new byte[128];

                    dddFile.Position = b.SignPoss;
                    // 128 bytes are read from the record: bytes 0-37 go into the signed data,
                    // bytes 38-101 are the signature, and the rest is not used.
                    dddFile.Read(dataSign2, 0, 128);

                    int offest = 0;
                    // offest walks through the record while the copy target is shifted by the 32
                    // hash bytes, so record byte k lands at dataSign[32 + k].
                    Array.Copy(data3411, 0, dataSign, 0, data3411.Length);

                    Array.Copy(dataSign2, offest, dataSign, offest + data3411.Length, hash.Length);
                    offest += hash.Length;

                    Array.Copy(dataSign2, offest, dataSign, offest + data3411.Length, notUsed.Length);
                    offest += notUsed.Length;

                    Array.Copy(dataSign2, offest, dataSign, offest + data3411.Length, reserve.Length);
                    offest += reserve.Length;

                    Array.Copy(dataSign2, offest, dataSign, offest + data3411.Length, empty2.Length);
                    offest += empty2.Length;

                    // After the four header pieces, offest is 38, so the signature is record bytes
                    // 38 to 101.
                    Array.Copy(dataSign2, offest, blockSign, 0, 64);

                    bool isSignOk = false;
                    if (gostMSCert != null)
                    {
                        // Only this one certificate is tried; a failed or throwing check leaves
                        // isSignOk false, and the block is recorded with flag 0.
                        isSignOk = gostMSCert.VerifySign(dataSign, blockSign);
                    }
                    
                    string sign = "0";
                    if (isSignOk) { SignedOkCount++; sign = "1"; }
                    SignedBlocksCount++;
                    // Entries have the same "ID;flag;time|" form as DriverFile's, one per signed
                    // block in list order.
                    myResults.Append((b.ID.ToString() + ";" + sign + ";" + DateTime.Now.ToString() + "|"));
                }
            }


            BlocksCount = blocks.Count;
            ResultString = myResults.ToString();
            dddFile.Close();
        }
        private void SetProgressMax(ProgressBar progress, int value)
        {
            // Re-posts the call to the UI thread when VerifyFile runs on the background worker;
            // only that UI-thread call sets the value.
            if (progress.InvokeRequired)
            {
                progress.Invoke(new ProgressBarSetMax(SetProgressMax), new object[] { progress, value });
                return;
            }

            progress.Maximum = value;
        }
        private void SetProgressValue(ProgressBar progress, int value)
        {
            if (progress.InvokeRequired)
            {
                progress.Invoke(new ProgressBarSetValue(SetProgressValue), new object[] { progress, value });
                return;
            }

            progress.Value = value;
        }
        
    }
}
