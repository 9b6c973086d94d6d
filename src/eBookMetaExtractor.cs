using System;
using System.IO.Compression;
using System.IO;
using System.Xml;
using System.ComponentModel;

using System.Linq;
using System.Text;
using System.Data;




using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Globalization;


namespace ePub_Quick_Rename_Tool_WPF

{
    /// <summary>
    /// Static readers that fill an epubMeta from one e-book file. Each starts every text field at
    /// "" so callers can test for empty without null checks.
    /// </summary>
    public class eBookMetaExtractor

    {
        /// <summary>
        /// Reads the first .opf package in the ePub zip. Title, author and description join every
        /// matching element with a space. Series comes from calibre or FB2 meta tags. Zip or XML
        /// exceptions are not caught here and reach the caller, unlike the other readers, which put
        /// them in Error.
        /// </summary>
        public static epubMeta readePubMetaData(String filename)
        {
            epubMeta mymeta = new epubMeta { Author = "", Description = "", Title = "", Series = "", SeriesNum = "", Published = "", FileName = filename, File = Path.GetFileName(filename), Year = "", Error = "" };
            using (var filezip = ZipFile.OpenRead(filename))
            {

                // First() throws InvalidOperationException when no entry ends in ".opf", so the
                // null check below never sees null. The match is case-sensitive, so ".OPF" is not
                // found.
                ZipArchiveEntry metaentry = filezip.Entries.Where(item => item.Name.EndsWith(".opf")).First();


                if (metaentry != null)
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(metaentry.Open());
                    // Each value is prefixed with a space and the result is trimmed at the end.
                    // Two titles "A" and "B" become "A B".
                    foreach (XmlElement title in doc.DocumentElement.GetElementsByTagName("dc:title")) mymeta.Title += " " + title.InnerText.Trim();
                    foreach (XmlElement author in doc.DocumentElement.GetElementsByTagName("dc:creator")) mymeta.Author += " " + author.InnerText.Trim();
                    foreach (XmlElement description in doc.DocumentElement.GetElementsByTagName("dc:description")) mymeta.Description += " " + description.InnerText.Trim();
                    if (doc.DocumentElement.GetElementsByTagName("dc:date").Count > 0)
                    {
                        string p = doc.DocumentElement.GetElementsByTagName("dc:date")[0].InnerText.Trim();

                        // Keeps only the leading yyyy-MM-dd of an ISO date, so
                        // "2015-03-01T00:00:00Z" becomes "2015-03-01".
                        if (p.Length > 10) p = p.Substring(0, 10);


                        mymeta.Published = p;
                        // Dates shorter than 4 characters keep Published but leave Year empty.
                        if (p.Length >= 4) mymeta.Year = p.Substring(0, 4);
                    }

                    // This searches the whole document, not just DocumentElement. If several tags
                    // match, the last one read wins.
                    foreach (XmlElement it in doc.GetElementsByTagName("meta"))
                    {
                        if (it.HasAttribute("name") && it.Attributes["name"].Value == "calibre:series_index")
                        {
                            mymeta.SeriesNum = it.Attributes["content"].Value;
                        }

                        if (it.HasAttribute("name") && it.Attributes["name"].Value == "calibre:series")
                        {
                            mymeta.Series = it.Attributes["content"].Value;
                        }

                        // The expected content looks like "Name; number=3": the series is the text
                        // before ';' (or all of it) and the number is the text after '='. Without
                        // '=' the SeriesNum already set is kept.
                        if (it.HasAttribute("name") && it.Attributes["name"].Value == "FB2.book-info.sequence")
                        {
                            try
                            {
                                string s = it.Attributes["content"].Value;
                                if (s.Contains("=")) mymeta.SeriesNum = s.Substring(s.IndexOf("=") + 1);
                                mymeta.Series = s.Contains(";") ? s.Substring(0, s.IndexOf(";")) : s;

                                
                            }
                            catch (Exception)
                            {
                            }
                        }

                    }
                }
            }
            mymeta.Title = mymeta.Title.Trim();
            mymeta.Author = mymeta.Author.Trim();
            mymeta.Description = mymeta.Description.Trim();
            mymeta.SeriesNum = mymeta.SeriesNum.Trim();
            mymeta.Series = mymeta.Series.Trim();
            mymeta.EbookType = "ePub";
            return mymeta;
        }


/// <summary>
/// Reads a PDB/MOBI file: it takes record 0's offset from the PDB header, checks the "MOBI" marker
/// 16 bytes into record 0, and walks the EXTH records that follow the MOBI header. Any failure ends
/// the read with a message in Error and leaves the fields found so far in place.
/// </summary>
public static epubMeta readAzw3HeaderMetaData(string filename)
{
    var mymeta = new epubMeta
    {
        Author = "",
        Description = "",
        Title = "",
        Series = "",
        SeriesNum = "",
        Published = "",
        FileName = filename,
        File = Path.GetFileName(filename),
        Year = "",
        Error = "",
        EbookType = Path.GetExtension(filename).Replace(".", "")
    };

    try
    {
        using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
        using (BinaryReader br = new BinaryReader(fs))
        {
            // PDB name is at 0..32, but we don't need it here.
            // Number of records at offset 76 (2 bytes) – big endian.
            if (fs.Length < 78)
            {
                mymeta.Error = "File too small to be a valid PDB/AZW3.";
                return mymeta;
            }

            fs.Seek(76, SeekOrigin.Begin);
            // PDB header fields are big-endian, so the little-endian BinaryReader methods cannot
            // be used directly.
            ushort numRecords = ReadUInt16BE(br);
            if (numRecords == 0)
            {
                mymeta.Error = "No records found in PDB header.";
                return mymeta;
            }

            // First record offset at offset 78..81 (4 bytes, big endian)
            fs.Seek(78, SeekOrigin.Begin);
            uint offsetFirstRecord = ReadUInt32BE(br);
            if (offsetFirstRecord >= fs.Length)
            {
                mymeta.Error = "Invalid record offset.";
                return mymeta;
            }

            // MOBI header starts 16 bytes into record 0.
            long mobiHeaderStart = offsetFirstRecord + 16;
            // There must be room for the 4-byte "MOBI" marker plus the 4-byte header length that
            // follows it.
            if (mobiHeaderStart + 8 > fs.Length)
            {
                mymeta.Error = "MOBI header not found (file truncated).";
                return mymeta;
            }

            fs.Seek(mobiHeaderStart, SeekOrigin.Begin);
            string mobiIdentifier = ReadAscii(br, 4);
            if (mobiIdentifier != "MOBI")
            {
                // Some files may not have MOBI at this location, but typically AZW3 does.
                mymeta.Error = "MOBI header not found at expected location.";
                return mymeta;
            }

            uint headerLength = ReadUInt32BE(br);
            // The MOBI header length is counted from the start of the "MOBI" marker. A length of
            // 232 puts EXTH at mobiHeaderStart + 232.
            long exthStart = mobiHeaderStart + headerLength;

            if (exthStart + 8 > fs.Length)
            {
                mymeta.Error = "No EXTH header present (or file truncated).";
                return mymeta;
            }

            // Move to EXTH header
            fs.Seek(exthStart, SeekOrigin.Begin);
            string exthIdentifier = ReadAscii(br, 4);
            if (exthIdentifier != "EXTH")
            {
                mymeta.Error = "EXTH header not present.";
                return mymeta;
            }

            uint exthHeaderLength = ReadUInt32BE(br);
            uint recordCount = ReadUInt32BE(br);
            // The EXTH length covers its own 12-byte header, so the data ends at exthStart +
            // length.
            long exthDataEnd = exthStart + exthHeaderLength;

            if (exthDataEnd > fs.Length)
            {
                mymeta.Error = "EXTH header length exceeds file size.";
                return mymeta;
            }

            string publisher = "";
            // Read each EXTH record: each has 4 bytes type, 4 bytes length, then data
            for (uint i = 0; i < recordCount; i++)
            {
                // stop if we can't read at least 8 bytes for the record header
                if (fs.Position + 8 > exthDataEnd)
                {
                    break;
                }

                uint recordType = ReadUInt32BE(br);
                uint recordLength = ReadUInt32BE(br); // includes the 8-byte header
                // A length under 8 would wrap around in the unsigned subtraction. The range check
                // stops a bad record from reading past the EXTH block.
                if (recordLength < 8 || fs.Position + (recordLength - 8) > exthDataEnd)
                {
                    break;
                }

                byte[] data = br.ReadBytes((int)recordLength - 8);

                string value = DecodeExthString(data);
                if (string.IsNullOrEmpty(value)) continue;

                System.Diagnostics.Debug.WriteLine("recordType: " + recordType + "; value: " + value);


                // Each field keeps the first non-empty value, so later duplicate records do not
                // overwrite it. 108 is only used when 100 gave no author.
                switch (recordType)
                {
                    // Record types based on KDP/MOBI EXTH specs
                    // 100 = author, 103 = description, 104 = publisher, 106 = publishing date,
                    // 108 = contributor/author, 503 = title, 524 = language, etc.

                    case 100: // Author
                        if (string.IsNullOrEmpty(mymeta.Author)) mymeta.Author = value;
                        break;

                    case 101: // contributor / secondary creator
                        break;

                    case 103: // Description
                        if (string.IsNullOrEmpty(mymeta.Description)) mymeta.Description = value;
                        break;


                    case 104: // Publisher
                        // The publisher fills Description after the loop, only when no description
                        // record came at all.
                        if (string.IsNullOrEmpty(publisher)) publisher = value;
                        break;

                    case 105: // subject / publishing rights / etc
                        break;

                    case 106: // Publishing date
                        if (string.IsNullOrEmpty(mymeta.Published))
                        {
                            // Date is usually an ISO 8601 date string
                            if (value.Length > 10) value = value.Substring(0, 10);

                            mymeta.Published = value;
                            // Dates shorter than 4 characters keep Published but leave Year empty.
                            if (value.Length < 4) break;
                            try
                            {

                                mymeta.Year = value.Substring(0, 4);

                            }
                            catch { }
                        }
                        break;

                    case 108: // Contributor (author)
                        if (string.IsNullOrEmpty(mymeta.Author)) mymeta.Author = value;
                        break;

                    case 503: // Title
                        if (string.IsNullOrEmpty(mymeta.Title)) mymeta.Title = value;
                        break;

                    case 102: // publisher

                        break;

                    case 107: // imprint
                        break;

                        // other fields can be added here as needed
                }
            }
            if (string.IsNullOrEmpty(mymeta.Description)) mymeta.Description = publisher;
        }

        // Normalize whitespace/nulls
        mymeta.Title = mymeta.Title?.Trim() ?? "";
        mymeta.Author = mymeta.Author?.Trim() ?? "";
        mymeta.Description = mymeta.Description?.Trim() ?? "";
    }
    catch (Exception ex)
    {
        mymeta.Error = ex.Message;
    }

    return mymeta;
}

// Big-endian readers
private static ushort ReadUInt16BE(BinaryReader br)
{
    byte[] bytes = br.ReadBytes(2);
    if (bytes.Length < 2) throw new EndOfStreamException();
    Array.Reverse(bytes);
    return BitConverter.ToUInt16(bytes, 0);
}

private static uint ReadUInt32BE(BinaryReader br)
{
    byte[] bytes = br.ReadBytes(4);
    if (bytes.Length < 4) throw new EndOfStreamException();
    Array.Reverse(bytes);
    return BitConverter.ToUInt32(bytes, 0);
}

/// <summary>
/// A short read returns fewer characters, so a comparison against a 4-character marker simply
/// fails.
/// </summary>
private static string ReadAscii(BinaryReader br, int length)
{
    byte[] bytes = br.ReadBytes(length);
    return System.Text.Encoding.ASCII.GetString(bytes);
}

/// <summary>
/// Encoding.UTF8.GetString replaces invalid bytes instead of throwing, so the code page 1252 and
/// ASCII paths are normally never reached.
/// </summary>
private static string DecodeExthString(byte[] data)
{
    if (data == null || data.Length == 0) return "";

    // Try UTF-8 first, then Latin1 / ASCII
    try
    {
        string s = System.Text.Encoding.UTF8.GetString(data);
        // trim trailing nulls
        return s.Trim('\0').Trim();
    }
    catch { }

    try
    {
        string s = System.Text.Encoding.GetEncoding(1252).GetString(data);
        return s.Trim('\0').Trim();
    }
    catch { }

    // Fallback: crude byte-to-char conversion
    return System.Text.Encoding.ASCII.GetString(data).Trim('\0').Trim();
}

/// <summary>
/// Naive byte-pattern search from start. An empty pattern matches at start when start is within
/// 0..array.Length.
/// </summary>
private static int IndexOf(byte[] array, byte[] pattern, int start)
{
    if (array == null || pattern == null) return -1;
    if (pattern.Length == 0) return (start >= 0 && start <= array.Length) ? start : -1;

    for (int i = Math.Max(start, 0); i <= array.Length - pattern.Length; i++)
    {
        bool match = true;
        for (int j = 0; j < pattern.Length; j++)
        {
            if (array[i + j] != pattern[j])
            {
                match = false;
                break;
            }
        }
        if (match) return i;
    }
    return -1;
}


/// <summary>
/// Follows the last "trailer" to the /Info object reference and reads string values from that
/// object's first &lt;&lt; &gt;&gt; dictionary. Fields not found stay empty, and exceptions go into
/// Error.
/// </summary>
public static epubMeta readPdfMetaData(String filename)
{

    // Returns only metadata stored in the trailer Info dictionary (no XMP parsing).
    // Also extract any Title or Author found in the info dictionary

    var mymeta = new epubMeta
    {
        Author = "",
        Description = "",
        Title = "",
        Series = "",
        SeriesNum = "",
        Published = "",
        FileName = filename,
        File = Path.GetFileName(filename),
        Year = "",
        Error = "",
        EbookType = Path.GetExtension(filename).Replace(".", "")
    };

    try
    {
        byte[] fileBytes = File.ReadAllBytes(filename);
        // Code page 28591 (ISO-8859-1) maps each byte to one char, so string indexes equal byte
        // offsets and binary data survives the decode.
        string pdfStr = System.Text.Encoding.GetEncoding(28591).GetString(fileBytes);

        // Try to resolve Info object and extract strings from its dictionary.
        int infoRefPos = LastIndexOfIgnoreCase(pdfStr, "trailer");

        if (infoRefPos >= 0)
        {
            // Only the 2048 characters after "trailer" are searched.
            string trailerSegment = pdfStr.Substring(infoRefPos, Math.Min(2048, pdfStr.Length - infoRefPos));
            var infoRef = Regex.Match(trailerSegment, "/Info\\s+(\\d+)\\s+0\\s+R", RegexOptions.IgnoreCase);

            if (infoRef.Success)
            {
                string objNum = infoRef.Groups[1].Value;
                // \b keeps object 12 from matching inside "112 0 obj". The last occurrence in the
                // file is used, as incremental updates append the redefined object.
                var objMatch = Regex.Match(pdfStr, "\\b" + Regex.Escape(objNum) + "\\s+0\\s+obj\\b", RegexOptions.IgnoreCase | RegexOptions.RightToLeft);
                if (objMatch.Success)
                {
                    int dictEnd = IndexOfIgnoreCase(pdfStr, "endobj", objMatch.Index + objMatch.Length);
                    if (dictEnd > objMatch.Index + objMatch.Length)
                    {
                        // Limit dictionary segment to the object body only (avoid leaking into stream data)
                        string objSegment = pdfStr.Substring(objMatch.Index + objMatch.Length, dictEnd - (objMatch.Index + objMatch.Length));

                        // Prefer explicit dictionary markers if present
                        int dictStart = objSegment.IndexOf("<<", StringComparison.Ordinal);
                        int dictClose = objSegment.IndexOf(">>", StringComparison.Ordinal);
                        // Cuts at the first ">>", so a nested dictionary ends the segment early.
                        string dict = (dictStart >= 0 && dictClose > dictStart) ? objSegment.Substring(dictStart, dictClose - dictStart + 2) : objSegment;

                        // Get literal/hex strings for Title, Author, Subject, CreationDate, ModDate, Producer
                        string titleRaw = ExtractPdfNameValue(dict, "Title");
                        string authorRaw = ExtractPdfNameValue(dict, "Author");
                        string subjectRaw = ExtractPdfNameValue(dict, "Subject");
                        string createRaw = ExtractPdfNameValue(dict, "CreationDate");
                        string modRaw = ExtractPdfNameValue(dict, "ModDate");
                        string producerRaw = ExtractPdfNameValue(dict, "Producer");

                        if (!string.IsNullOrEmpty(titleRaw)) mymeta.Title = titleRaw;
                        if (!string.IsNullOrEmpty(authorRaw)) mymeta.Author = authorRaw;
                        if (!string.IsNullOrEmpty(subjectRaw) && string.IsNullOrEmpty(mymeta.Description)) mymeta.Description = subjectRaw;

                        // Try to parse CreationDate/ModDate into yyyy-MM-dd if present
                        string dateRaw = !string.IsNullOrEmpty(createRaw) ? createRaw : modRaw;
                        if (!string.IsNullOrEmpty(dateRaw))
                        {
                            // D:YYYYMMDDHHmmSS+HH'mm' or similar
                            var dm = System.Text.RegularExpressions.Regex.Match(dateRaw, @"D:?(?<y>\d{4})");
                            if (dm.Success)
                            {
                                mymeta.Published = ParseDate(dateRaw);
                                mymeta.Year = dm.Groups["y"].Value;
                            }
                            else
                            {
                                mymeta.Published = dateRaw;
                            }
                        }
                    }
                }
            }
        }

        // Finalize
        mymeta.Title = mymeta.Title?.Trim() ?? "";
        mymeta.Author = mymeta.Author?.Trim() ?? "";
        mymeta.Description = mymeta.Description?.Trim() ?? "";
        mymeta.Series = mymeta.Series?.Trim() ?? "";
        mymeta.SeriesNum = mymeta.SeriesNum?.Trim() ?? "";
    }
    catch (Exception ex)
    {
        mymeta.Error = ex.Message;
    }

    return mymeta;
}

/// <summary>
/// Returns yyyy-MM-dd for PDF dates such as "D:20150301120000+01'00'". The apostrophes are removed
/// so zzz can read "+0100"; other forms ("Z", "Z00'00'", no seconds) are read from the date part.
/// Anything it cannot parse is returned unchanged.
/// </summary>
private static string ParseDate(string strValue)
{
    // PDF date format: D:YYYYMMDDHHmmSS or D:YYYYMMDDHHmm or D:YYYY
    // Possibly with timezone like "+01'00'" appended
    DateTimeOffset myDate;

    if (strValue.StartsWith("D:"))
    {
        string dateStr = strValue.Replace("D:", "").Replace("'", "");
        try
        {
            // Try full format with seconds
            myDate = DateTimeOffset.ParseExact(dateStr, "yyyyMMddHHmmsszzz", System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (FormatException)
        {
            try
            {
                // Only the date is returned, so the time and zone after the first 8 digits are
                // not needed.
                myDate = DateTimeOffset.ParseExact(dateStr.Substring(0, 8), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                // Values shorter than a full date (D:YYYY, D:YYYYMM) are returned with the "D:"
                // prefix still present.
                return strValue; // Return as-is if parsing fails
            }
        }
        return myDate.ToString("yyyy-MM-dd");
    }
    
    // Try to parse non-PDF format dates
    if (DateTimeOffset.TryParse(strValue, out myDate))
    {
        return myDate.ToString("yyyy-MM-dd");
    }

    return strValue; // Return original value if parsing fails
}


/// <summary>
/// Reads Title and Author as literal strings from the last /Info object. If both are empty, it
/// falls back to the XMP stream referenced by the catalog's /Metadata. Later XMP objects with the
/// same number overwrite earlier values.
/// </summary>
public static epubMeta readPdfMetaFromCatalog(string filename)
{
            // In a PDF file, looks for the catalog (/Root) information which points to the metadata structure. Then parses that information to 
            // extract the author, title, description (if provided), and published date. Setting meta.Error with any errors/missing data.

            epubMeta mymeta = new epubMeta { Author = "", Description = "", Title = "", Series = "", SeriesNum = "", Published = "", FileName = filename, File = Path.GetFileName(filename), Year = "", Error = "", EbookType = Path.GetExtension(filename).Replace(".", "") };

    try
    {
        string s = File.ReadAllText(filename,System.Text.Encoding.GetEncoding(28591));

        int startInfo = s.IndexOf("/Info", StringComparison.OrdinalIgnoreCase);
        int startPosition, endPosition;

        // A position of 0 is treated as not found as well.
        if (startInfo > 0)
        {

                // The object number is the text between "/Info" and the next "0 R". "/Info 12 0 R"
                // gives "12".
                string strInfo = s.Substring(startInfo + 5, s.IndexOf("0 R", startInfo) - startInfo - 5).Trim();

                var infoMatch = Regex.Match(s, "\\b" + Regex.Escape(strInfo) + "\\s+0\\s+obj\\b", RegexOptions.IgnoreCase | RegexOptions.RightToLeft);
                startInfo = s.IndexOf("<<", infoMatch.Index, StringComparison.OrdinalIgnoreCase);
                // No plain Info object (e.g. one in an object stream) leaves the segment empty.
                string segment = !infoMatch.Success ? "" : s.Substring(startInfo, s.IndexOf(">>", startInfo, StringComparison.OrdinalIgnoreCase) - startInfo + 2);
                startInfo = segment.IndexOf("/Title (", StringComparison.OrdinalIgnoreCase);

                // Only the form "/Title (" with one space is found. Hex strings and nested
                // parentheses are not handled here.
                if (startInfo > 0)

                    mymeta.Title = segment.Substring(startInfo + 8, segment.IndexOf(")", startInfo) - startInfo - 8).Trim();

                startInfo = segment.IndexOf("/Author (", StringComparison.OrdinalIgnoreCase);
                if (startInfo > 0)

                    mymeta.Author = segment.Substring(startInfo + 9, segment.IndexOf(")", startInfo) - startInfo - 9).Trim();


                // Returning here skips the XMP search, even when only one of title or author was
                // found.
                if (mymeta.Author != "" || mymeta.Title != "")
                {
                    // Metadata found in info section, get date and return
                    startInfo = segment.IndexOf("/CreationDate (", StringComparison.OrdinalIgnoreCase);
                    if (startInfo > 0)
                    {
                        string tmpPDFDate = segment.Substring(startInfo + 15, segment.IndexOf(")", startInfo) - startInfo - 15).Trim();
                        mymeta.Published = ParseDate(tmpPDFDate);
                        try
                        { 
                            mymeta.Year = mymeta.Published.Substring(0, 4);
                        } catch { }
                    }
                    return mymeta;
                } // else continue processing
        }


        // Didn't find anything in the info section .. continue processing ...
        // String s is the PDF file contents. find /Type/Catalog

        startPosition = s.IndexOf("/Type/Catalog", StringComparison.OrdinalIgnoreCase);  // locate the start of the file catalog
        if (startPosition < 0)
            startPosition = s.IndexOf("/Type /Catalog", StringComparison.OrdinalIgnoreCase);  // locate the start of the file catalog
        if (startPosition < 0)
        {
            mymeta.Error = "This file doesn't seem to have any metadata.";
            return mymeta;
        }

        endPosition = startPosition;

        // Go to the start of the obj area

        while (startPosition > 0)
        {
            // Steps back to the nearest "obj". This can be the tail of an "endobj" from the
            // previous object.
            if (s.Substring(startPosition, 3) == "obj")
                break;
            startPosition--;
        }


        // Get to the end of the obj
        while (endPosition < (s.Length - 1))
        {
            if (s.Substring(endPosition, 6) == "endobj")
                break;
            endPosition++;
        }

        // Get the content of the obj area 
        var catalogcontent = s.Substring(startPosition, endPosition - startPosition + 2);

        System.Diagnostics.Debug.WriteLine("Catalog: " + catalogcontent);

        string strMetaIndex;
        try
        {
            startPosition = catalogcontent.IndexOf("/Metadata");
            // The offset of 10 skips "/Metadata" and one space, so "/Metadata 45 0 R" gives "45".
            strMetaIndex = catalogcontent.Substring(startPosition + 10, catalogcontent.IndexOf(" 0 R", startPosition) - startPosition - 10);
        }
        catch (Exception)
        {
            mymeta.Error = "The metadata for this file is incomplete or contains errors.";
            return mymeta;
        }


        
        System.Diagnostics.Debug.WriteLine("intMetaIndex: " + strMetaIndex);

        
        // Try to find the metadata object. Instead of searching the entire PDF with a Match multiple times,
        // Use RegEx to find all instances and scan the contents.
        foreach (Match m in System.Text.RegularExpressions.Regex.Matches(s, "\\b" + Regex.Escape(strMetaIndex) + "\\s+0\\s+obj\\b", RegexOptions.IgnoreCase))
        {
            // Find the metadata within the object, <x:xmpmeta ... </x:xmpmeta>
            startPosition = s.IndexOf("<x:xmpmeta", m.Index, StringComparison.OrdinalIgnoreCase);  // locate the start of the metadata contents
            if (startPosition < 0)
            {
                // did not find the xmpmeta marker
                continue;
            }

            // Find the ending point.
            string metacontent = s.Substring(startPosition, s.IndexOf("</x:xmpmeta>", startPosition, StringComparison.OrdinalIgnoreCase) - startPosition + "</x:xmpmeta>".Length);


            XmlDocument doc = new XmlDocument();
            // The text is cut at the first closing tag. Invalid XML throws and goes into Error.
            doc.LoadXml(metacontent);

            // get the title, if found, parse and store
            XmlNodeList titlenode = doc.GetElementsByTagName("dc:title");
            foreach (XmlNode node in titlenode)
            {
                string strTitle = node.InnerText.Trim();
                if (!string.IsNullOrWhiteSpace(strTitle))
                {
                    mymeta.Title = strTitle.Trim();
                    break;
                }

            }


            // get the author, if found, parse and store
            XmlNodeList authornode = doc.GetElementsByTagName("dc:creator");
            foreach (XmlNode node in authornode)
            {
                string strAuthor = node.InnerText.Trim();
                if (!string.IsNullOrWhiteSpace(strAuthor))
                {
                    mymeta.Author = strAuthor.Trim();
                    break;
                }
            }

            // Find the published date

            XmlNodeList datenode = doc.GetElementsByTagName("xmp:CreateDate");
            if (datenode.Count == 0) datenode = doc.GetElementsByTagName("pdf:CreationDate");

            if (datenode.Count > 0)
            {
                string pubdate = datenode[0].InnerText.Trim();

                mymeta.Published = ParseDate(pubdate);

                if (pubdate.Length >= 4)
                {
                    try
                    {
                        // Year comes from the raw XMP text, which starts with the year in ISO
                        // form, for example "2015-03-01T...".
                        mymeta.Year = pubdate.Substring(0, 4);
                    }
                    catch { }
                }
            }

            

        }

        // All done!
    }
    catch(Exception ex)
    {
        mymeta.Error = ex.Message;
        return mymeta;
    }

    return mymeta;
}

/// <summary>
/// Scans every /Type marker that has "Catalog" within 300 characters, resolves the enclosing object
/// and its /Metadata stream, and stops at the first XMP that gives a title or author. Unparsable
/// XMP moves on to the next marker.
/// </summary>
public static  epubMeta readPdfCatalogMetadata(string filename)
{
            // Parse the Root information and locates the Catalog / Metadata object, scanning for the metadata and extracting the title and author.
            epubMeta mymeta = new epubMeta { Author = "", Description = "", Title = "", Series = "", SeriesNum = "", Published = "", FileName = filename, File = Path.GetFileName(filename), Year = "", Error = "", EbookType = Path.GetExtension(filename).Replace(".", "") };

    try
    {
        // Read raw bytes and decode as single-byte encoding to preserve byte offsets
        byte[] rawBytes = File.ReadAllBytes(filename);
        string s = System.Text.Encoding.GetEncoding(28591).GetString(rawBytes);


        // Find candidate Catalog objects
        var objectMatches = Regex.Matches(s, @"(\d+)\s+0\s+obj", RegexOptions.IgnoreCase);

        // We'll iterate the /Type markers and resolve the nearest containing objects
        int pos = 0;
            bool foundMetadata = false;
            while (true)
            {
            int typePos = IndexOfIgnoreCase(s, "/Type", pos);
            if (typePos < 0) break;

            // Look for Catalog within a short range after the /Type marker
            int ctxEnd = Math.Min(s.Length, typePos + 300);
            string typeContext = s.Substring(typePos, ctxEnd - typePos);
            if (typeContext.IndexOf("Catalog", StringComparison.OrdinalIgnoreCase) < 0)
            {
                // Every continue moves past the current "/Type" so the scan always moves forward
                // and cannot repeat the same position.
                pos = typePos + 5;
                continue;
            }

            // find the most recent 'obj'
            Match cur = null;
            foreach (Match om in objectMatches)
            {
                if (om.Index < typePos) cur = om;
                else break;
            }
            if (cur == null)
            {
                pos = typePos + 5;
                continue;
            }

            // Determine the object segment
            int objStart = cur.Index;
            int objEnd = IndexOfIgnoreCase(s, "endobj", objStart);
            if (objEnd <= objStart)
            {
                pos = typePos + 5;
                continue;
            }

            string objSegment = s.Substring(objStart, objEnd - objStart + "endobj".Length);

            // Find /Metadata entry in this object
            Match metaRefMatch = Regex.Match(objSegment, @"/Metadata\s+(\d+)\s+0\s+R", RegexOptions.IgnoreCase);
            if (!metaRefMatch.Success)
            {
                // no metadata for this catalog object
                pos = typePos + 5;
                continue;
            }

            string metaObjNum = metaRefMatch.Groups[1].Value;
            // Locate the metadata object in entire file
            var metaObjMatch = Regex.Match(s, "\\b" + Regex.Escape(metaObjNum) + "\\s+0\\s+obj\\b", RegexOptions.IgnoreCase);
            if (!metaObjMatch.Success)
            {
                pos = typePos + 5;
                continue;
            }

            // Find metadata object segment
            int metaStart = metaObjMatch.Index;
            int metaEnd = IndexOfIgnoreCase(s, "endobj", metaStart);
            if (metaEnd <= metaStart)
            {
                pos = typePos + 5;
                continue;
            }

            string metaSegment = s.Substring(metaStart, metaEnd - metaStart);

            // most XMP is inside a stream, attempt to grab the stream region
            int streamPos = IndexOfIgnoreCase(metaSegment, "stream");
            int endstreamPos = IndexOfIgnoreCase(metaSegment, "endstream");

            string candidateXml = null;

            if (streamPos >= 0 && endstreamPos > streamPos)
            {
                // stream content starts after the 'stream' keyword; skip possible CRLF
                int dataStart = streamPos + "stream".Length;
                // skip optional whitespace/CR/LF
                while (dataStart < metaSegment.Length && (metaSegment[dataStart] == '\r' || metaSegment[dataStart] == '\n')) dataStart++;
                int len = endstreamPos - dataStart;
                if (len > 0)
                {
                    candidateXml = metaSegment.Substring(dataStart, len);
                }
            }
            else
            {
                // No stream; search for XMP packet within metadata segment: prefer explicit <?xml or <x:xmpmeta
                int xmlPos = IndexOfIgnoreCase(metaSegment, "<?xml");
                if (xmlPos < 0) xmlPos = IndexOfIgnoreCase(metaSegment, "<x:xmpmeta");
                if (xmlPos >= 0)
                {
                    int end = IndexOfIgnoreCase(metaSegment, "</x:xmpmeta>", xmlPos);
                    if (end >= 0)
                    {
                        end += "</x:xmpmeta>".Length;
                        candidateXml = metaSegment.Substring(xmlPos, end - xmlPos);
                    }
                    else
                    {
                        // fallback: take a reasonable chunk after xmlPos
                        int maxLen = Math.Min(1024 * 64, metaSegment.Length - xmlPos);
                        candidateXml = metaSegment.Substring(xmlPos, maxLen);
                    }
                }
            }

            if (!string.IsNullOrEmpty(candidateXml))
            {
                candidateXml = candidateXml.Trim(new char[] { '\0', '\r', '\n' });

                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(candidateXml);

                    // title
                    XmlNodeList titleNodes = doc.GetElementsByTagName("dc:title");
                    foreach (XmlElement tnode in titleNodes)
                    {
                        string t = ExtractXmlInnerText(tnode);
                        if (!string.IsNullOrWhiteSpace(t))
                        {
                            mymeta.Title = t.Trim();
                            break;
                        }
                    }

                    // author
                    XmlNodeList authorNodes = doc.GetElementsByTagName("dc:creator");
                    foreach (XmlElement anode in authorNodes)
                    {
                        string a = ExtractXmlInnerText(anode);
                        if (!string.IsNullOrWhiteSpace(a))
                        {
                            mymeta.Author = a.Trim();
                            break;
                        }
                    }

                    // Title or author counts as found. A date alone does not stop the scan.
                    foundMetadata = !string.IsNullOrEmpty(mymeta.Title) || !string.IsNullOrEmpty(mymeta.Author);
                    if (foundMetadata)
                    {
                        // published date
                        XmlNodeList dateNodes = doc.GetElementsByTagName("xmp:CreateDate");
                        if (dateNodes.Count == 0) dateNodes = doc.GetElementsByTagName("pdf:CreationDate");
                        if (dateNodes.Count > 0)
                        {
                            string pd = dateNodes[0].InnerText.Trim();
                            mymeta.Published = ParseDate(pd);
                            if (pd.Length >= 4)
                            {
                                try { mymeta.Year = pd.Substring(0, 4); } catch { }
                            }
                        }
                        break;
                    }
                }
                catch
                {
                    // not parsable XML - continue scanning
                }
            }

            // move to next type marker to continue scanning
            pos = typePos + 5;
        }

        if (!foundMetadata)
        {
            mymeta.Error = "Catalog or metadata package not found or metadata not readable.";
        }

        mymeta.Title = mymeta.Title?.Trim() ?? "";
        mymeta.Author = mymeta.Author?.Trim() ?? "";
    }
    catch (Exception ex)
    {
        mymeta.Error = ex.Message;
    }

    return mymeta;
}

// Helpers
private static int IndexOfIgnoreCase(string text, string value, int start = 0)
{
    return text.IndexOf(value, start, StringComparison.OrdinalIgnoreCase);
}

private static int LastIndexOfIgnoreCase(string text, string value)
{
    return text.LastIndexOf(value, StringComparison.OrdinalIgnoreCase);
}

/// <summary>
/// For rdf:Alt, rdf:Bag or rdf:Seq values, returns the first rdf:li regardless of its language.
/// </summary>
private static string ExtractXmlInnerText(XmlElement node)
{
    if (node == null) return "";
    // Some XMP uses rdf:Alt/rdf:li — try to pick the first li without language or the default one
    var liElements = node.GetElementsByTagName("rdf:li");
    if (liElements.Count > 0)
    {
        return liElements[0].InnerText;
    }
    return node.InnerText;
}

    /// <summary>
    /// Returns the value after the first "/name" found case-insensitively. "/Title" also matches
    /// "/TitleX", and a value inside a nested dictionary can be picked up.
    /// </summary>
    private static string ExtractPdfNameValue(string dict, string name)
    {
        // Find /Name and extract a literal string (...) or hex string <...> that follows.
        if (string.IsNullOrEmpty(dict) || string.IsNullOrEmpty(name)) return "";

        int startIdx = IndexOfIgnoreCase(dict, "/" + name);
        if (startIdx < 0) return "";

        // Move past the name token
        int pos = startIdx + name.Length + 1;

        // skip whitespace
        while (pos < dict.Length && Char.IsWhiteSpace(dict[pos])) pos++;
        if (pos >= dict.Length) return "";

        // Literal string
        if (dict[pos] == '(')
        {
            return ParsePdfLiteralString(dict, pos);
        }

        // Hex string
        if (dict[pos] == '<')
        {
            int end = dict.IndexOf('>', pos + 1);
            if (end > pos)
            {
                string hex = dict.Substring(pos + 1, end - pos - 1).Trim();
                // pad to even length
                if (hex.Length % 2 == 1) hex = "0" + hex;
                try
                {
                    byte[] bytes = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();

                    // Text strings in UTF-16BE typically start with BOM 0xFE 0xFF
                    if (bytes.Length >= 2 && bytes[0] == 0xFE && bytes[1] == 0xFF)
                    {
                        return System.Text.Encoding.BigEndianUnicode.GetString(bytes, 2, bytes.Length - 2).Trim('\0').Trim();
                    }

                    // Try UTF8 then fallback to Latin1
                    try
                    {
                        // UTF8.GetString does not throw on bad bytes, so the Latin-1 line below is
                        // normally never reached.
                        return System.Text.Encoding.UTF8.GetString(bytes).Trim('\0').Trim();
                    }
                    catch { }
                    return System.Text.Encoding.GetEncoding(28591).GetString(bytes).Trim('\0').Trim();
                }
                catch { return ""; }
            }
            return "";
        }

        // Barewords (e.g., /Producer /docreator) or numbers - return token up to delimiter
        int s = pos;
        while (pos < dict.Length && !Char.IsWhiteSpace(dict[pos]) && dict[pos] != '/' && dict[pos] != '>' && dict[pos] != ')') pos++;
        return dict.Substring(s, pos - s).Trim();
    }

    /// <summary>
    /// Balanced parentheses stay part of the string. "(a(b)c)" gives "a(b)c". The loop ends at
    /// depth 0 or at the end of the text.
    /// </summary>
    private static string ParsePdfLiteralString(string text, int openParenIndex)
    {
        // text[openParenIndex] should be '('
        if (openParenIndex < 0 || openParenIndex >= text.Length || text[openParenIndex] != '(') return "";

        StringBuilder sb = new StringBuilder();
        int depth = 0;
        int i = openParenIndex;
        for (; i < text.Length; i++)
        {
            char c = text[i];
            if (c == '(')
            {
                depth++;
                if (depth == 1) continue; // skip the opening paren itself
                sb.Append(c);
                continue;
            }

            if (c == ')')
            {
                depth--;
                if (depth == 0) break;
                sb.Append(c);
                continue;
            }

            if (c == '\\' && i + 1 < text.Length)
            {
                char n = text[i + 1];
                switch (n)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case '\\': sb.Append('\\'); break;
                    case '(': sb.Append('('); break;
                    case ')': sb.Append(')'); break;
                    default:
                        // octal escape or a literal char
                        if (n >= '0' && n <= '7')
                        {
                            // read up to 3 octal digits
                            int oct = 0;
                            int digits = 0;
                            int j = i + 1;
                            while (j < text.Length && digits < 3 && text[j] >= '0' && text[j] <= '7')
                            {
                                oct = oct * 8 + (text[j] - '0');
                                j++; digits++;
                            }
                            sb.Append((char)oct);
                            // Together with the i++ below, this advances past the backslash and
                            // all octal digits. "\101" appends 'A'.
                            i += digits - 1; // advance past the remaining octal digits
                        }
                        else
                        {
                            sb.Append(n);
                        }
                        break;
                }
                i++; // skip the escape char
                continue;
            }

            sb.Append(c);
        }

        return sb.ToString().Trim();
    }
}


}
