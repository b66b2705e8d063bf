/*
 * Loads the DDD file named on the command line, detects its kind from the first two bytes, and
 * runs the matching signature check on a BackgroundWorker while the borderless form shows
 * progress. When the worker finishes, the GOSTFile it produced is copied into a ResultFile and
 * written out, and the application exits.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
namespace TachoGOST
{
    public partial class Main : Form
    {
        FileStream dddFile;        

        public byte[] DDDBytes;
        public static DDDType FileType = DDDType.Unknow;
        

        GOSTFile gf;
        public Main()
        {
            InitializeComponent();
            // The file type must be known before the worker starts, because DoWork branches on
            // FileType.
            readDigitalFile();
            backgroundWorkerVerifySign.RunWorkerAsync();
        }

        private void readDigitalFile()
        {

            dddFile = new FileStream(Program.DigitalFilePath, FileMode.Open);
            DDDBytes = new byte[dddFile.Length];
            dddFile.Read(DDDBytes, 0, (int)dddFile.Length);
            dddFile.Close();

            // A file shorter than two bytes, or any other leading pair of bytes, leaves FileType
            // as Unknow.
            if (DDDBytes.Length < 2) return;
            if (DDDBytes[0] == 0 && DDDBytes[1] == 2)
            {
                FileType = DDDType.DriverCard;
            }
            else if (DDDBytes[0] == 118 && DDDBytes[1] == 129)
            {
                FileType = DDDType.VehicleCard;
            }                                            
        }
        string result = string.Empty;

        private void backgroundWorkerVerifySign_DoWork(object sender, DoWorkEventArgs e)
        {
            switch (FileType)
            {
                case DDDType.DriverCard:
                    DriverFile df = new DriverFile();
                    df.VerifyFile(this.progressBarCheckSigns);
                    result = df.ResultString;
                    // gf carries the outcome to RunWorkerCompleted, which reads its counters and
                    // strings.
                    gf = df;
                    break;

                case DDDType.VehicleCard:
                    VehicleFile vf = new VehicleFile();
                    vf.VerifyFile(progressBarCheckSigns);
                    result = vf.ResultString;
                    gf = vf;
                    break;

                default:
                    // An unrecognised file still produces a GOSTFile, so the completion handler
                    // has fields to write, with all counters at zero.
                    gf = new GOSTFile();
                    gf.IsOk = true;
                    gf.ErrorString = "ERROR:15";
                    break;
            } 
        }

        private void backgroundWorkerVerifySign_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // If DoWork threw, no result file is written and the application simply exits.
            if (e.Error != null)
            {
                Application.Exit();
                return;
            }
            ResultFile rf = new ResultFile();
            rf.ResultString = gf.ResultString;
            rf.BlocksCount = gf.BlocksCount;
            rf.ErrorString = gf.ErrorString;
            rf.IsOk = gf.IsOk;
            rf.SignedBlocksCount = gf.SignedBlocksCount;
            rf.SignedOkCount = gf.SignedOkCount;

            rf.CreateFileResult();
            Application.Exit();
        }
    }
}
