/*
 * Builds small ePub, MOBI/AZW3 and PDF files in a temp folder, feeds them to the static readers of
 * eBookMetaExtractor and checks the epubMeta fields they fill. xUnit makes a new instance for each
 * test, so the constructor creates a fresh folder and Dispose deletes it with everything in it.
 * The Epub, Mobi and Pdf helpers each write one file under a fixed name in that folder and return
 * its path. Error cases check both the Error text and HasError.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

namespace ePub_Quick_Rename_Tool_WPF.Tests
{
    /// <summary>
    /// The static readers that MainWindow.LoadFiles calls, run on files made in a temp folder.
    /// </summary>
    public class ReaderTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, and a new Guid per instance keeps
        /// tests that run in parallel from sharing a folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "readertests-" + Guid.NewGuid().ToString("N"));

        public ReaderTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Writes a zip whose only entry is OEBPS/&lt;opfName&gt;, an OPF 2.0 package that wraps
        /// the given fragment in a metadata element with the dc prefix bound. The zip has no
        /// container.xml or mimetype entry.
        /// </summary>
        string Epub(string metadata, string opfName = "content.opf")
        {
            string path = Path.Combine(dir, "book.epub");
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            using (StreamWriter w = new StreamWriter(zip.CreateEntry("OEBPS/" + opfName).Open()))
            {
                w.Write("<?xml version=\"1.0\"?><package xmlns=\"http://www.idpf.org/2007/opf\" version=\"2.0\">"
                    + "<metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\">" + metadata + "</metadata></package>");
            }
            return path;
        }

        /// <summary>
        /// Writes the low `bytes` bytes of value, most significant first; for example value 86 with
        /// bytes 4 gives 00 00 00 56.
        /// </summary>
        static void WriteBE(Stream s, uint value, int bytes)
        {
            for (int i = bytes - 1; i >= 0; i--) s.WriteByte((byte)(value >> (8 * i)));
        }

        // PDB header with one record; record 0 holds 16 bytes of PalmDOC header, the MOBI header
        // (marker and length only) and the EXTH block.
        string Mobi(string marker, params (uint type, string value)[] records)
        {
            // Each EXTH record is a 4-byte type, a 4-byte length that counts its own 8-byte
            // header, then the UTF-8 data; "Ursula K. Le Guin" is 17 bytes, so its length is 25.
            MemoryStream exth = new MemoryStream();
            foreach (var (type, value) in records)
            {
                byte[] data = Encoding.UTF8.GetBytes(value);
                WriteBE(exth, type, 4);
                WriteBE(exth, (uint)data.Length + 8, 4);
                exth.Write(data, 0, data.Length);
            }
            MemoryStream f = new MemoryStream();
            // 76 zero bytes fill the PDB header up to the record count, which is set to one
            // record.
            f.Write(new byte[76], 0, 76);
            WriteBE(f, 1, 2);
            // Record 0 starts at 86, which is the 76 header bytes, the 2-byte count and one 8-byte
            // list entry.
            WriteBE(f, 86, 4);
            WriteBE(f, 0, 4);
            f.Write(new byte[16], 0, 16);
            // The marker sits 16 bytes into record 0. It must be exactly four ASCII characters,
            // and a test passes "BOOK" here.
            f.Write(Encoding.ASCII.GetBytes(marker), 0, 4);
            // A MOBI header length of 8 covers only the marker and this field, so the EXTH block
            // follows at once.
            WriteBE(f, 8, 4);
            f.Write(Encoding.ASCII.GetBytes("EXTH"), 0, 4);
            // The EXTH length adds its 12-byte header (tag, length, count) to the records.
            WriteBE(f, (uint)exth.Length + 12, 4);
            WriteBE(f, (uint)records.Length, 4);
            exth.WriteTo(f);
            string path = Path.Combine(dir, "book.azw3");
            File.WriteAllBytes(path, f.ToArray());
            return path;
        }

        string Pdf(string body)
        {
            string path = Path.Combine(dir, "book.pdf");
            // Latin1 writes each character as one byte, so the PDF keywords stay byte for byte as
            // written.
            File.WriteAllText(path, "%PDF-1.4\n" + body + "%%EOF\n", Encoding.Latin1);
            return path;
        }

        /// <summary>
        /// The catalog points /Metadata at object 5 and the trailer has no /Info, so title, creator
        /// and date can only come from the XMP packet.
        /// </summary>
        const string XmpPdf = "1 0 obj\n<< /Type /Catalog /Pages 2 0 R /Metadata 5 0 R >>\nendobj\n"
            + "5 0 obj\n<< /Type /Metadata /Subtype /XML >>\nstream\n"
            + "<x:xmpmeta xmlns:x=\"adobe:ns:meta/\"><rdf:RDF xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\">"
            + "<rdf:Description xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:xmp=\"http://ns.adobe.com/xap/1.0/\">"
            + "<dc:title><rdf:Alt><rdf:li xml:lang=\"x-default\">Solaris</rdf:li></rdf:Alt></dc:title>"
            + "<dc:creator><rdf:Seq><rdf:li>Stanislaw Lem</rdf:li></rdf:Seq></dc:creator>"
            + "<xmp:CreateDate>1961-06-01T10:00:00Z</xmp:CreateDate>"
            + "</rdf:Description></rdf:RDF></x:xmpmeta>\nendstream\nendobj\n"
            + "trailer\n<< /Size 6 /Root 1 0 R >>\n";

        [Fact]
        public void Epub_ReadsOpfMetadata()
        {
            epubMeta m = eBookMetaExtractor.readePubMetaData(Epub(
                "<dc:title>Foundation</dc:title><dc:creator>Isaac Asimov</dc:creator><dc:date>1951-05-01T00:00:00Z</dc:date>"
                + "<meta name=\"calibre:series\" content=\"Foundation Trilogy\"/><meta name=\"calibre:series_index\" content=\"1\"/>"));

            // Published keeps only the date part of dc:date, and Year is its first four digits.
            Assert.Equal(("Foundation", "Isaac Asimov", "1951-05-01", "1951"), (m.Title, m.Author, m.Published, m.Year));
            Assert.Equal(("Foundation Trilogy", "1"), (m.Series, m.SeriesNum));
            Assert.Equal("book.epub", m.File);
            Assert.False(m.HasError);
        }

        [Fact]
        public void Epub_Fb2SequenceAndEmptyDate()
        {
            // The FB2 sequence content "name; number=N" has to be split into series and number.
            epubMeta m = eBookMetaExtractor.readePubMetaData(Epub(
                "<dc:title>Dune Messiah</dc:title><dc:creator>Frank Herbert</dc:creator><dc:date></dc:date>"
                + "<meta name=\"FB2.book-info.sequence\" content=\"Dune Chronicles; number=2\"/>"));

            Assert.Equal(("Dune Chronicles", "2"), (m.Series, m.SeriesNum));
            // An empty dc:date leaves both Published and Year empty.
            Assert.Equal(("Dune Messiah", "Frank Herbert", "", ""), (m.Title, m.Author, m.Published, m.Year));
        }

        [Fact]
        public void Epub_WithoutOpf_Throws()
        {
            string path = Epub("<dc:title>X</dc:title>", "content.xml");
            // Naming the entry content.xml instead of .opf makes the reader throw.
            Assert.Throws<InvalidOperationException>(() => eBookMetaExtractor.readePubMetaData(path));
        }

        [Fact]
        public void Mobi_ReadsExthRecords()
        {
            epubMeta m = eBookMetaExtractor.readAzw3HeaderMetaData(Mobi("MOBI",
                (100, "Ursula K. Le Guin"), (503, "The Dispossessed"), (106, "1974-05-01T00:00:00+00:00")));

            // EXTH type 100 becomes Author, 503 becomes Title and 106 the date, and EbookType
            // reads "azw3".
            Assert.Equal(("The Dispossessed", "Ursula K. Le Guin", "1974-05-01", "1974"), (m.Title, m.Author, m.Published, m.Year));
            Assert.Equal("azw3", m.EbookType);
            Assert.False(m.HasError);
        }

        [Fact]
        public void Mobi_BadFiles_SetError()
        {
            string small = Path.Combine(dir, "small.mobi");
            // Twenty zero bytes are too few to hold a PDB header.
            File.WriteAllBytes(small, new byte[20]);
            epubMeta m = eBookMetaExtractor.readAzw3HeaderMetaData(small);
            Assert.Equal("File too small to be a valid PDB/AZW3.", m.Error);
            Assert.True(m.HasError);

            m = eBookMetaExtractor.readAzw3HeaderMetaData(Mobi("BOOK", (503, "Ignored")));
            Assert.Equal("MOBI header not found at expected location.", m.Error);
            Assert.True(m.HasError);
            // When the MOBI marker is wrong, the EXTH title is not read and Title stays empty.
            Assert.Equal("", m.Title);
        }

        /// <summary>
        /// Both date forms carry a time-zone suffix, and only the date and year are checked.
        /// </summary>
        [Theory]
        [InlineData("D:20150301120000+01'00'", "2015-03-01", "2015")]
        [InlineData("D:20210704101500Z00'00'", "2021-07-04", "2021")]
        public void PdfFromCatalog_ReadsInfoDictionary(string date, string published, string year)
        {
            epubMeta m = eBookMetaExtractor.readPdfMetaFromCatalog(Pdf(
                "1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n"
                + "3 0 obj\n<< /Title (Roadside Picnic) /Author (Arkady Strugatsky) /CreationDate (" + date + ") >>\nendobj\n"
                + "trailer\n<< /Size 4 /Root 1 0 R /Info 3 0 R >>\n"));

            Assert.Equal(("Roadside Picnic", "Arkady Strugatsky", published, year), (m.Title, m.Author, m.Published, m.Year));
            Assert.False(m.HasError);
        }

        [Fact]
        public void PdfFromCatalog_WithoutInfo_ReadsXmp()
        {
            epubMeta m = eBookMetaExtractor.readPdfMetaFromCatalog(Pdf(XmpPdf));

            Assert.Equal(("Solaris", "Stanislaw Lem", "1961-06-01", "1961"), (m.Title, m.Author, m.Published, m.Year));
            Assert.False(m.HasError);
        }

        [Fact]
        public void PdfFromCatalog_NoMetadata_SetsError()
        {
            // A catalog with neither an /Info reference nor /Metadata yields the no-metadata
            // error.
            epubMeta m = eBookMetaExtractor.readPdfMetaFromCatalog(Pdf("1 0 obj\n<< /Pages 2 0 R >>\nendobj\n"));

            Assert.Equal("This file doesn't seem to have any metadata.", m.Error);
            Assert.True(m.HasError);
        }

        [Fact]
        public void PdfMetaData_ReadsLiteralAndUtf16HexStrings()
        {
            // The title is a literal string with no space after /Title. The author is a hex string
            // that starts with the FEFF mark, so it is read as UTF-16BE and gives "Jane".
            epubMeta m = eBookMetaExtractor.readPdfMetaData(Pdf(
                "3 0 obj\n<< /Title(Dune) /Author <FEFF004A0061006E0065> /CreationDate (D:20190102030405Z) >>\nendobj\n"
                + "trailer\n<< /Size 4 /Info 3 0 R >>\nstartxref\n0\n"));

            Assert.Equal(("Dune", "Jane", "2019-01-02", "2019"), (m.Title, m.Author, m.Published, m.Year));
            Assert.False(m.HasError);
        }

        [Fact]
        public void PdfCatalogMetadata_ReadsXmp()
        {
            epubMeta m = eBookMetaExtractor.readPdfCatalogMetadata(Pdf(XmpPdf));

            Assert.Equal(("Solaris", "Stanislaw Lem", "1961-06-01", "1961"), (m.Title, m.Author, m.Published, m.Year));
            Assert.False(m.HasError);
        }
    }
}
