/*
 * Tests for the repacker's command-line Main, which is started through the assembly's entry point
 * inside a fresh temporary folder. MakeFolder and Fill build input folders of inner_junk files,
 * and the tests compare the archive bytes against hand-built arrays. The tests check three things:
 * usage output for bad arguments, the table and padding layout of pack, and an unpack followed by
 * a repack that gives back identical bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;


namespace zdata_repacker.Tests {
    // Each test works in a fresh temporary folder and calls Main with the arguments a user types.
    public class ProgramTests : IDisposable {

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder, and
        /// Dispose deletes it together with everything inside.
        /// </summary>
        private readonly string root = Directory.CreateTempSubdirectory("zdata_").FullName;

        public void Dispose() {
            Directory.Delete(root, true);
        }

    //---------- helpers ----------

        private static void RunMain(params string[] args) {
            // Main takes a single string[] parameter, so the whole argument array is wrapped as
            // the one element of the object[].
            Assembly.Load("zdata_repacker").EntryPoint.Invoke(null, new object[] { args });
        }

        private string MakeFolder(string name, params (string file_name, byte[] body)[] files) {
            string folder = Path.Combine(root, name);
            Directory.CreateDirectory(folder);
            foreach (var (file_name, body) in files)
                File.WriteAllBytes(Path.Combine(folder, file_name), body);
            return folder;
        }

        private static byte[] Fill(byte value, int count) {
            return Enumerable.Repeat(value, count).ToArray();
        }

    //---------- jobs ----------

        [Fact]
        public void TooFewArgumentsPrintUsageAndCreateNothing() {
            string folder = MakeFolder("in", ("0.inner_junk", Fill(1, 3)));
            var output = new StringWriter();
            TextWriter old_out = Console.Out;
            // Console.Out is shared by the whole process, so the finally block restores it even if
            // Main throws.
            Console.SetOut(output);
            try {
                RunMain("pack", folder);
            }
            finally {
                Console.SetOut(old_out);
            }

            Assert.Contains("pack путь_к_папке_из_которой_брать_файлы путь_к_создаваемому_файлу", output.ToString());
            // Pack must not create the target or change the input folder when arguments are
            // missing.
            Assert.Equal(new[] { folder }, Directory.GetFileSystemEntries(root));
            Assert.Single(Directory.GetFileSystemEntries(folder));
        }

        [Fact]
        public void PackWritesTableAndPaddedBodies() {
            string folder = MakeFolder("in", ("0.inner_junk", Fill(0xAA, 3)), ("1.inner_junk", Fill(0x11, 16)));
            string target = Path.Combine(root, "out.zdata");

            // The command is written in upper case here, so this test expects the command name to
            // be matched without regard to case.
            RunMain("PACK", folder, target);

            // Three table entries: 12 absolute, then 16 and 32 relative to it. The bodies take 32
            // bytes, and 44 is padded with zeros to 48.
            byte[] expected = new byte[] { 0, 0, 0, 12, 0, 0, 0, 16, 0, 0, 0, 32 }
                .Concat(Fill(0xAA, 3)).Concat(Fill(0xFF, 13))
                .Concat(Fill(0x11, 16))
                .Concat(Fill(0x00, 4)).ToArray();
            // The table has file count plus one entries. The last entry, 32, is where the bodies
            // end, and 12 + 32 = 44 gives the unpadded length.
            Assert.Equal(expected, File.ReadAllBytes(target));
        }

        [Fact]
        public void UnpackWritesEachFileIntoTheFolderAndRepacksTheSame() {
            string folder = MakeFolder("in",
                ("0.inner_junk", Fill(1, 20)), ("1.inner_junk", Fill(2, 16)), ("2.inner_junk", Fill(3, 1)));
            string archive = Path.Combine(root, "a.zdata");
            RunMain("pack", folder, archive);
            string unpacked = Path.Combine(root, "un");

            RunMain("unpack", archive, unpacked);

            // The entries are sorted because the order of GetFileSystemEntries is not guaranteed.
            // The test also checks that unpack creates only the target folder.
            Assert.Equal(new[] { archive, folder, unpacked }, Directory.GetFileSystemEntries(root).OrderBy(p => p));
            Assert.Equal(new[] { "0.inner_junk", "1.inner_junk", "2.inner_junk" },
                Directory.GetFiles(unpacked).Select(Path.GetFileName).OrderBy(n => n));
            // Unpack keeps the 0xFF padding: 20 bytes grow to 32. That is why the repack below
            // matches the first archive byte for byte.
            Assert.Equal(Fill(1, 20).Concat(Fill(0xFF, 12)), File.ReadAllBytes(Path.Combine(unpacked, "0.inner_junk")));
            Assert.Equal(Fill(2, 16), File.ReadAllBytes(Path.Combine(unpacked, "1.inner_junk")));
            Assert.Equal(Fill(3, 1).Concat(Fill(0xFF, 15)), File.ReadAllBytes(Path.Combine(unpacked, "2.inner_junk")));

            string repacked = Path.Combine(root, "b.zdata");
            RunMain("pack", unpacked, repacked);
            Assert.Equal(File.ReadAllBytes(archive), File.ReadAllBytes(repacked));
        }

    //---------- rules ----------

        [Fact]
        public void PackOrdersNamesByNumberAndTakesOnlyInnerJunk() {
            // Four table entries make a 16-byte table, so each 16-byte body stands at 16 * (k + 1).
            string folder = MakeFolder("in",
                ("10.inner_junk", Fill(10, 16)), ("2.inner_junk", Fill(2, 16)),
                ("name.inner_junk", Fill(0, 16)), ("3.txt", Fill(3, 16)));
            string target = Path.Combine(root, "out.zdata");

            RunMain("pack", folder, target);

            // The order name, 2, 10 puts the non-numeric name first and sorts 2 before 10 by
            // number, and 3.txt is left out. The total is 16 + 48 = 64, which is already a
            // multiple of 16, so no zero padding follows.
            byte[] expected = new byte[] { 0, 0, 0, 16, 0, 0, 0, 16, 0, 0, 0, 32, 0, 0, 0, 48 }
                .Concat(Fill(0, 16)).Concat(Fill(2, 16)).Concat(Fill(10, 16)).ToArray();
            Assert.Equal(expected, File.ReadAllBytes(target));
        }

    }
}
