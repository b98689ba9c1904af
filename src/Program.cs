/*
 * Command-line entry point that either unpacks a container file into a folder or packs a folder's
 * numbered files into one container, both through Zdata.
 */
using System;
using System.IO;


namespace zdata_repacker {

    class Program {

        static void Main(string[] args) {
            // With fewer than three arguments only the usage text is printed, and an unrecognized
            // first argument does nothing.
            if (args.Length < 3) {
                Console.WriteLine("Параметры у проги такие:");
                Console.WriteLine("unpack путь_к_файлу путь_к_папке_в_которую_помещать_распакованные_файлы");
                Console.WriteLine("pack путь_к_папке_из_которой_брать_файлы путь_к_создаваемому_файлу");
            }
            else {
                if (string.Compare(args[0], "unpack", true) == 0) { //распаковать
                    // Opening and closing the stream makes a missing input fail here and yields
                    // the full path from FileStream.Name.
                    FileStream cfile = new FileStream(args[1], FileMode.Open, FileAccess.Read);
                    string file_path = cfile.Name;
                    cfile.Close();
                    byte[] file_data = File.ReadAllBytes(file_path);
                    Zdata res_zdata = new Zdata(file_data);
                    res_zdata.UnpackIntoDir(args[2]);
                }
                else if (string.Compare(args[0], "pack", true) == 0) { //запаковать
                    Zdata res_zdata = new Zdata(args[1]);
                    // FileMode.Create creates or truncates the output file before SaveTo writes to
                    // it.
                    FileStream cfile = new FileStream(args[2], FileMode.Create, FileAccess.Write);
                    string file_path = cfile.Name;
                    cfile.Close();
                    res_zdata.SaveTo(file_path);
                }
            }
        }

    }
}
