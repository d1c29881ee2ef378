using System.IO;
using System.Net.Mail;

namespace Belvador
{
    /// <summary>
    /// A file made by a report plug-in, held in memory until it is attached or stored.
    /// </summary>
    public partial class TempFile
    {
        public TempFile(string name, string extension, byte[] data)
        {
            Name = name;
            Extenstion = extension;
            DocData = data;
        }

        public string Name { get; set; }

        /// <summary>
        /// Includes the dot, for example ".pdf".
        /// </summary>
        public string Extenstion { get; set; }

        public byte[] DocData { get; set; }

        public Attachment ToAttachmentFile()
        {
            return new Attachment(new MemoryStream(DocData), Name + Extenstion);
        }
    }
}
