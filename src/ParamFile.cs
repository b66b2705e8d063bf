/*
 * Turns the decrypted parameter text into the ordered list of Block descriptors that DriverFile
 * and VehicleFile verify. Both parsers split the text into lines, drop carriage returns, and read
 * fixed-format rows marked by a prefix, skipping rows whose numbers do not parse. The driver
 * parser merges layout rows and signature rows by block ID, while the vehicle parser reads
 * everything for a block from a single row.
 */
using System;
using System.Collections.Generic;

namespace TachoGOST
{
    public class ParamFile
    {
        public static string GetParams
        {
            get
            {
                // Decrypts Program.paramsBytes anew on every read, so each parser call pays for a
                // full decryption.
                return BlowFish.Decrypt(Program.paramsBytes);
            }
        }


        public static List<Block> GetDriverBlocks()
        { 
            string content = GetParams;
            string trimmedText = content.Trim();
            // Splitting only on \n and then stripping \r from each row accepts both Unix and
            // Windows line endings.
            string[] rows = trimmedText.Split('\n');
            List<Block> blocks = new List<Block>();
            foreach (string line in rows)
            {
                string row = line.Replace("\r", "").Trim();//удалим окончания сторк, для Win
                // Rows containing "01x" describe a signature, e.g. "01x1281:150;TIMESTAMPTS"
                // becomes ID 1281 with SignPoss 150; all other rows are layout rows.
                int intTypeSign = row.IndexOf("01x");
                if (intTypeSign > -1)
                {
                    row = row.Replace("01x", "");
                    string[] signMass = row.Split(':');
                    string blockIdStr = signMass[0];
                    string signPositionStr = signMass[1].Replace(";TIMESTAMPTS", "");
                    int blockID;
                    if (!Int32.TryParse(blockIdStr, out blockID)) { continue; }
                    int blockSignPossition;
                    if (!Int32.TryParse(signPositionStr, out blockSignPossition)) { continue; }
                    bool isExist = false;
                    // If a layout row for the same ID came earlier, that Block receives the
                    // signature data, so the two rows may appear in either order and still
                    // describe one Block.
                    foreach (Block b in blocks)
                    { 
                        if (b.ID == blockID){
                            b.IsSignature = true;
                            b.SignPoss = blockSignPossition;
                            isExist = true;
                            break;
                        }                        
                    }
                    if (!isExist)
                    {
                        Block b = new Block();
                        b.ID = blockID;
                        b.IsSignature = true;
                        b.SignPoss = blockSignPossition;
                        blocks.Add(b);
                    }
                }
                else
                {
                    string[] blockMass = row.Split(':');
                    // Layout rows have the form "ID:position:length;", e.g. "1281:100:50;" gives
                    // Position 100 and Lenght 50; rows with fewer than three fields are skipped.
                    if (blockMass.Length < 3) { continue; }

                    string blockIdStr = blockMass[0];
                    string blockPossStr = blockMass[1];
                    string blockLenghtStr = blockMass[2].Replace(";",""); 
                    int blockID;
                    if (!Int32.TryParse(blockIdStr,out blockID)) { continue; }

                    int blockPositon;
                    if (!Int32.TryParse(blockPossStr, out blockPositon)) { continue; }

                    int blockLenght;
                    if (!Int32.TryParse(blockLenghtStr, out blockLenght)) { continue; }

                    bool isExist = false;
                    foreach (Block b in blocks)
                    {
                        // A repeated layout row for an ID overwrites Position and Lenght but keeps
                        // any signature data already set.
                        if (b.ID == blockID)
                        {
                            b.Position= blockPositon;
                            b.Lenght = blockLenght;
                            isExist = true;
                            break;
                        }
                    }
                    // New IDs are appended, so the list keeps the order in which IDs first appear,
                    // which is also the order of the entries in the result string.
                    if (!isExist)
                    {
                        Block b = new Block();
                        b.ID = blockID;
                        b.Position = blockPositon;
                        b.Lenght = blockLenght;
                        blocks.Add(b);
                    }
                }
            }
            return blocks;
        }
       
        /// <summary>
        /// Only rows containing "76x" count and every other row is ignored; blocks are never
        /// merged, so a repeated ID yields two entries.
        /// </summary>
        public static List<Block> GetVehicleBlocks()
        {
            string content = GetParams;
            string trimmedText = content.Trim();
            string[] rows = trimmedText.Split('\n');
            List<Block> blocks = new List<Block>();
            foreach (string line in rows)
            {
                string row = line.Replace("\r", "").Trim();
                int intTypeSign = row.IndexOf("76x");
                if (intTypeSign > -1)
                {
                    row = row.Replace("76x", "").Replace("TIMESTAMPTS","").Trim();
                    string[] blockMass = row.Split(';');
                    // After the prefix and TIMESTAMPTS are removed,
                    // "76x1281;200;300;1;TIMESTAMPTS" splits into five fields, the last one empty;
                    // any other field count skips the row.
                    if (blockMass.Length == 5)
                    {
                        string blockIDstr = blockMass[0].Trim();
                        string blockPositionStr = blockMass[1].Trim();
                        string blockLenghtStr = blockMass[2].Trim();
                        string blockIsVerifyStr = blockMass[3].Trim();                        

                        int blockID;
                        if (!Int32.TryParse(blockIDstr, out blockID)) { continue; }

                        int blockPossition;
                        if (!Int32.TryParse(blockPositionStr, out blockPossition)) { continue; }

                        int blockLenght;
                        if (!Int32.TryParse(blockLenghtStr, out blockLenght)) { continue; }

                        int blockIsVerify;
                        if (!Int32.TryParse(blockIsVerifyStr, out blockIsVerify)) { continue; }
                        Block b = new Block();
                        b.ID = blockID;
                        // Only a flag of exactly 1 marks the block for signature checking;
                        // SignPoss is not set here and is computed later by VehicleFile.
                        b.IsSignature = blockIsVerify == 1;
                        b.Lenght = blockLenght;
                        b.Position = blockPossition;
                        blocks.Add(b);
                    }                    
                }
            }
            return blocks;
        }

    }    
}
