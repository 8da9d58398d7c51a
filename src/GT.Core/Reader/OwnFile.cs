using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using GT.Core.Typing;

namespace GT.Core.Reader
{
    /// <summary>Opens a file the user picked: its kind and bytes, and the text of a Word file.</summary>
    public static class OwnFile
    {
        private const long MB = 1024 * 1024;
        private const string WordMain = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        /// <summary>
        /// The file's kind ("pdf", "image", "docx" or "text") by its first bytes and its extension, and its bytes.
        /// An old Word file throws "olddoc", one over its kind's limit "size" (PDF 20 MB, photo 12 MB, Word and text 10 MB),
        /// anything else "type".
        /// </summary>
        public static (string Kind, byte[] Bytes) Open(string path)
        {
            var extension = Path.GetExtension(path ?? "").ToLowerInvariant();
            using (var stream = File.OpenRead(path))
            {
                var head = new byte[8];
                var got = 0;
                while (got < head.Length)
                {
                    var n = stream.Read(head, got, head.Length - got);
                    if (n == 0) break;
                    got += n;
                }
                var kind = KindOf(head, got, extension);
                var limit = kind == "pdf" ? 20 * MB : kind == "image" ? 12 * MB : 10 * MB;
                if (stream.Length > limit) throw new OwnFileError("size");
                var bytes = new byte[stream.Length];
                Array.Copy(head, bytes, got);
                var at = got;
                while (at < bytes.Length)
                {
                    var n = stream.Read(bytes, at, bytes.Length - at);
                    if (n == 0) break;
                    at += n;
                }
                if (kind == "text" && bytes.Contains((byte)0)) throw new OwnFileError("type");
                return (kind, bytes);
            }
        }

        private static string KindOf(byte[] head, int length, string extension)
        {
            bool Starts(params byte[] sign) => length >= sign.Length && sign.Select((b, i) => head[i] == b).All(x => x);
            if (Starts(0x25, 0x50, 0x44, 0x46, 0x2D)) return "pdf";
            if (Starts(0x89, 0x50, 0x4E, 0x47) || Starts(0xFF, 0xD8, 0xFF)) return "image";
            if (Starts(0xD0, 0xCF, 0x11, 0xE0) || extension == ".doc") throw new OwnFileError("olddoc");
            if (Starts(0x50, 0x4B, 0x03, 0x04)) return extension == ".docx" ? "docx" : throw new OwnFileError("type");
            if (extension == ".txt" || extension == ".text" || extension == "") return "text";
            throw new OwnFileError("type");
        }

        /// <summary>The text of a .docx: its paragraphs one a line, tabs as spaces, line breaks kept, deleted text left out.</summary>
        public static string DocxText(byte[] bytes)
        {
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read))
                {
                    var entry = zip.GetEntry("word/document.xml") ?? throw new OwnFileError("broken");
                    using (var reader = XmlReader.Create(entry.Open(), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
                    {
                        var text = new StringBuilder();
                        reader.Read();
                        while (!reader.EOF)
                        {
                            if (reader.NamespaceURI == WordMain && reader.NodeType == XmlNodeType.Element && reader.LocalName == "t")
                            {
                                // Reading the content moves to the node after the element.
                                text.Append(reader.ReadElementContentAsString());
                                continue;
                            }
                            if (reader.NamespaceURI == WordMain)
                            {
                                var end = reader.NodeType == XmlNodeType.EndElement || reader.IsEmptyElement;
                                if (reader.LocalName == "p" && end) text.Append('\n');
                                else if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "tab" && !reader.HasAttributes) text.Append(' ');
                                else if (reader.NodeType == XmlNodeType.Element && (reader.LocalName == "br" || reader.LocalName == "cr")) text.Append('\n');
                            }
                            reader.Read();
                        }
                        return text.ToString().TrimEnd('\n');
                    }
                }
            }
            catch (InvalidDataException) { throw new OwnFileError("broken"); }
            catch (XmlException) { throw new OwnFileError("broken"); }
        }
    }
}
