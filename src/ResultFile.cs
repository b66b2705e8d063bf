/*
 * Writes the final verification report: the per-block results, or the error code when the run
 * failed, followed by a summary of the counters, all encrypted with BlowFish, and then an empty OK
 * marker file.
 */
using System;
using System.IO;
namespace TachoGOST
{
    class ResultFile:GOSTFile
    {
        public ResultFile()
        {            
            this.IsOk = true;
            this.BlocksCount = 0;
            SignedBlocksCount = 0;
            SignedOkCount = 0;
        }

        public void CreateFileResult()
        {
            FileStream res = null;

            // Appends a trailing backslash to the shared Program.ResultPath when it is missing,
            // e.g. "C:\out" becomes "C:\out\"; for an empty path, LastIndexOf gives -1, which
            // equals Length-1, so nothing is added.
            if (Program.ResultPath.LastIndexOf("\\") != (Program.ResultPath.Length - 1))
            { Program.ResultPath += "\\"; }
            #region резуальтат проверки первого файла
            try
            {
                res = new FileStream(Program.ResultPath + Program.ResultFileName, FileMode.Create);

                string resultString = string.Empty;
                
                if (IsOk)
                {
                    resultString = ResultString;
                }
                else
                {
                    resultString = ErrorString;
                }


                // Example text: "1281;1;<time>|Summary:5;1;1;END_GOSTFILE", where the counts are
                // listed blocks, checked signatures and passed signatures.
                resultString = resultString + "Summary:" + BlocksCount.ToString()
                    + ";" + SignedBlocksCount.ToString() + ";" + SignedOkCount.ToString() + ";END_GOSTFILE";

                byte[] data;
                data = BlowFish.Encrypt(resultString);
                res.Write(data, 0, data.Length);
                res.Close();
            }
            catch
            {
                // A failed report write returns before the OK marker is created, so the marker
                // appears only after the report was written.
                if (res != null) res.Close();
                return;
            }
            #endregion
            #region создание файла о выполнении проверки подписи
            try
            {res = new FileStream(Program.ResultPath+Program.ResultFileName + "OK", FileMode.Create);
            res.Close(); }
            catch
            { }
            #endregion
        }
    }
}
