/*
 * Reads and builds a container whose header is a run of big-endian 32-bit offsets followed by the
 * file bodies. The first offset is the absolute start of the first file and also fixes the entry
 * count. Later offsets are relative to that start, and one extra entry marks the end of the last
 * file. The byte-array constructor wraps existing data for the offset getters and UnpackIntoDir,
 * while the folder constructor sorts numbered files and lays out header and bodies for SaveTo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;


namespace zdata_repacker {
    class Zdata {

        public byte[] Data;

    //---------- get ----------

        public uint FirstFileAddr {
            get {
                byte[] first_addr = CommonFunctions.GetRangeFrom(Data, 0, 4);
                Array.Reverse(first_addr);
                return BitConverter.ToUInt32(first_addr, 0);
            }
        }
        public uint FilesAmount {
            get {
                // With n files the first offset is (n+1)*4, so two files give 12 and (12-1)/4 = 2,
                // which leaves the extra end entry out of the count.
                return ((FirstFileAddr - 1) / 4);
            }
        }

    //---------- constructor ----------

        public Zdata(byte[] file_data) {
            Data = file_data;
        }
        public Zdata(string src_path) {
            string[] file_paths = Directory.GetFiles(src_path, "*.inner_junk");
            // One header slot per file plus a closing slot for the end offset.
            uint offsets_data_size = (((uint)file_paths.Length + 1) * 4);

            List<byte> new_offsets_list = new List<byte>();
            List<byte> new_files_data = new List<byte>();

            BubbleSort(ref file_paths);

            for (int j = 0; j <= file_paths.Length; j++) {
                uint elem_offset = offsets_data_size + (uint)new_files_data.Count;
                // Only the first slot holds an absolute address; the rest, including the closing
                // one, are relative to the first file.
                if (j > 0)
                    elem_offset = elem_offset - offsets_data_size;
                byte[] elem_offset_bytes = BitConverter.GetBytes(elem_offset);
                Array.Reverse(elem_offset_bytes);
                new_offsets_list.AddRange(elem_offset_bytes);
                if (j == file_paths.Length)
                    break;
                byte[] current_file_data = File.ReadAllBytes(file_paths[j]);
                // Each body is padded with 0xFF to a multiple of 16 bytes, and the padding falls
                // inside the recorded size, so unpacking returns it too.
                while (current_file_data.Length % 16 > 0) {
                    Array.Resize(ref current_file_data, current_file_data.Length + 1);
                    current_file_data[current_file_data.Length - 1] = 0xFF;
                }
                new_files_data.AddRange(current_file_data);
            }

            new_files_data.InsertRange(0, new_offsets_list);
            // Zero padding after the final body lies beyond the closing offset and is not part of
            // any file.
            while (new_files_data.Count % 16 > 0)
                new_files_data.Add(0x00);

            Data = new_files_data.ToArray();
        }


        public uint GetFileAddr(int index) {
            if (index == 0)
                return FirstFileAddr;
            int offset = index * 4;
            byte[] file_addr = CommonFunctions.GetRangeFrom(Data, offset, 4);
            Array.Reverse(file_addr);
            return (FirstFileAddr + BitConverter.ToUInt32(file_addr, 0));
        }
        public uint GetFileSize(int index) {
            uint file_addr = GetFileAddr(index);
            // For indexes 0 through FilesAmount-1 the end comes from the next header slot; only
            // larger indexes fall back to the array length.
            uint file_end = index < FilesAmount ? GetFileAddr(index + 1) : (uint)Data.Length;
            return (file_end - file_addr);
        }
        public byte[] GetFileData(int index) {
            return CommonFunctions.GetRangeFrom(Data, (int)GetFileAddr(index), (int)GetFileSize(index));
        }


        public void UnpackIntoDir(string path) {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            for (int j = 0 ; j < FilesAmount ; j++) {
                byte[] file_data = GetFileData(j);
                File.WriteAllBytes(Path.Combine(path, j + ".inner_junk"), file_data);
            }
        }

        public void SaveTo(string path) {
            string folder_name = Path.GetDirectoryName(path);
            if (!Directory.Exists(folder_name))
                Directory.CreateDirectory(folder_name);
            File.WriteAllBytes(path, Data);
        }

        public void BubbleSort(ref string[] files) {
            for (int i = (files.Length - 1); i > 0; i--) { 
                for (int j = 0; j <= (i - 1); j++) {
                    int a = 0, b = 0;
                    // Names are compared as integers, and a name that is not a number counts as 0.
                    int.TryParse(Path.GetFileNameWithoutExtension(files[j]), out a);
                    int.TryParse(Path.GetFileNameWithoutExtension(files[j + 1]), out b);
                    if (a > b) {
                        string temp = files[j];
                        files[j] = files[j + 1];
                        files[j + 1] = temp;
                    }
                }
            }
        }

    }
}
