/*
 * Exercises the program end to end with generated files, and also calls its parser and window
 * directly through reflection. The end-to-end cases build files with Inputs, and the parser and
 * window cases set the program's static fields themselves before calling in.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Org.BouncyCastle.Crypto;
using Xunit;

namespace TachoGOST.Tests
{
    public class JobTests
    {
        [Fact]
        public void VersionIsPrinted()
        {
            Assert.Equal("TachoGOST version: 1.0.2.3", Inputs.Start("-v").Trim());
        }

        [Fact]
        public void WrongArgumentCountIsRefused()
        {
            Assert.Equal("Params count incorrect.", Inputs.Start("a", "b").Trim());
        }

        [Fact]
        public void DriverCardBlocksAreVerified()
        {
            // The member state key signs block 1281, and the card key signs 1282 and 1283. Each
            // certificate is stored as its own block.
            AsymmetricCipherKeyPair memberState = Inputs.NewKey();
            AsymmetricCipherKeyPair card = Inputs.NewKey();
            Inputs file = new Inputs(0, 2);
            file.DriverBlock(49664, Inputs.Certificate(memberState));
            file.DriverBlock(49672, Inputs.Certificate(card));
            file.DriverBlock(1281, Inputs.Data(100), memberState);
            file.DriverBlock(1282, Inputs.Data(50), card);
            // Only this block's signature is tampered, so it alone reads 0.
            file.DriverBlock(1283, Inputs.Data(70), card, true);
            Assert.Equal("1281;1|1282;1|1283;0|Summary:5;3;2;END_GOSTFILE", file.Verify());
        }

        [Fact]
        public void VehicleUnitBlocksAreVerified()
        {
            AsymmetricCipherKeyPair key = Inputs.NewKey();
            Inputs file = new Inputs(0x76, 0x81);
            file.VehicleBlock(30337, Inputs.Certificate(key));
            file.VehicleBlock(30210, Inputs.Data(120), key);
            file.VehicleBlock(30211, Inputs.Data(90), key, true);
            file.VehicleBlock(30212, Inputs.Data(33), key);
            Assert.Equal("30210;1|30211;0|30212;1|Summary:4;3;2;END_GOSTFILE", file.Verify());
        }

        [Fact]
        public void FileOfNeitherKindHasNoBlockList()
        {
            Inputs file = new Inputs(1, 1);
            file.Row("1281:2:10;");
            Assert.Equal("Summary:0;0;0;END_GOSTFILE", file.Verify());

            Inputs blocked = new Inputs(1, 1);
            // A folder already sits where the result file goes. The run must still leave resultRUN
            // but not resultOK.
            Directory.CreateDirectory(Path.Combine(blocked.Dir, "result"));
            blocked.Run();
            Assert.False(File.Exists(Path.Combine(blocked.Dir, "resultOK")));
        }

        [Fact]
        public void MissingOrBrokenCertificateGivesError()
        {
            Inputs driver = new Inputs(0, 2);
            driver.DriverBlock(1281, Inputs.Data(100), Inputs.NewKey());
            // The signature has no certificate block to check against, and the test expects error
            // 20.
            Assert.Equal("ERROR:20Summary:0;0;0;END_GOSTFILE", driver.Verify());

            Inputs vehicle = new Inputs(0x76, 0x81);
            // Random bytes stand where the certificate should be, and the test expects error 25.
            vehicle.VehicleBlock(30337, Inputs.Data(300));
            Assert.Equal("ERROR:25Summary:0;0;0;END_GOSTFILE", vehicle.Verify());
        }

        [Fact]
        public void ParameterRowsAreReadByTheirRules()
        {
            FieldInfo parameters = typeof(ParamFile).Assembly.GetType("TachoGOST.Program").GetField("paramsBytes");
            // Rows end in both "\r\n" and "\n". The junk line, the rows with a non-numeric ID or
            // offset, and block 1283 (whose offset is not a number) are all dropped. Signature
            // rows pair by ID and not by order, so 1281 gets 77 and 1282 gets 99.
            parameters.SetValue(null, BlowFish.EncryptBlowFish("junk\r\n1281:10:20;\r\n01x1282:99;TIMESTAMPTS\n"
                + "1282:30:40;\n01x1281:77;TIMESTAMPTS\nx:1:2;\n01xy:5;TIMESTAMPTS\n1283:abc:5;"));
            List<Block> driver = ParamFile.GetDriverBlocks();
            Assert.Equal(2, driver.Count);
            Assert.Equal(new object[] { 1281, 10, 20, true, 77 }, Describe(driver[0]));
            Assert.Equal(new object[] { 1282, 30, 40, true, 99 }, Describe(driver[1]));

            // A row without TIMESTAMPTS and one with a non-numeric offset are dropped. A 0 flag
            // gives IsSignature false, and a vehicle block's SignPoss stays 0.
            parameters.SetValue(null, BlowFish.EncryptBlowFish("76x30337;2;300;0;TIMESTAMPTS\n76x1;2;3;1\n"
                + "76x2;x;3;1;TIMESTAMPTS\n76x3;4;5;1;TIMESTAMPTS"));
            List<Block> vehicle = ParamFile.GetVehicleBlocks();
            Assert.Equal(2, vehicle.Count);
            Assert.Equal(new object[] { 30337, 2, 300, false, 0 }, Describe(vehicle[0]));
            Assert.Equal(new object[] { 3, 4, 5, true, 0 }, Describe(vehicle[1]));
        }

        private static object[] Describe(Block block)
        {
            // Puts the fields in a fixed order so that one Equal compares them all.
            return new object[] { block.ID, block.Position, block.Lenght, block.IsSignature, block.SignPoss };
        }

        [Fact]
        public void WindowStepsThroughTheBlocks()
        {
            AsymmetricCipherKeyPair key = Inputs.NewKey();
            Inputs file = new Inputs(0x76, 0x81);
            file.VehicleBlock(30337, Inputs.Certificate(key));
            file.VehicleBlock(30210, Inputs.Data(120), key);
            file.VehicleBlock(30211, Inputs.Data(90), key);
            System.Type program = typeof(ParamFile).Assembly.GetType("TachoGOST.Program");
            program.GetField("DigitalFilePath").SetValue(null, file.Write());
            program.GetField("ResultPath").SetValue(null, file.Dir);
            program.GetField("ResultFileName").SetValue(null, "result");
            byte[] parameters = File.ReadAllBytes(Path.Combine(file.Dir, "params"));
            // Sets the same static fields the command line would.
            program.GetField("paramsBytes").SetValue(null, parameters.Skip(parameters.Length / 2).ToArray());

            Main window = new Main();
            // Application.Run returns only once the window closes, so the asserts below read the
            // window's final state.
            Application.Run(window);
            ProgressBar bar = (ProgressBar)typeof(Main).GetField("progressBarCheckSigns", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
            Assert.Equal(FormBorderStyle.None, window.FormBorderStyle);
            // Three block rows, so the bar ends at 3 of 3.
            Assert.Equal(3, bar.Maximum);
            Assert.Equal(3, bar.Value);
            Assert.True(File.Exists(Path.Combine(file.Dir, "resultOK")));
        }
    }
}
