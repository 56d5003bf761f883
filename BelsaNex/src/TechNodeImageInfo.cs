using System;
using System.IO;
using System.Text;

namespace BelsaNex
{
    /// <summary>
    /// Reads the header of a TechNode firmware image (image.bin). The header is the first 8
    /// bytes: the ASCII magic "TNFW" (bytes 0-3), a format version (bytes 4-5, UInt16
    /// little-endian, not checked) and the board type the image is for (bytes 6-7, UInt16
    /// little-endian; 0 means the image does not say). A file that is shorter or lacks the magic
    /// is not a valid image.
    /// </summary>
    public class TechNodeImageInfo
    {
        public const string MAGIC = "TNFW";
        public const int HEADER_SIZE = 8;

        public bool IsValid { get; private set; }

        /// <summary>
        /// The board the image is for, or null when the image does not say.
        /// </summary>
        public UInt16? BoardType { get; private set; }

        /// <summary>
        /// The sentence shown to the user about the image's board.
        /// </summary>
        public string BoardTypeDisplayStr
        {
            get
            {
                if (!IsValid)
                    return "The image is not a valid TechNode image";
                if (BoardType.HasValue)
                    return string.Format("The image is for board type {0}", BoardType.Value);
                return "The image does not say which board type it is for";
            }
        }

        /// <summary>
        /// Reads the header of the file; a file that cannot be read gives an invalid image.
        /// </summary>
        public static TechNodeImageInfo GetImageInfo(string path)
        {
            var info = new TechNodeImageInfo();
            try
            {
                byte[] header = new byte[HEADER_SIZE];
                using (FileStream stream = File.OpenRead(path))
                {
                    if (stream.Read(header, 0, HEADER_SIZE) < HEADER_SIZE)
                        return info;
                }

                info.IsValid = (Encoding.ASCII.GetString(header, 0, MAGIC.Length) == MAGIC);
                UInt16 boardType = BitConverter.ToUInt16(header, 6);
                if (info.IsValid && boardType != 0)
                    info.BoardType = boardType;
            }
            catch (IOException)
            {
                info.IsValid = false;
            }
            catch (UnauthorizedAccessException)
            {
                info.IsValid = false;
            }
            return info;
        }
    }
}
