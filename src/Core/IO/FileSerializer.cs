/*
 * Writes a byte array to disk, optionally trying LZF compression first; the compressed form is
 * kept under a ".lzf" suffix only when it is smaller than the input.
 */
using System.IO;
using SeldaVik.Core.IO.Compression;

namespace SeldaVik.Core.IO
{
    public class FileSerializer
    {
        private bool enableLzf;
        private LZF lzf = new LZF();

        private static void InternalWriteAllBytes(string path, byte[] bytes, int length)
        {
            using(var f = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                f.Write(bytes, 0, length);
            }
        }


        public FileSerializer(bool enableLzf)
        {
            this.enableLzf = enableLzf;
        }

        public void WriteAllBytes(string path, byte[] content)
        {
            if (enableLzf)
            {
                // The output buffer is twice the input size, which gives Compress room for data
                // that does not shrink.
                var lzfData = new byte[content.Length * 2];

                var lzfCount = lzf.Compress(content, content.Length, lzfData, lzfData.Length);
                // Output that is equal in size or larger is dropped, and the raw bytes go to the
                // plain path instead.
                if (lzfCount < content.Length)
                {
                    InternalWriteAllBytes(path + ".lzf", lzfData, lzfCount);
                    return;
                }
                File.WriteAllBytes(path, content);
            }
            else
                File.WriteAllBytes(path, content);
        }
    }
}
