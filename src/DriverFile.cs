/*
 * Checks the signed blocks of a driver-card DDD file against GOST certificates read from that same
 * file. VerifyFile takes the block layout from ParamFile.GetDriverBlocks, pulls the two
 * certificate blocks out of the file and builds a GOST verifier for each. It then verifies every
 * block flagged as signed and records one entry per signed block in ResultString. It runs on
 * Main's background worker, so progress reaches the form's ProgressBar through the Invoke-based
 * helpers, and failures before verification leave IsOk false with an error code in ErrorString.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
namespace TachoGOST
{
    class DriverFile : GOSTFile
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
        /// Must run after Program has loaded paramsBytes and set DigitalFilePath, because both the
        /// block list and the DDD file come from there.
        /// </summary>
        public void VerifyFile(ProgressBar progressBar)
        {            
            ResultString = string.Empty;
            List<Block> blocks=  ParamFile.GetDriverBlocks();
            FileStream dddFile = new FileStream(Program.DigitalFilePath, FileMode.Open);

            byte[] MSCertificate = null, domesticCertificate=null;

            bool msCertificateRead = false;
            bool domesticCertificateRead = false;
            IsOk = true;


            foreach (Block bl in blocks)
            {
                // Block IDs are parsed as decimal from the parameters, so this block (hex C200,
                // decimal 49664) must be listed there as 49664.
                if (bl.ID == Convert.ToInt32("C200", 16))
                {
                    MSCertificate = new byte[bl.Lenght];
                    dddFile.Position = bl.Position;
                    dddFile.Read(MSCertificate, 0, bl.Lenght);
                    msCertificateRead = true;                   
                }

                if (bl.ID == Convert.ToInt32("C208", 16))
                {
                    domesticCertificate = new byte[bl.Lenght];
                    dddFile.Position = bl.Position;
                    dddFile.Read(domesticCertificate, 0, bl.Lenght);
                    domesticCertificateRead = true;
                }

                // Stops once both certificates are loaded; if either one is absent, the loop runs
                // to the end and that array stays null.
                if (msCertificateRead && domesticCertificateRead) break;
            }

            // One certificate is enough to continue; verification stops with ERROR:20 only when
            // neither block was found.
            if (MSCertificate == null && domesticCertificate == null)
            {
                ErrorString = "ERROR:20";
                IsOk = false;
                dddFile.Close();
                return;
            }  

            GOST gostMSCert =null;
            GOST gostCardCert =null;

            // A certificate that GOST cannot parse, or whose public key is not an EC key, aborts
            // the whole file with ERROR:25.
            try
            {
                if (MSCertificate != null)
                {
                    gostMSCert = new GOST(MSCertificate);
                }
                if (domesticCertificate != null)
                {
                    gostCardCert = new GOST(domesticCertificate);
                }
            }
            catch
            {
                ErrorString = "ERROR:25";
                IsOk = false;
                dddFile.Close();
                return;            
            }

            SetProgressMax(progressBar, blocks.Count);
            System.Text.StringBuilder myResults = new System.Text.StringBuilder(); //строчка с результатами проверки подписей блоков и порядком их следования
            int i = 0; //Номер блока, подпись которого проверяем
            foreach (Block b in blocks)
            {                                              
                    i++;
                    SetProgressValue(progressBar, i);
                if (b.IsSignature)
                {

                    byte[] blockData = new byte[b.Lenght];
                    byte[] blockSign = new byte[64];
                    dddFile.Position = b.Position;
                    dddFile.Read(blockData, 0, b.Lenght);
                    // The 64 signature bytes are taken two bytes past SignPoss from the
                    // parameters, while the block data spans Position to Position+Lenght.
                    dddFile.Position = b.SignPoss + 2;
                    dddFile.Read(blockSign, 0, 64);
                    bool isSignOk = false;
                    if (gostMSCert != null)
                    {
                        isSignOk = gostMSCert.VerifySign(blockData, blockSign);
                    }
                    // The member-state certificate is tried first and the card certificate only if
                    // that check fails, so a block counts as valid when either key accepts its
                    // signature.
                    if (!isSignOk && gostCardCert !=null)
                    {
                        isSignOk = gostCardCert.VerifySign(blockData, blockSign); 
                    }
                    string sign = "0";
                    if (isSignOk) { SignedOkCount++; sign = "1"; }
                    this.SignedBlocksCount++;
                    // Each signed block adds "ID;flag;time|" in list order, e.g. "1281;1;<local
                    // time>|"; unsigned blocks add nothing but still advance the progress bar.
                    myResults.Append((b.ID.ToString() + ";" + sign + ";" + DateTime.Now.ToString() + "|"));
                }
            }

            BlocksCount = blocks.Count;
            ResultString = myResults.ToString();
            dddFile.Close();
        }
        private void SetProgressMax(ProgressBar progress, int value)
        {
            // VerifyFile runs on a worker thread, so the call is re-posted through Invoke to the
            // bar's UI thread, and the assignment below only happens there.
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
