/*
 * Helpers that drive the built program as a child process and check what it produces. Tests build
 * input PDFs with PdfPig through MakePdf, or by hand in MakeKangxiPdf. They run the program in a
 * chosen working folder, with an optional TMPDIR. They then read results back as page text through
 * PdfPig, or as Info entries through the external qpdf tool.
 */
using System.Diagnostics;
using System.Text;
using System.Text.Json.Nodes;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace pdfCommandUtility2.Tests;

// Runs the built program as a user would, on PDFs made here, and reads back what it writes.
internal static class Tool
{
    /// <summary>
    /// The program is expected to sit beside the test assembly in the build output folder.
    /// </summary>
    public static readonly string Program = Path.Combine(AppContext.BaseDirectory, "pdfCommandUtility2");

    public static readonly Encoding ShiftJis;

    static Tool()
    {
        // On .NET, code-page encodings such as Shift_JIS are only available after this provider is
        // registered.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        ShiftJis = Encoding.GetEncoding("Shift_JIS");
    }

    public static string NewFolder() => Directory.CreateTempSubdirectory("pcu2-").FullName;

    /// <summary>
    /// With a null temporary folder, the child inherits the test's own environment unchanged.
    /// </summary>
    public static (int ExitCode, string Output) Run(string folder, params string[] args) => RunProgram(Program, folder, null, args);

    public static (int ExitCode, string Output) RunProgram(string program, string folder, string? temporaryFolder, params string[] args)
    {
        var psi = new ProcessStartInfo(program) { WorkingDirectory = folder, RedirectStandardOutput = true, UseShellExecute = false };
        foreach (var arg in args)
        {
            psi.ArgumentList.Add(arg);
        }
        if (temporaryFolder != null)
        {
            // On Unix, .NET's Path.GetTempPath reads TMPDIR, so the child's temporary files land
            // in this folder.
            psi.Environment["TMPDIR"] = temporaryFolder;
        }
        using var process = Process.Start(psi)!;
        // Standard output is read to the end before waiting, so a full pipe cannot block the
        // child.
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output);
    }

    // One A4 page per text, its lines 20 points apart from the top, in Helvetica.
    public static string MakePdf(string path, params string[] pages) => MakePdf(path, true, pages);

    public static string MakePdf(string path, bool withInfo, params string[] pages)
    {
        // withInfo set to false leaves out the document information dictionary.
        var builder = new PdfDocumentBuilder { IncludeDocumentInformation = withInfo };
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        foreach (var text in pages)
        {
            var page = builder.AddPage(PageSize.A4);
            var y = 800.0;
            foreach (var line in text.Split('\n'))
            {
                page.AddText(line, 12, new PdfPoint(72, y), font);
                // Lines step down the page, so a third line sits at y = 760.
                y -= 20;
            }
        }
        File.WriteAllBytes(path, builder.Build());
        return path;
    }

    // One page whose font maps the code 'A' to the Kangxi radical U+2F00 through its /ToUnicode CMap.
    public static string MakeKangxiPdf(string path)
    {
        // /Length counts characters, which equals bytes because the file is written as ASCII.
        string stream(string data) => $"<< /Length {data.Length} >>\nstream\n{data}\nendstream";
        var objects = new[]
        {
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
            "<< /Type /Font /Subtype /Type1 /BaseFont /KangxiTest /FirstChar 65 /LastChar 65 /Widths [600] /FontDescriptor 6 0 R /ToUnicode 7 0 R >>",
            stream("BT /F1 12 Tf 72 800 Td (A) Tj ET"),
            "<< /Type /FontDescriptor /FontName /KangxiTest /Flags 32 /FontBBox [0 0 600 700] /ItalicAngle 0 /Ascent 700 /Descent 0 /CapHeight 700 /StemV 80 >>",
            stream("/CIDInit /ProcSet findresource begin 12 dict begin begincmap /CMapName /KangxiTest def 1 begincodespacerange <00> <FF> endcodespacerange 1 beginbfchar <41> <2F00> endbfchar endcmap CMapName currentdict /CMap defineresource pop end end"),
        };
        var pdf = new StringBuilder("%PDF-1.7\n");
        var offsets = new List<int>();
        // Objects are numbered from 1 in array order, which the "n 0 R" references above rely on.
        foreach (var (index, body) in objects.Select((body, index) => (index, body)))
        {
            // The offset is taken before the object is appended, so it points at its "n 0 obj"
            // line.
            offsets.Add(pdf.Length);
            pdf.Append($"{index + 1} 0 obj\n{body}\nendobj\n");
        }
        var xref = pdf.Length;
        // Entry 0 is the required free head of the cross-reference table.
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        // Each entry is padded to ten digits, so offset 9 becomes 0000000009, keeping entries at
        // fixed width.
        offsets.ForEach(offset => pdf.Append($"{offset:D10} 00000 n \n"));
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        File.WriteAllText(path, pdf.ToString(), Encoding.ASCII);
        return path;
    }

    // The words of each page, joined by spaces.
    public static string[] PageTexts(string path)
    {
        using var document = UglyToad.PdfPig.PdfDocument.Open(path);
        return document.GetPages().Select(page => string.Join(" ", page.GetWords().Select(word => word.Text))).ToArray();
    }

    // The Info dictionary as qpdf's JSON shows it, values without their "u:" type.
    public static Dictionary<string, string> Info(string path)
    {
        var psi = new ProcessStartInfo("qpdf") { RedirectStandardOutput = true, UseShellExecute = false };
        foreach (var arg in new[] { "--json-output", path, "-" })
        {
            psi.ArgumentList.Add(arg);
        }
        using var process = Process.Start(psi)!;
        // In qpdf's JSON output, the second element of the "qpdf" array holds the objects by key.
        var objects = JsonNode.Parse(process.StandardOutput.ReadToEnd())!["qpdf"]![1]!;
        process.WaitForExit();
        // /Info is a reference string such as "3 0 R", and its object is found under "obj:3 0 R".
        var reference = (string?)objects["trailer"]!["value"]!["/Info"];
        var info = new Dictionary<string, string>();
        if (reference != null)
        {
            foreach (var (key, value) in objects["obj:" + reference]!["value"]!.AsObject())
            {
                // The key loses its leading slash, and the value loses the two-character "u:"
                // prefix.
                info[key.TrimStart('/')] = ((string)value!).Substring(2);
            }
        }
        return info;
    }
}
