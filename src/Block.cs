/*
 * Holds one entry of the verification parameters: where a block lies in the DDD file, how long it
 * is, whether it carries a signature, and where that signature is read from.
 */
namespace TachoGOST
{
    public class Block
    {
        private int _blockID;
        public int ID { get { return _blockID; } set { _blockID = value; } }

        private int _position;
        public int Position { get { return _position; } set { _position = value; } }

        private int _lenght;
        public int Lenght { get { return _lenght; } set { _lenght = value; } }

        private int _signPoss;
        public int SignPoss { get { return _signPoss; } set { _signPoss = value; } }
        
        private bool _isSignature;
        public bool IsSignature { get { return this._isSignature; } set { this._isSignature = value; } }
    }
}
