// A stand-in for PdfLexer, which NuGet does not serve: only the members pdfCommandUtility2 calls,
// handing the reading, the word boxes and the writing on to PdfPig, and the images to ImageSharp.
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Tokens;
using UglyToad.PdfPig.Util;
using UglyToad.PdfPig.Writer;
using PigDocument = UglyToad.PdfPig.PdfDocument;
using PigPage = UglyToad.PdfPig.Content.Page;

namespace PdfLexer
{
    public static class CMaps
    {
        // PdfPig carries the predefined CMaps itself: there is nothing to register.
        public static void AddKnownPdfCMaps() { }
    }

    public sealed class ParsingContext { }
}

namespace PdfLexer.DOM
{
    public sealed class PdfDocument : IDisposable
    {
        private readonly PigDocument? source;

        private PdfDocument(PigDocument? source)
        {
            this.source = source;
            if (source != null)
            {
                Pages.AddRange(source.GetPages().Select(page => new PdfPage(source, page)));
            }
        }

        public static PdfDocument Open(Stream stream) => new(PigDocument.Open(stream));

        public static PdfDocument Create() => new(null);

        public List<PdfPage> Pages { get; } = new();

        public ParsingContext Context { get; } = new();

        public void SaveTo(string path)
        {
            using var builder = new PdfDocumentBuilder();
            foreach (var page in Pages)
            {
                var pageBuilder = builder.AddPage(page.Document, page.Source.Number);
                foreach (var (image, place) in page.Images)
                {
                    pageBuilder.AddPng(image.Png, place);
                }
            }

            // The Info entries as they were: PdfPig writes each character of a name as one byte, so a key goes as its UTF-8 bytes.
            var entries = source?.Information.DocumentInformationDictionary?.Data ?? new Dictionary<string, IToken>();
            var info = builder.DocumentInformation;
            info.Producer = null!;
            builder.IncludeDocumentInformation = entries.Count > 0;
            foreach (var (key, token) in entries)
            {
                var value = token switch { StringToken s => s.Data, HexToken h => h.Data, NameToken n => n.Data, NumericToken n => n.Data.ToString(), _ => null };
                if (value == null)
                {
                    continue;
                }
                switch (key)
                {
                    case "Title": info.Title = value; break;
                    case "Author": info.Author = value; break;
                    case "Subject": info.Subject = value; break;
                    case "Keywords": info.Keywords = value; break;
                    case "Creator": info.Creator = value; break;
                    case "Producer": info.Producer = value; break;
                    case "CreationDate": info.CreationDate = value; break;
                    case "ModDate": info.ModifiedDate = value; break;
                    default: info.CustomMetadata[System.Text.Encoding.Latin1.GetString(System.Text.Encoding.UTF8.GetBytes(key))] = value; break;
                }
            }
            System.IO.File.WriteAllBytes(path, builder.Build());
        }

        public void Dispose() => source?.Dispose();
    }

    public sealed class PdfPage
    {
        internal PdfPage(PigDocument document, PigPage source) => (Document, Source) = (document, source);

        internal PigDocument Document { get; }

        internal PigPage Source { get; }

        internal List<(XObjImage Image, PdfRectangle Place)> Images { get; } = new();

        public PdfRect MediaBox => new(Source.MediaBox.Bounds);

        public PdfRect CropBox => new(Source.CropBox.Bounds);

        // Not inheritable; where the page does not set one it is the crop box.
        public PdfRect ArtBox => Box("ArtBox");

        public PdfRect BleedBox => Box("BleedBox");

        public PdfRect TrimBox => Box("TrimBox");

        public int Rotate => Source.Rotation.Value;

        public PdfLexer.Writing.PageWriter GetWriter(PdfLexer.Writing.PageWriteMode mode) => new(this);

        private PdfRect Box(string name)
        {
            if (Source.Dictionary.TryGet<ArrayToken>(NameToken.Create(name), out var array) && array.Data.Count == 4 && array.Data.All(item => item is NumericToken))
            {
                var values = array.Data.Cast<NumericToken>().Select(item => item.Double).ToArray();
                return new(new PdfRectangle(values[0], values[1], values[2], values[3]));
            }
            return CropBox;
        }
    }

    public sealed class PdfRect
    {
        internal PdfRect(PdfRectangle rectangle) => (LLx, LLy, Width, Height) = (rectangle.Left, rectangle.Bottom, rectangle.Width, rectangle.Height);

        public double LLx { get; }

        public double LLy { get; }

        public double Width { get; }

        public double Height { get; }
    }

    public sealed class XObjImage
    {
        internal XObjImage(byte[] png, int width, int height) => (Png, Width, Height) = (png, width, height);

        internal byte[] Png { get; }

        public int Width { get; }

        public int Height { get; }
    }
}

namespace PdfLexer.Content
{
    using PdfLexer.DOM;
    using UglyToad.PdfPig.Content;

    public sealed class SimpleWordReader
    {
        private readonly IEnumerator<Word> words;

        public SimpleWordReader(ParsingContext context, PdfPage page, IWordExtractor? wordExtractor) =>
            words = page.Source.GetWords(wordExtractor ?? DefaultWordExtractor.Instance).GetEnumerator();

        public bool Advance() => words.MoveNext();

        public string CurrentWord => words.Current.Text;

        public (float llx, float lly, float urx, float ury) GetWordBoundingBox()
        {
            var box = words.Current.BoundingBox;
            return ((float)box.Left, (float)box.Bottom, (float)box.Right, (float)box.Top);
        }
    }
}

namespace PdfLexer.Images
{
    using PdfLexer.DOM;

    public static class PdfImageExtensions
    {
        public static XObjImage CreatePdfImage(this Image<Rgba32> image)
        {
            using var png = new MemoryStream();
            image.SaveAsPng(png);
            return new XObjImage(png.ToArray(), image.Width, image.Height);
        }
    }
}

namespace PdfLexer.Writing
{
    using PdfLexer.DOM;

    public enum PageWriteMode
    {
        Append,
    }

    public sealed class PageWriter : IDisposable
    {
        private readonly PdfPage page;

        internal PageWriter(PdfPage page) => this.page = page;

        // Drawn when the document is saved, on top of what the page holds.
        public void Image(XObjImage image, float x, float y, float width, float height) =>
            page.Images.Add((image, new PdfRectangle(x, y, x + width, y + height)));

        public void Dispose() { }
    }
}
