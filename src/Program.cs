/*
 * Parses the command line, loads the encrypted parameter bytes, creates a RUN marker file in the
 * result directory, and then starts the Main form that performs the verification. The static
 * fields are shared configuration that Main, DriverFile, ParamFile and ResultFile read later.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace TachoGOST
{
    static class Program
    {

        public static string DigitalFilePath = string.Empty;
        public static string ResultPath = string.Empty;
        public static string ResultFileName = string.Empty;
        public static string ParamsFileName = string.Empty;
        public static string ParamsContent = string.Empty;                

        public static byte[] paramsBytes = null;

        public static string GostVersion = "1.0.2.3";

        public static bool AreParameters=false;
        
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Four arguments: DDD file path, result directory, result file name and parameter file
            // name; the parameter file is looked up inside the result directory.
            if (args.Length == 4)
            {
                DigitalFilePath = args[0];
                ResultPath = args[1];
                ResultFileName = args[2];
                ParamsFileName = args[3];
                FileStream paramsFile = new FileStream(ResultPath+"\\"+ParamsFileName, FileMode.Open);
                // Only the second half of the parameter file is used: for a 64-byte file, bytes 32
                // to 63 are read, and for an odd length the last byte is dropped.
                paramsBytes = new byte[paramsFile.Length / 2];
                paramsFile.Position = paramsBytes.Length;
                paramsFile.Read(paramsBytes, 0, paramsBytes.Length);
                paramsFile.Close();
                // The RUN marker is recreated empty at each start; ResultFile later adds a
                // separate OK marker once the result is written.
                string fileName = ResultPath + "\\" + ResultFileName+"RUN";
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);

                    }
                File.Create(fileName).Close();
                AreParameters = true;
                
            }
            else if (args.Length == 1)
            {
                // -V is matched case-insensitively and prints the version without opening a
                // window.
                if (args[0].ToUpper().Trim() == "-V")
                {
                    Console.WriteLine("TachoGOST version: " + GostVersion);
                    Application.Exit();
                    return;
                }
            }
            else
            {
                Console.WriteLine("Params count incorrect.");
                Application.Exit();
                return;
            }           
            

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Main());
        }
    }
}
