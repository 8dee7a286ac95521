/*
 * Assembles a PDF 1.3 file in memory in which each page shows one JPEG image stretched over the
 * whole page. The constructor writes the header and starts the cross-reference list. Every
 * AddImage call pre-renders that image's objects and records each object's byte offset.
 * GetFinalDocument runs EndDocument to append the catalog, page tree, xref table and trailer, then
 * copies every piece into one array. currentOffSet holds the byte position where the next piece
 * will start, so pieces must be emitted in exactly the order their lengths were added.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public class PdfDocument
{
    /// <summary>
    /// index is the object number of the image's page. preFormat is the image stream's dictionary
    /// up to 'stream'. postFormat holds, in order, the endstream text and the page, content, length
    /// and resources objects.
    /// </summary>
    private class PdfImage
    {
        public byte[] bytes;
        public int width;
        public int height;
        public int index;
        public byte[] preFormat;
        public List<byte[]> postFormat;
    }

    private const float PDF_DOTS_PER_INCH = 72f;
    private const float PDF_TOP_MARGIN = 0f;
    private const float PDF_LEFT_MARGIN = 0f;

    private List<PdfImage> images;
    private byte[] header;
    private List<byte[]> body;
    /// <summary>
    /// Holds one 20-byte entry per object number, in object-number order. Entry 0 is the free-list
    /// head, and entry 1 belongs to the page tree object.
    /// </summary>
    private List<byte[]> xref;
    private int pageWidth;
    private int pageHeight;
    private int currentOffSet;

    public PdfDocument(float pageWidth, float pageHeight, bool isForTesting = false)
    {
        // The unit in PDF is frequently point (72 points = 1 inch)
        images = new List<PdfImage>();
        xref = new List<byte[]>();
        // Converts inches to points with truncation: 8.5 by 11 gives 612 by 792.
        this.pageWidth = (int)(pageWidth * PDF_DOTS_PER_INCH);
        this.pageHeight = (int)(pageHeight * PDF_DOTS_PER_INCH);
        currentOffSet = 0;
        // Entry 0 is the free-list head with generation 65535, as the PDF xref format requires.
        xref.Add(GetBytes(string.Format(CultureInfo.InvariantCulture, "{0:D10} 65535 f\r\n", currentOffSet)));
        // Object 1 is the page tree, whose offset is only known after all images are added;
        // EndDocument fills this slot.
        xref.Add(null); // placeholder for the pages object
        if(isForTesting)
        {
            header = GetBytes(String.Format(CultureInfo.InvariantCulture, "%PDF-1.3\r\n%aJpeg2PDF Engine By: XY [author@mail.example]a\r\n"));
        }
        else
        {
            header = GetBytes(String.Format(CultureInfo.InvariantCulture, "%PDF-1.3\r\n"));
        }
        currentOffSet += header.Length;
    }

    /// <summary>
    /// Uses five consecutive object numbers starting at N = xref.Count: N is the image, N+1 the
    /// page, N+2 the content stream, N+3 its length and N+4 the resources. The first image after
    /// construction gets 2 to 6, and the next gets 7 to 11. The bytes are copied and embedded
    /// unchanged under DCTDecode, so they must be JPEG data. The method returns true on every path.
    /// </summary>
    public bool AddImage(int imageWidth, int imageHeight, byte[] imageBytes, bool isColor)
    {
        PdfImage img = new PdfImage();
        img.width = imageWidth;
        img.height = imageHeight;
        img.bytes = new byte[imageBytes.Length];
        Array.Copy(imageBytes, img.bytes, imageBytes.Length);
        int catalog = xref.Count;

        img.preFormat = GetBytes(
            string.Format(CultureInfo.InvariantCulture,
                "\r\n{0} 0 obj\r\n<</Type/XObject/Subtype/Image/Filter/DCTDecode/BitsPerComponent 8/ColorSpace/{1}/Width {2}/Height {3}/Length {4}>>\r\nstream\r\n",
                xref.Count, isColor ? "DeviceRGB" : "DeviceGray", img.width, img.height, img.bytes.Length));

        // The object begins after the line break that opens preFormat.
        xref.Add(GetBytes(string.Format(CultureInfo.InvariantCulture, "{0:D10} 00000 n\r\n", currentOffSet + 2)));
        currentOffSet += img.preFormat.Length;
        currentOffSet += img.bytes.Length;

        img.postFormat = new List<byte[]>();
        byte[] temp = GetBytes(string.Format(CultureInfo.InvariantCulture, "\r\nendstream\r\nendobj\r\n"));
        currentOffSet += temp.Length;
        img.postFormat.Add(temp);

        img.index = xref.Count;
        // The page refers back to the page tree (1 0 R) and forward to its content (N+2) and
        // resources (N+4), which are written next.
        temp = GetBytes(string.Format(CultureInfo.InvariantCulture, "{0} 0 obj\r\n<</Type/Page/Parent 1 0 R/MediaBox[0 0 {1} {2}]/Contents {3} 0 R/Resources {4} 0 R>>\r\nendobj\r\n", xref.Count, pageWidth, pageHeight, xref.Count + 1, xref.Count + 3));
        xref.Add(GetBytes(String.Format(CultureInfo.InvariantCulture, "{0:D10} 00000 n\r\n", currentOffSet)));
        currentOffSet += temp.Length;
        img.postFormat.Add(temp);
        // The content translates by the margins, then scales the unit image square to the page
        // size, so the image fills the page whatever its pixel size. /I{k} uses the image's
        // position in images, for example /I0 for the first image.
        string content = string.Format(CultureInfo.InvariantCulture, "q\r\n1 0 0 1 {0:0.00} {1:0.00} cm\r\n{2:0.00} 0 0 {3:0.00} 0 0 cm\r\n/I{4} Do\r\nQ\r\n", PDF_LEFT_MARGIN, PDF_TOP_MARGIN, pageWidth - PDF_LEFT_MARGIN, pageHeight - PDF_TOP_MARGIN, images.Count);
        temp = GetBytes(String.Format(CultureInfo.InvariantCulture, "{0} 0 obj\r\n<</Length {1} 0 R>>stream\r\n{2}endstream\r\nendobj\r\n", xref.Count, xref.Count + 1, content));
        xref.Add(GetBytes(String.Format(CultureInfo.InvariantCulture, "{0:D10} 00000 n\r\n", currentOffSet)));
        currentOffSet += temp.Length;
        img.postFormat.Add(temp);
        // The content stream's /Length is an indirect object holding content.Length. That equals
        // the stream's byte count because GetBytes writes one byte per character.
        temp = GetBytes(String.Format(CultureInfo.InvariantCulture, "{0} 0 obj\r\n{1}\r\nendobj\r\n", xref.Count, content.Length));
        xref.Add(GetBytes(String.Format(CultureInfo.InvariantCulture, "{0:D10} 00000 n\r\n", currentOffSet)));
        currentOffSet += temp.Length;
        img.postFormat.Add(temp);
        // Resources map the name /I{k} to object N, the image written by this same call.
        temp = GetBytes(String.Format(CultureInfo.InvariantCulture, "{0} 0 obj\r\n<</ProcSet[/PDF/{1}]/XObject<</I{2} {3} 0 R>>>>\r\nendobj\r\n", xref.Count, isColor ? "ImageC" : "ImageB", images.Count, catalog));
        xref.Add(GetBytes(String.Format(CultureInfo.InvariantCulture, "{0:D10} 00000 n\r\n", currentOffSet)));
        currentOffSet += temp.Length;
        img.postFormat.Add(temp);
        images.Add(img);
        return true;
    }

    /// <summary>
    /// Call this after the last AddImage, since EndDocument builds the tail from the images present
    /// at that moment. The copy order (header, then each image's preFormat, bytes and postFormat,
    /// then body) repeats the order in which offsets were counted. EndDocument's returned total
    /// sizes the array exactly.
    /// </summary>
    public byte[] GetFinalDocument()
    {
        int eof = EndDocument();
        byte[] bytes = new byte[eof];
        int index = 0;
        Array.Copy(header, 0, bytes, index, header.Length);
        index += header.Length;
        int count = images.Count;
        for(int i = 0; i < count; i++)
        {
            PdfImage img = images[i];
            Array.Copy(img.preFormat, 0, bytes, index, img.preFormat.Length);
            index += img.preFormat.Length;
            Array.Copy(img.bytes, 0, bytes, index, img.bytes.Length);
            index += img.bytes.Length;
            foreach(byte[] bs in img.postFormat)
            {
                Array.Copy(bs, 0, bytes, index, bs.Length);
                index += bs.Length;
            }
        }

        foreach(byte[] bs in body)
        {
            Array.Copy(bs, 0, bytes, index, bs.Length);
            index += bs.Length;
        }

        return bytes;
    }

    private int EndDocument()
    {
        body = new List<byte[]>();
        // The catalog takes the next object number, for example 12 after two images. It is the
        // last xref entry, which is why the trailer's Root is xref.Count - 1.
        byte[] temp = GetBytes(String.Format(CultureInfo.InvariantCulture, "{0} 0 obj\r\n<</Type/Catalog/Pages 1 0 R>>\r\nendobj\r\n", xref.Count));
        xref.Add(GetBytes(String.Format(CultureInfo.InvariantCulture, "{0:D10} 00000 n\r\n", currentOffSet)));
        currentOffSet += temp.Length;
        body.Add(temp);
        // The page tree is written right after the catalog, so its offset is the current one; this
        // replaces the null placeholder.
        xref[1] = GetBytes(String.Format(CultureInfo.InvariantCulture, "{0:D10} 00000 n\r\n", currentOffSet));
        System.Text.StringBuilder sbKids = new System.Text.StringBuilder();
        int imagesCount = images.Count;
        for(int i = 0; i < imagesCount; i++)
        {
            PdfImage img = images[i];
            // Kids lists each page's object number, space-separated: with two images it reads "3 0
            // R 8 0 R".
            sbKids.Append(string.Format(CultureInfo.InvariantCulture, "{0} 0 R", img.index));
            if(i < imagesCount - 1)
            {
                sbKids.Append(" ");
            }
        }
        string kids = sbKids.ToString();
        temp = GetBytes(String.Format(CultureInfo.InvariantCulture, "1 0 obj\r\n<</Type /Pages /Kids [{0}] /Count {1}>>\r\nendobj\r\n", kids, imagesCount));
        currentOffSet += temp.Length;
        body.Add(temp);
        // start is the offset where the 'xref' keyword begins; the startxref line below points
        // there.
        int start = currentOffSet;
        temp = GetBytes(String.Format(CultureInfo.InvariantCulture, "xref\r\n0 {0}\r\n", xref.Count));
        currentOffSet += temp.Length;
        body.Add(temp);
        for(int i = 0; i < xref.Count; i++)
        {
            temp = xref[i];
            currentOffSet += temp.Length;
            body.Add(temp);
        }
        temp = GetBytes(String.Format(CultureInfo.InvariantCulture, "trailer\r\n<</Root {0} 0 R /Size {1}>>\r\n", xref.Count - 1, xref.Count));
        currentOffSet += temp.Length;
        body.Add(temp);
        temp = GetBytes(String.Format(CultureInfo.InvariantCulture, "startxref\r\n{0}\r\n%%EOF\r\n", start));
        currentOffSet += temp.Length;
        body.Add(temp);

        return currentOffSet;
    }

    // the code points for chars 0~255 in C# is the same with Unicode.
    private static byte[] GetBytes(string str)
    {
        // Converts each character to one byte, so every byte count used in the offset arithmetic
        // equals a string length.
        int len = str.Length;
        byte[] bytes = new byte[len];
        for(int i = 0; i < len; ++i)
        {
            bytes[i] = (byte)str[i];
        }
        return bytes;
    }
}
