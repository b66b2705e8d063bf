/*
 * Holds the outcome of one verification run, shared by DriverFile, VehicleFile and ResultFile, and
 * lists the DDD file kinds that Main can detect.
 */
using System.Windows.Forms;
namespace TachoGOST
{
    public class GOSTFile
    {
        private string _resultString;
        public string ResultString { get { return _resultString; } set { _resultString = value; } }

        private string _errorString;
        public string ErrorString { get { return this._errorString; } set { this._errorString = value; } }
        
        private int _blocksCount;
        public int BlocksCount { get { return _blocksCount; } set { _blocksCount = value; } }

        private int _signedBlocksCount;
        /// <summary>
        /// Counts blocks whose signature was checked; VerifyFile raises both this and SignedOkCount
        /// for each passing check, but only this one for a failing check.
        /// </summary>
        public int SignedBlocksCount { get { return this._signedBlocksCount; } set { this._signedBlocksCount = value; } }

        private int _signedOkCount;
        public int SignedOkCount { get { return _signedOkCount; } set { _signedOkCount = value; } }
        
        private bool _isOk;
        public bool IsOk { get { return this._isOk; } set { this._isOk = value; } }
    }
    public enum DDDType
    { 
        DriverCard,
        VehicleCard,
        Unknow
    }
}
