/*
 * Command-line tool that opens one PDF and, depending on its switches, edits the document
 * information entries through an external qpdf executable, extracts page text and word positions
 * into text or user data files, draws images onto pages, splits the file into parts, merges it
 * into another PDF and deletes pages. Main parses and checks every switch first, and each failure
 * goes through Result, which sets the exit code and writes code and message to the optional result
 * file. It then optionally normalizes the file with qpdf, rewrites the Info dictionary through
 * qpdf's JSON update, and opens the result with PdfLexer. On that single in-memory document it
 * runs extraction, image drawing, splitting, bundling and page removal in that order. Changed
 * output goes to temporary files that are copied over the real targets only at the end, and the
 * finally block relaunches the same executable in a mode that waits and then deletes every
 * recorded temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using PdfLexer;
using PdfLexer.Content;
using PdfLexer.DOM;
using PdfLexer.Images;
using PdfLexer.Writing;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using System.Diagnostics;

namespace pdfCommandUtility2
{
    /// <summary>
    /// All state outside Main's locals lives in static members: switch names, timing constants, the
    /// table of standard Info keys, the Kangxi mapping table and mResultFileName, which Result
    /// reads on every call.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Runs as one long method whose local functions (extractText, normalizePdf, the
        /// custom-property helpers and others) capture its locals, so they see values such as
        /// outputUserDataFileName, qpdfModuleFileName and the property dictionaries as they stand
        /// at the moment of the call. Every early exit is a Result call followed by return, and the
        /// finally block still runs after each of them.
        /// </summary>
        static void Main(string[] args)
        {
            // Set from the -debug switch; every log write below is guarded by debug together with
            // a non-null debugLog.
            var debug = false;
            Library.IO.Log? debugLog = null;
            // Collects every temporary file made during the run, including those made inside
            // normalizePdf; the finally block hands this list to a child process for deletion, so
            // a new temporary file must be added here to be cleaned up.
            var removeTempFileNames = new List<string>();

            // Copy of the input path kept outside the try block so the catch block can name the
            // file in the timeout message; it stays empty if the failure comes before the -pf
            // check passes.
            var pdfFileNameForLog = string.Empty;

            try
            {
                //--------------------------------
                // 初期化
                //--------------------------------
                Environment.ExitCode = 0;
                // Registers the code-page encodings so Encoding.GetEncoding("Shift_JIS"), used for
                // every text output and for the result file, is available; without it those calls
                // throw.
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                // Loads PdfLexer's known CMaps before any document is opened, so text extraction
                // can use them.
                PdfLexer.CMaps.AddKnownPdfCMaps();

                // バージョン取得
                var assembly = Assembly.GetExecutingAssembly();
                // The assembly version is only printed in the help and exit-code banners.
                var version = assembly.GetName().Version;

                //--------------------------------
                // 引数解析
                //--------------------------------
                //
                //  -pf     PDFファイル名
                //  -acp    カスタムプロパティ
                //  -rcp    カスタムプロパティ
                //  -ocp    カスタムプロパティファイル
                //  -tef    テキスト抽出ファイル名
                //  -tep    テキスト抽出ページ
                //  -tem    テキスト抽出モード
                //  -tea    テキスト抽出範囲
                //  -teat   テキスト抽出範囲
                //  -pntm   ページ分割テキスト
                //  -pncb   ページ分割コントロールブレイク
                //  -pnap   全ページ分割ページ
                //  -pnp    ページ分割ページ
                //  -pnf    ページ分割PDFファイル名
                //  -nmlz   正規化
                //  -bpf    束ねPDFファイル名
                //  -bp     束ね位置   先頭→head、末尾→tail
                //  -rp     削除ページ
                // -kangxitocjk 康煕部首からCJK統合漢字への変換
                //  -z      結果ファイル名
                //  -ec     終了コード
                //  -debug
                //
                var switchInfo = new Dictionary<string, int>()
                {
                    { Program.SWITCH_NORMALIZATION, 0 },
                    { Program.SWITCH_PDF_FILENAME, 1 },
                    { Program.SWITCH_ADD_CUSTOM_PROPERTY, int.MaxValue },
                    { Program.SWITCH_REMOVE_CUSTOM_PROPERTY, int.MaxValue },
                    { Program.SWITCH_OUTPUT_CUSTOM_PROPERTY, int.MaxValue },
                    { Program.SWITCH_TEXT_EXTRACTION_FILENAME, int.MaxValue },
                    { Program.SWITCH_TEXT_EXTRACTION_PAGE_NO, int.MaxValue },
                    { Program.SWITCH_TEXT_EXTRACTION_MODE, int.MaxValue},
                    { Program.SWITCH_TEXT_EXTRACTION_AREA, int.MaxValue },
                    { Program.SWITCH_TEXT_EXTRACTION_AREA_TOLERANCE, int.MaxValue },
                    { Program.SWITCH_OUTPUT_USER_DATA_FILENAME, 1 },
                    { Program.SWITCH_USER_DATA_FORMAT_TYPE, 1 },
                    { Program.SWITCH_ADD_IMAGE, int.MaxValue},
                    { Program.SWITCH_PAGINATION_BASE_FILENAME, 1 },
                    { Program.SWITCH_PAGINATION_PAGE_NO, int.MaxValue },
                    { Program.SWITCH_PAGINATION_TEXT_MATCHING, 1 },
                    { Program.SWITCH_PAGINATION_CONTROL_BREAK, int.MaxValue },
                    { Program.SWITCH_PAGINATION_ALL_PAGES, int.MaxValue },
                    { Program.SWITCH_BUNDLE_PDF_FILENAME, 1 },
                    { Program.SWITCH_BUNDLE_POSITION, 1 },
                    { Program.SWITCH_REMOVE_PAGE_NO, int.MaxValue },
                    { Program.SWITCH_KANGXI_TO_CJK, 1 },
                    { Program.SWITCH_REMOVE_TEMPORARY_FILENAME_LIST_FILENAME, int.MaxValue },
                    { Program.SWITCH_REMOVE_TEMPORARY_FILE_DELAY, 1 },
                    { Program.SWITCH_RESULT_FILENAME, 1 },
                    { Program.SWITCH_EXIT_CODE, 0 },
                    { Program.SWITCH_HELP, 0 },
                    { Program.SWITCH_DEBUG, int.MaxValue }
                };
                var remaingArgs = new List<string>();
                // switchInfo gives each switch a count: the 0 entries are only tested with
                // ContainsKey below, the 1 entries are read only at index 0, and the int.MaxValue
                // entries are read as whole lists. ParseArgs returns the matched switches with
                // their argument lists and puts whatever it did not match into remaingArgs, which
                // is reported later with a dash restored in front of each item.
                var switches = Library.Standard.ParseArgs(args, switchInfo, remaingArgs);
                debug = switches.ContainsKey(Program.SWITCH_DEBUG);
                if (debug)
                {
                    debugLog = new Library.IO.Log(true);
                }

                // No switches at all, or -?, prints the usage text and returns; Result is never
                // called here, so the exit code stays 0 and no result file is written even if -z
                // was given.
                if ((switches.Keys.Count == 0)
                        || switches.ContainsKey(Program.SWITCH_HELP))
                {
                    // ヘルプ

                    Console.WriteLine("============================================================================");
                    Console.WriteLine($"PDFコマンドユーティリティ2                                      {version}");
                    Console.WriteLine("============================================================================");
                    Console.WriteLine();
                    Console.WriteLine(
                        "PDFファイルに対して以下の処理が行えます。");
                    Console.WriteLine("  正規化 カスタムプロパティ追加 カスタムプロパティ削除 カスタムプロパティ出力 テキスト抽出 ユーザーデータファイル出力 ページ分割 束ね ページ削除");
                    Console.WriteLine();
                    Console.WriteLine("----------------------------------------------------------------------------");
                    Console.WriteLine("使い方");
                    Console.WriteLine("----------------------------------------------------------------------------");
                    Console.WriteLine();
                    Console.WriteLine("pdfCommandUtility2.exe -pf PDFファイル名 [-nmlz] [-acp \"項目名\" \"値\" ...] [-rcp \"項目名\" ...] [-ocp \"カスタムプロパティファイル名\"] [-tef \"テキスト抽出ファイル名\" ...] [-tep \"テキスト抽出ページ\" ...] [-tem \"テキスト抽出モード\" ...] [-tea \"テキスト抽出範囲\" ...] [-teat \"テキスト抽出範囲\" ...] [-ouf \"出力ユーザーデータファイル名\"] [-uft \"ユーザーデータファイルフォーマットタイプ\"] [-ai \"追加画像ファイル名\" \"ページNo\" \"X座標\" \"Y座標\" ...] [-pntm \"ページ分割テキスト\"] [-pncb \"ページ分割のコントロールブレイクに使用するキャプチャー番号\" ...] [-pnp \"ページ分割ページ\" ...] [-pnap [\"分割ページ数\"]] [-pnf \"ページ分割ベースファイル名\"] [-bpf \"束ねPDFファイル名\"] [-bp \"束ね位置\"] [-rp \"削除ページ\" ...] [-kangxitocjk \"康熙部首からCJK統合漢字への変換\"] [-z \"結果ファイル名\"] [-ec]");
                    Console.WriteLine();
                    Console.WriteLine("----------------------------------------------------------------------------");
                    Console.WriteLine("スイッチ");
                    Console.WriteLine("----------------------------------------------------------------------------");
                    Console.WriteLine();
                    Console.WriteLine("-pf PDFファイル名");
                    Console.WriteLine("  PDFファイル名を指定します。");
                    Console.WriteLine();
                    Console.WriteLine("-nmlz");
                    Console.WriteLine("  PDFファイルを正規化します。");
                    Console.WriteLine("  PDFファイルの保存などでエラーが発生する場合に -nmlz を指定すると、正常に処理できる事があります。");
                    Console.WriteLine();
                    Console.WriteLine("-acp \"項目名\" \"値\" ...");
                    Console.WriteLine("  カスタムプロパティを追加します。");
                    Console.WriteLine("  カスタムプロパティの項目名と値のペアを複数指定できます。");
                    Console.WriteLine();
                    Console.WriteLine("-rcp \"項目名\" ...");
                    Console.WriteLine("  カスタムプロパティを削除します。");
                    Console.WriteLine("  カスタムプロパティの項目名を複数指定できます。");
                    Console.WriteLine("  カスタムプロパティの項目名が存在しない時は無視されます。");
                    Console.WriteLine();
                    Console.WriteLine("-ocp \"カスタムプロパティファイル名\"");
                    Console.WriteLine("  カスタムプロパティファイル名を指定します。");
                    Console.WriteLine("  カスタムプロパティの項目名と値をタブで連結して行単位で出力します。");
                    Console.WriteLine();
                    Console.WriteLine("  << -ouf を指定した時 >>");
                    Console.WriteLine("    ユーザーデータファイルにカスタムプロパティを出力するスイッチとなります。");
                    Console.WriteLine("    カスタムプロパティファイル名を指定する必要はありません。カスタムプロパティファイル名を指定しても無視されます。");
                    Console.WriteLine();
                    Console.WriteLine("-tef \"テキスト抽出ファイル名\" ...");
                    Console.WriteLine("  テキスト抽出ファイル名を指定します。");
                    Console.WriteLine("  テキスト抽出ファイル名は複数指定できます。");
                    Console.WriteLine("  複数のテキスト抽出ファイル名を指定する事で、複数のテキスト抽出を同時に行えます。");
                    Console.WriteLine("  テキスト抽出ファイル名に対応するオプションは、-tef の引数(テキスト抽出ファイル名)の位置に対応する -tep, -tem, -tea に指定してください。");
                    Console.WriteLine();
                    Console.WriteLine("  << -ouf を指定した時 >>");
                    Console.WriteLine("    ユーザーデータファイルにテキスト抽出結果を出力するスイッチとなります。");
                    Console.WriteLine("    テキスト抽出ファイル名を指定する必要はありません。テキスト抽出ファイル名を指定しても無視されます。");
                    Console.WriteLine();
                    Console.WriteLine("-tep \"テキスト抽出ページ\" ...");
                    Console.WriteLine("  テキスト抽出対象ページを指定します。");
                    Console.WriteLine("  テキスト抽出対象ページは複数指定できます。");
                    Console.WriteLine("  省略した時は 1 2 3 ... のように、1からの連番が指定された状態となります。");
                    Console.WriteLine();
                    Console.WriteLine("  ※ -tep の引数の値は -tef の引数の位置と連動します。-tef の引数と対応しない位置の値は無視されます。");
                    Console.WriteLine();
                    Console.WriteLine("  << -ouf を指定した時 >>");
                    Console.WriteLine("    -tep を省略した時は、全ページを対象とします。");
                    Console.WriteLine();
                    Console.WriteLine("-tem \"テキスト抽出モード\" ...");
                    Console.WriteLine("  テキスト抽出モードを指定します。");
                    Console.WriteLine("  テキスト抽出モードは複数指定できます。");
                    Console.WriteLine("  テキスト抽出モードは以下の何れかです。");
                    Console.WriteLine("    text: PDF内部で保持している文字列データを、そのままの順でタブで連結した文字列を出力します。");
                    Console.WriteLine("    textPosition: PDF内部で保持している文字列データの座標とテキストを、そのままの順で行単位で出力します。");
                    Console.WriteLine("  省略した時は text です。");
                    Console.WriteLine();
                    Console.WriteLine("  ※ -tem の引数の値は -tef の引数の位置と連動します。-tef の引数と対応しない位置の値は無視されます。");
                    Console.WriteLine();
                    Console.WriteLine("  << -ouf を指定した時 >>");
                    Console.WriteLine("    -tem の引数の値は -tep の引数の位置と連動します。-tep の引数と対応しない位置の値は無視されます。");
                    Console.WriteLine();
                    Console.WriteLine("  << -uft を指定した時 >>");
                    Console.WriteLine("    -tem の引数の値は無視されます。");
                    Console.WriteLine();
                    Console.WriteLine("  << -pntm を指定した時 >>");
                    Console.WriteLine("    1つのみ指定可能です。全てのページに対して1つのテキスト抽出モードが適用されます。");
                    Console.WriteLine();
                    Console.WriteLine("-tea \"テキスト抽出範囲\" ...");
                    Console.WriteLine("  テキスト抽出範囲を指定します。");
                    Console.WriteLine("  テキスト抽出範囲は複数指定できます。");
                    Console.WriteLine("  テキスト抽出範囲は以下のように、4つの数値(単位はmm)を指定します。4つの数値を1セットとして複数セット指定できます。(1つのページに対して複数の矩形を指定する事になります)");
                    Console.WriteLine("    x座標 y座標 幅 高さ");
                    Console.WriteLine("  省略した時はページ全体です。");
                    Console.WriteLine();
                    Console.WriteLine("  ※ -tea の引数の値は -tef の引数の位置と連動します。-tef の引数と対応しない位置の値は無視されます。");
                    Console.WriteLine();
                    Console.WriteLine("  << -ouf を指定した時 >>");
                    Console.WriteLine("    -tea の引数の値は -tep の引数の位置と連動します。-tep の引数と対応しない位置の値は無視されます。");
                    Console.WriteLine();
                    Console.WriteLine("  << -pntm を指定した時 >>");
                    Console.WriteLine("    1つのみ指定可能です。全てのページに対して1つのテキスト抽出範囲が適用されます。");
                    Console.WriteLine();
                    Console.WriteLine("-teat \"テキスト抽出範囲\" ...");
                    Console.WriteLine("  テキスト抽出範囲を指定します。");
                    Console.WriteLine("  テキスト抽出範囲は複数指定できます。");
                    Console.WriteLine("  テキスト抽出範囲は以下のように、3つの数値(単位はmm)を指定します。3つの数値を1セットとして複数セット指定できます。(1つのページに対して複数の矩形を指定する事になります)");
                    Console.WriteLine("    x座標 y座標 +/-値");
                    Console.WriteLine("    ※ 指定した座標を中心として、上下左右に+/-値を広げた矩形の範囲となります。");
                    Console.WriteLine("  省略した時はページ全体です。");
                    Console.WriteLine();
                    Console.WriteLine("  ※ -teat の引数の値は -tef の引数の位置と連動します。-tef の引数と対応しない位置の値は無視されます。");
                    Console.WriteLine();
                    Console.WriteLine("  << -ouf を指定した時 >>");
                    Console.WriteLine("    -teat の引数の値は -tep の引数の位置と連動します。-tep の引数と対応しない位置の値は無視されます。");
                    Console.WriteLine();
                    Console.WriteLine("  << -pntm を指定した時 >>");
                    Console.WriteLine("    1つのみ指定可能です。全てのページに対して1つのテキスト抽出範囲が適用されます。");
                    Console.WriteLine();
                    Console.WriteLine("-ouf \"出力ユーザーデータファイル名\"");
                    Console.WriteLine("  出力ユーザーデータファイル名を指定します。");
                    Console.WriteLine("  PDFファイルのページ毎のテキスト抽出結果などを纏めて出力します。");
                    Console.WriteLine("  -ouf を指定した時は、-tef は対象データの出力を行うスイッチとなります。");
                    Console.WriteLine();
                    Console.WriteLine("-uft \"ユーザーデータファイルフォーマットタイプ\"");
                    Console.WriteLine("  ユーザーデータファイルのフォーマットタイプを指定します。");
                    Console.WriteLine("  -ouf を指定した時に有効となります。");
                    Console.WriteLine("  ユーザーデータファイルのフォーマットタイプは以下の何れかです。");
                    Console.WriteLine("    xy: X座標とY座標の値をキーとしてテキストを出力します。");
                    Console.WriteLine("    key: テキスト毎に、テキスト、X座標、Y座標、幅、高さを全て含めたデータを出力します。");
                    Console.WriteLine();
                    Console.WriteLine("-ai \"追加画像ファイル名\" \"ページNo\" \"X座標\" \"Y座標\" ...");
                    Console.WriteLine("  追加する画像ファイルの情報を指定します。");
                    Console.WriteLine("  画像ファイルの情報は、画像ファイル名、ページ、X座標、Y座標、の4つです。");
                    Console.WriteLine("  指定できる画像ファイルのフォーマットは png です。");
                    Console.WriteLine();
                    Console.WriteLine("-pntm \"ページ分割テキスト\"");
                    Console.WriteLine("  指定された正規表現にマッチするページでページ分割します。");
                    Console.WriteLine("  -pntm を指定した時は -pnf を指定してください。");
                    Console.WriteLine();
                    Console.WriteLine("-pncb \"ページ分割のコントロールブレイクに使用するキャプチャー番号\" ...");
                    Console.WriteLine("  -pntm で指定された正規表現のキャプチャーの括弧に対応する番号を指定します。");
                    Console.WriteLine("  -pntm で指定された正規表現にマッチする、かつ、指定したキャプチャー番号の値が変わったタイミングでページ分割します。(いわゆるコントロールブレイクのような振る舞い)");
                    Console.WriteLine("  ページ分割のコントロールブレイクに使用するキャプチャー番号は複数指定できます。");
                    Console.WriteLine("  -pntm で指定された正規表現にキャプチャーの括弧が使用されている時に適用されます。");
                    Console.WriteLine();
                    Console.WriteLine("-pnp \"ページ分割ページ\" ...");
                    Console.WriteLine("  ページ分割を行うページを指定します。");
                    Console.WriteLine("  ページ分割ページは複数指定できます。");
                    Console.WriteLine("  -pnp を指定した時は -pnf を指定してください。");
                    Console.WriteLine("  -pntm を指定した時は無視されます。");
                    Console.WriteLine();
                    Console.WriteLine("-pnap [\"分割ページ数\"]");
                    Console.WriteLine("  全てのページをページ分割します。");
                    Console.WriteLine("  分割するページ数を指定できます。");
                    Console.WriteLine("  分割ページ数を省略すると、分割ページ数は 1 となります。(全てのページを1ページずつページ分割)");
                    Console.WriteLine("  -pnap を指定した時は -pnf を指定してください。");
                    Console.WriteLine("  -pntm または -pnp を指定した時は無視されます。");
                    Console.WriteLine();
                    Console.WriteLine("-pnf \"ページ分割ベースファイル名\"");
                    Console.WriteLine("  ページ分割したPDFファイルを保存するベースファイル名を指定します。");
                    Console.WriteLine("  ページ分割PDFファイル名は、拡張子の直前に「_分割ページNo」が付与されたファイル名となります。");
                    Console.WriteLine("  -pntm で指定した正規表現で () を使用している時は、() に対応したキャプチャー文字列を展開する $数字 を使用できます。");
                    Console.WriteLine("  -pntm で指定した正規表現にマッチしたキャプチャー文字列を展開した結果などで、ファイル名が空文字列になった時は、-pf で指定したPDFファイル名が設定されます。");
                    Console.WriteLine();
                    Console.WriteLine("-bpf \"束ねPDFファイル名\"");
                    Console.WriteLine("  -pf で指定したPDFファイルを束ねるPDFファイル名を指定します。");
                    Console.WriteLine("  束ねPDFファイルが存在しない時は、PDFファイルがコピーされます。");
                    Console.WriteLine();
                    Console.WriteLine("-bp \"束ね位置\"");
                    Console.WriteLine("  束ね位置を指定します。");
                    Console.WriteLine("  -bpf が指定された時に有効となります。");
                    Console.WriteLine("  束ね位置は以下の何れかです。");
                    Console.WriteLine("    head: 先頭に束ねます。");
                    Console.WriteLine("    tail: 末尾に束ねます。");
                    Console.WriteLine("  省略した時は tail です。");
                    Console.WriteLine();
                    Console.WriteLine("-rp \"削除ページ\" ... ");
                    Console.WriteLine("  削除するページを指定します。");
                    Console.WriteLine("  削除ページは複数指定できます。");
                    Console.WriteLine("  削除ページは 1-5 や 2- のような範囲を指定する事もできます。");
                    Console.WriteLine("  ページ範囲は以下のように指定します。");
                    Console.WriteLine("    1-5: 1～5ページ");
                    Console.WriteLine("    2-: 2ページ目以降全てのページ");
                    Console.WriteLine();
                    Console.WriteLine("-kangxitocjk \"康熙部首からCJK統合漢字への変換\"");
                    Console.WriteLine("  康熙部首からCJK統合漢字への変換を指定します。");
                    Console.WriteLine("  一部のPDFプリンターなどで出力したPDFファイルをテキスト抽出すると発生する文字化けに対して、可能な範囲で対応します。(康熙部首からCJK統合漢字への変換を行っても、文字化けが発生する事があります)");
                    Console.WriteLine("  康熙部首からCJK統合漢字への変換は以下の何れかです。");
                    Console.WriteLine("    on: 康熙部首からCJK統合漢字への変換を行います。");
                    Console.WriteLine("    off: 康熙部首からCJK統合漢字への変換は行いません。");
                    Console.WriteLine("  省略した時は on です。");
                    Console.WriteLine();
                    Console.WriteLine("-z \"結果ファイル名\"");
                    Console.WriteLine("  処理結果を出力します。");
                    Console.WriteLine("  結果ファイルが存在していた時は上書きします。");
                    Console.WriteLine();
                    Console.WriteLine("-ec");
                    Console.WriteLine("  終了コードと結果ファイルに出力されるエラーメッセージの一覧を出力します。");
                    Console.WriteLine();
                    Console.WriteLine("----------------------------------------------------------------------------");
                    Console.WriteLine("注意点など");
                    Console.WriteLine("----------------------------------------------------------------------------");
                    Console.WriteLine();
                    Console.WriteLine("ファイル名やオプション値にスペースが含まれる場合はダブルクォートで括ってください。");
                    Console.WriteLine();
                    Console.WriteLine("----------------------------------------------------------------------------");
                    Console.WriteLine("例");
                    Console.WriteLine("----------------------------------------------------------------------------");
                    Console.WriteLine();
                    Console.WriteLine("PDFファイルからテキストと座標情報を出力");
                    Console.WriteLine("> pdfCommandUtility2.exe -pf target.pdf -tef textExtraction.txt -tem textposition");
                    Console.WriteLine();
                    Console.WriteLine("PDFファイルからテキストを範囲指定で出力");
                    Console.WriteLine("> pdfCommandUtility2.exe -pf target.pdf -tef textExtraction.txt -tem text -tea \"109 30 58 24\"");
                    Console.WriteLine();
                    Console.WriteLine("PDFファイルの2ページ目に対して複数の範囲を指定してテキストを出力");
                    Console.WriteLine("> pdfCommandUtility2.exe -pf target.pdf -tef textExtraction.txt -tep 2 -tem text -tea \"109 30 58 24 9 15 70 35\"");
                    Console.WriteLine();
                    Console.WriteLine("PDFファイルの1ページ目と2ページ目に対してそれぞれ範囲を指定してテキストを出力");
                    Console.WriteLine("> pdfCommandUtility2.exe -pf target.pdf -tef textExtraction1.txt textExtraction2.txt -tep 1 2 -tem text text -tea \"109 30 58 24\" \"9 15 70 35\"");
                    Console.WriteLine();
                    Console.WriteLine("カスタムプロパティ「処理年月日」に「2022/09/26」を、「担当者」に「山田」をセット");
                    Console.WriteLine("> pdfCommandUtility2.exe -pf target.pdf -acp \"処理年月日\" \"2022/09/26\" \"担当者\" \"山田\"");
                    Console.WriteLine();
                    Console.WriteLine("カスタムプロパティ「処理年月日」を削除");
                    Console.WriteLine("> pdfCommandUtility2.exe -pf target.pdf -rcp \"処理年月日\"");
                    Console.WriteLine();
                    Console.WriteLine("カスタムプロパティの内容を「target_property.txt」に出力");
                    Console.WriteLine("> pdfCommandUtility2.exe -pf target.pdf -ocp target_property.txt");
                    Console.WriteLine();
                    Console.WriteLine("1ページ目、3ページ目、8ページ目を先頭ページとしたPDFファイル new_1.pdf new_3.pdf new_8.pdf に分割");
                    Console.WriteLine("> pdfCommandUtility2.exe -pf target.pdf -pnf new.pdf -pnp 1 3 8");
                    Console.WriteLine();
                    Console.WriteLine("カスタムプロパティの情報と全ページのテキスト情報をeDocArrangement2のユーザーデータファイル形式で出力");
                    Console.WriteLine("> pdfCommandUtility2.exe -pf target.pdf -ouf userData.txt -ocp dummy -tef dummy");
                    Console.WriteLine();
                    Console.WriteLine("全ページのテキスト情報をeDocArrangement2のユーザーデータファイル形式で出力");
                    Console.WriteLine("> pdfCommandUtility2.exe -pf target.pdf -ouf userData.txt -tef dummy");
                    Console.WriteLine();
                    Console.WriteLine("1ページ目と2ページ目のテキスト情報をeDocArrangement2のユーザーデータファイル形式で出力");
                    Console.WriteLine("> pdfCommandUtility2.exe -pf target.pdf -ouf userData.txt -tef dummy -tep 1 2");
                    Console.WriteLine();
                    Console.WriteLine("----------------------------------------------------------------------------");
                    Console.WriteLine("使用しているオープンソースライブラリー");
                    Console.WriteLine("----------------------------------------------------------------------------");
                    Console.WriteLine();
                    Console.WriteLine("qpdf 12.2.0");
                    Console.WriteLine();
                    Console.WriteLine("pdflexer 0.0.24.0");
                    Console.WriteLine();
                    Console.WriteLine("Fix ToUnicode CMap in PDF");
                    Console.WriteLine();

                    // Returns before any file is read or written.
                    return;
                }

                // -ec prints the table of exit codes and messages produced by the Result calls
                // below and returns, again without a result file; this list should stay in step
                // with the codes passed to Result.
                if (switches.ContainsKey(Program.SWITCH_EXIT_CODE))
                {
                    // 終了コードを出力

                    Console.WriteLine("============================================================================");
                    Console.WriteLine($"PDFコマンドユーティリティ                                       {version}");
                    Console.WriteLine("============================================================================");
                    Console.WriteLine();
                    Console.WriteLine("終了コードと結果ファイルに出力されるエラーメッセージ");
                    Console.WriteLine();
                    Console.WriteLine(" 0");
                    Console.WriteLine("正常終了");
                    Console.WriteLine();
                    Console.WriteLine(" 1");
                    Console.WriteLine("対象外のスイッチが指定されています。 'スイッチ'");
                    Console.WriteLine();
                    Console.WriteLine(" 2");
                    Console.WriteLine("結果ファイルが指定されていません。");
                    Console.WriteLine();
                    Console.WriteLine(" 3");
                    Console.WriteLine("PDFファイルが指定されていません。");
                    Console.WriteLine();
                    Console.WriteLine(" 4");
                    Console.WriteLine("指定されたPDFファイルは存在しません。 'PDFファイル名'");
                    Console.WriteLine();
                    Console.WriteLine(" 5");
                    Console.WriteLine("テキスト抽出ファイルが指定されていません。");
                    Console.WriteLine();
                    Console.WriteLine(" 6");
                    Console.WriteLine("テキスト抽出ページは1以上の整数を指定してください。 'テキスト抽出ページ'");
                    Console.WriteLine();
                    Console.WriteLine(" 7");
                    Console.WriteLine("指定されたテキスト抽出モードは使用できません。 'テキスト抽出モード'");
                    Console.WriteLine();
                    Console.WriteLine(" 8");
                    Console.WriteLine("テキスト抽出範囲は4つの数値(単位はmm)で指定してください。(4つの数値を1セットとして複数セット指定可能) 'テキスト抽出範囲'");
                    Console.WriteLine();
                    Console.WriteLine(" 9");
                    Console.WriteLine("テキスト抽出範囲は3つの数値(単位はmm)で指定してください。(3つの数値を1セットとして複数セット指定可能) 'テキスト抽出範囲'");
                    Console.WriteLine();
                    Console.WriteLine("10");
                    Console.WriteLine("ページ分割ページは1以上の整数を指定してください。 'ページ分割ページ'");
                    Console.WriteLine();
                    Console.WriteLine("11");
                    Console.WriteLine("読み込みリトライ回数を超えました。指定されたPDFファイルは読み込めませんでした。 'PDFファイル名'");
                    Console.WriteLine();
                    Console.WriteLine("12");
                    Console.WriteLine("PDFファイルの保存に失敗しました。 'PDFファイル名'");
                    Console.WriteLine();
                    Console.WriteLine("13");
                    Console.WriteLine("ページ分割テキストの正規表現でエラーが発生しました。 'ページ分割テキスト'");
                    Console.WriteLine();
                    Console.WriteLine("14");
                    Console.WriteLine("指定された束ね位置は使用できません。 '束ね位置'");
                    Console.WriteLine();
                    Console.WriteLine("15");
                    Console.WriteLine("指定された追加画像ファイルは存在しません。 '追加画像ファイル名'");
                    Console.WriteLine();
                    Console.WriteLine("16");
                    Console.WriteLine("画像ファイル追加ページは1以上の整数を指定してください。 '画像ファイル追加ページ'");
                    Console.WriteLine();
                    Console.WriteLine("17");
                    Console.WriteLine("画像ファイル追加位置は整数を指定してください。 '画像ファイル追加位置'");
                    Console.WriteLine();
                    Console.WriteLine("18");
                    Console.WriteLine("削除ページは1以上の数値を指定してください。 '削除ページ'");
                    Console.WriteLine();
                    Console.WriteLine("19");
                    Console.WriteLine("ページ分割のコントロールブレイクに使用するキャプチャー番号は1以上の数値を指定してください。 'キャプチャー番号'");
                    Console.WriteLine();
                    Console.WriteLine("20");
                    Console.WriteLine("全ページ分割の分割ページ数は1以上の数値を指定してください。 '分割ページ数'");
                    Console.WriteLine();
                    Console.WriteLine("21");
                    Console.WriteLine("カスタムプロパティファイルが指定されていません。");
                    Console.WriteLine();
                    Console.WriteLine("22");
                    Console.WriteLine("指定されたユーザーデータファイルフォーマットタイプは使用できません。 'ユーザーデータファイルフォーマットタイプ'");
                    Console.WriteLine();
                    Console.WriteLine("23");
                    Console.WriteLine("qpdfモジュールファイルが存在しません。 'qpdfモジュールファイル名'");
                    Console.WriteLine();
                    Console.WriteLine("24");
                    Console.WriteLine("qpdfモジュールによる正規化に失敗しました。 'PDFファイル名'");
                    Console.WriteLine();
                    Console.WriteLine("25");
                    Console.WriteLine("qpdfモジュールによる文書プロパティの取得に失敗しました。 'PDFファイル名'");
                    Console.WriteLine();
                    Console.WriteLine("26");
                    Console.WriteLine("qpdfモジュールによる文書プロパティの設定に失敗しました。 'PDFファイル名'");
                    Console.WriteLine();
                    Console.WriteLine("27");
                    Console.WriteLine("テキスト抽出の処理でタイムアウトが発生しました。 'PDFファイル名'");
                    Console.WriteLine();
                    Console.WriteLine("99");
                    Console.WriteLine("例外が発生しました。 'エラーメッセージ'");
                    Console.WriteLine();

                    return;
                }


                // The result file name is taken before the unknown-switch check so that code 1 and
                // every later error can already be written to it; until this point mResultFileName
                // is empty and Result only prints to the console.
                if (switches.ContainsKey(Program.SWITCH_RESULT_FILENAME))
                {
                    // -z with no value or an empty value is code 2, shown on the console only,
                    // because mResultFileName is still empty.
                    if ((0 < switches[Program.SWITCH_RESULT_FILENAME].Count) && (0 < switches[Program.SWITCH_RESULT_FILENAME][0].Length))
                    {
                        mResultFileName = switches[Program.SWITCH_RESULT_FILENAME][0];
                    }
                    else
                    {
                        Result(2, "結果ファイルが指定されていません。");
                        return;
                    }

                    if (debug && (debugLog != null))
                    {
                        debugLog.WriteLine("パラメーター 結果ファイル");
                        debugLog.WriteLine("");
                        debugLog.WriteLine("[" + mResultFileName + "]");
                        debugLog.WriteLine("");
                    }
                }

                // Any argument ParseArgs could not match aborts the run with code 1, listing all
                // of them in one message; remaining entries foo and bar are shown as "-foo -bar".
                if (0 < remaingArgs.Count)
                {
                    Result(1, "対象外のスイッチが指定されています。 " + string.Join(" ", from a in remaingArgs select ("-" + a)));
                    return;
                }


                //--------------------------------
                // 一時ファイル削除プロセス実行
                //--------------------------------
                if (switches.ContainsKey(Program.SWITCH_REMOVE_TEMPORARY_FILENAME_LIST_FILENAME)
                        && (0 < switches[Program.SWITCH_REMOVE_TEMPORARY_FILENAME_LIST_FILENAME].Count))
                {
                    // Deletion mode, entered when the finally block of an earlier run relaunches
                    // this executable with the list-file switch. It is checked before -pf, so it
                    // needs no PDF, and it never adds to removeTempFileNames, so this child's own
                    // finally block starts no further process. The delay defaults to
                    // RemoveTemporaryFileDelay milliseconds.
                    var delay = Program.RemoveTemporaryFileDelay;
                    if (switches.ContainsKey(Program.SWITCH_REMOVE_TEMPORARY_FILE_DELAY)
                        && (0 < switches[Program.SWITCH_REMOVE_TEMPORARY_FILE_DELAY].Count))
                    {
                        // A delay that is not an integer or is negative falls back to the default
                        // instead of failing; 0 means delete at once.
                        if (!int.TryParse(switches[Program.SWITCH_REMOVE_TEMPORARY_FILE_DELAY][0], out delay)
                                || (delay < 0))
                        {
                            delay = Program.RemoveTemporaryFileDelay;
                        }
                    }

                    if (debug && (debugLog != null))
                    {
                        debugLog.WriteLine("一時ファイル削除");
                        debugLog.WriteLine("");
                        debugLog.WriteLine($"削除するまでの待ち時間: {delay}");
                        debugLog.WriteLine("");
                    }
                    // Blocks for the delay before touching any file, giving the parent process
                    // time to finish and let go of the files.
                    Task.Delay(delay).Wait();

                    var temporaryFileNames = new List<string>();
                    // Only the first argument of the switch is used as the list file, and every
                    // item read from it is taken as one path.
                    var fileName = switches[Program.SWITCH_REMOVE_TEMPORARY_FILENAME_LIST_FILENAME][0];
                    if (debug && (debugLog != null))
                    {
                        debugLog.ElapsedWriteLine("一時ファイル削除開始");
                        debugLog.WriteLine("一時ファイル名リストファイル: " + fileName);
                        debugLog.WriteLine("");
                    }
                    // All names are read into memory and the reader is closed before deleting,
                    // because the list file names itself last and must not be open when its own
                    // deletion is attempted.
                    using (var sr = new StreamReader(fileName))
                    {
                        foreach (var temporaryFileName in Library.IO.File.Iterate(sr))
                        {
                            temporaryFileNames.Add(temporaryFileName);
                        }
                    }
                    // Each file is deleted on its own and every exception is ignored, so one
                    // locked or vanished file does not stop the rest; nothing is retried.
                    foreach (var temporaryFileName in temporaryFileNames)
                    {
                        if (debug && (debugLog != null))
                        {
                            debugLog.WriteLine("一時ファイル名: " + temporaryFileName);
                        }
                        try
                        {
                            if (File.Exists(temporaryFileName))
                            {
                                Library.IO.File.Delete(temporaryFileName);
                            }
                        }
                        catch { }
                    }
                    if (debug && (debugLog != null))
                    {
                        debugLog.WriteLine("");
                    }

                    // Deletion mode ends here without calling Result, so its exit code stays 0.
                    return;
                }


                //--------------------------------
                // パラメーター設定
                //--------------------------------

                // PDFファイル名
                string? pdfFileName = "";
                // -pf is required by every remaining mode: a missing switch is code 3 and a path
                // that does not exist is code 4, both checked before any other value.
                if (switches.ContainsKey(Program.SWITCH_PDF_FILENAME)
                        && (0 < switches[Program.SWITCH_PDF_FILENAME].Count))
                {
                    pdfFileName = switches[Program.SWITCH_PDF_FILENAME][0];
                    if (!File.Exists(pdfFileName))
                    {
                        Result(4, "指定されたPDFファイルは存在しません。 " + pdfFileName);
                        return;
                    }
                }
                else
                {
                    Result(3, "PDFファイルが指定されていません。");
                    return;
                }
                pdfFileNameForLog = pdfFileName;

                // 正規化
                var normalizationSw = switches.ContainsKey(Program.SWITCH_NORMALIZATION);

                // 出力ユーザーデータファイル名
                var outputUserDataFileName = "";
                // A non-empty -ouf puts the run in user data mode: -ocp and -tef then act only as
                // flags, and the mode and area lists are matched to -tep positions instead of -tef
                // positions.
                if (switches.ContainsKey(Program.SWITCH_OUTPUT_USER_DATA_FILENAME)
                        && (0 < switches[Program.SWITCH_OUTPUT_USER_DATA_FILENAME].Count))
                {
                    outputUserDataFileName = switches[Program.SWITCH_OUTPUT_USER_DATA_FILENAME][0];
                }

                // ユーザーデータファイルフォーマットタイプ
                var userDataFormatType = "";
                if (switches.ContainsKey(Program.SWITCH_USER_DATA_FORMAT_TYPE)
                        && (0 < switches[Program.SWITCH_USER_DATA_FORMAT_TYPE].Count))
                {
                    userDataFormatType = switches[Program.SWITCH_USER_DATA_FORMAT_TYPE][0];
                    // The format type is checked case-insensitively but stored as given, and the
                    // output code lowers it again; anything other than xy or key is code 22. When
                    // set, it forces TextPosition extraction for every page of the user data file.
                    switch (userDataFormatType.ToLower())
                    {
                        case "xy":
                        case "key":
                            break;
                        default:
                            Result(22, "指定されたユーザーデータファイルフォーマットタイプは使用できません。 " + userDataFormatType);
                            return;
                    }
                }

                // ページ分割テキスト
                Regex? paginationTextMatchingRe = null;
                // The split pattern is compiled once here; an invalid pattern is code 13. A
                // non-null regex also makes the mode and area lists below get parsed even when no
                // extraction file was asked for, because splitting extracts text too.
                if (switches.ContainsKey(Program.SWITCH_PAGINATION_TEXT_MATCHING)
                        && (0 < switches[Program.SWITCH_PAGINATION_TEXT_MATCHING].Count))
                {
                    try
                    {
                        paginationTextMatchingRe = new Regex(switches[Program.SWITCH_PAGINATION_TEXT_MATCHING][0]);
                    }
                    catch
                    {
                        Result(13, "ページ分割テキストの正規表現でエラーが発生しました。 " + switches[Program.SWITCH_PAGINATION_TEXT_MATCHING][0]);
                        return;
                    }
                }
                // ページ分割コントロールブレイク
                List<int>? paginationControlBreakNos = null;
                // Control-break capture numbers are read only when a split pattern exists, and are
                // ignored without error otherwise. Each must be an integer of 1 or more (code 19),
                // so group 0, the whole match, cannot be chosen.
                if (switches.ContainsKey(Program.SWITCH_PAGINATION_CONTROL_BREAK)
                        && (0 < switches[Program.SWITCH_PAGINATION_CONTROL_BREAK].Count)
                        && (paginationTextMatchingRe != null))
                {
                    var numbers = switches[Program.SWITCH_PAGINATION_CONTROL_BREAK];
                    paginationControlBreakNos = new List<int>();
                    foreach (var number in numbers)
                    {
                        if (int.TryParse(number, out var no)
                                && (0 < no))
                        {
                            paginationControlBreakNos.Add(no);
                        }
                        else
                        {
                            Result(19, "ページ分割のコントロールブレイクに使用するキャプチャー番号は1以上の数値を指定してください。 " + number);
                            return;
                        }
                    }
                }

                // カスタムプロパティファイル名
                var outputCustomPropertyFileName = "";
                // Without -ouf, -ocp needs a non-blank file name (code 21). With -ouf its value is
                // ignored and the placeholder userData is stored, only so that the non-empty
                // checks below trigger reading the Info dictionary and writing it into the user
                // data file.
                if (switches.ContainsKey(Program.SWITCH_OUTPUT_CUSTOM_PROPERTY))
                {
                    if (string.IsNullOrWhiteSpace(outputUserDataFileName))
                    {
                        if (0 < switches[Program.SWITCH_OUTPUT_CUSTOM_PROPERTY].Count)
                        {
                            outputCustomPropertyFileName = switches[Program.SWITCH_OUTPUT_CUSTOM_PROPERTY][0];
                        }

                        if (string.IsNullOrWhiteSpace(outputCustomPropertyFileName))
                        {
                            Result(21, "カスタムプロパティファイルが指定されていません。");
                            return;
                        }
                    }
                    else
                    {
                        outputCustomPropertyFileName = "userData";
                    }
                }

                // 追加カスタムプロパティ
                var additionalCustomProperties = new Dictionary<string, string>();
                if (switches.ContainsKey(Program.SWITCH_ADD_CUSTOM_PROPERTY)
                        && (0 < switches[Program.SWITCH_ADD_CUSTOM_PROPERTY].Count))
                {
                    var items = switches[Program.SWITCH_ADD_CUSTOM_PROPERTY];
                    // Arguments are read as name/value pairs; a trailing name without a value ends
                    // the loop and is dropped, and a repeated name keeps its last value. For
                    // example -acp A 1 B 2 A 3 gives A=3 and B=2, while -acp A 1 B gives only A=1.
                    for (var i = 0; i < items.Count; i += 2)
                    {
                        // カスタムプロパティ
                        var name = ((i + 0) < items.Count) ? items[i + 0] : null;
                        var value = ((i + 1) < items.Count) ? items[i + 1] : null;
                        if ((name == null) || (value == null))
                        {
                            break;
                        }

                        additionalCustomProperties[name] = value;
                    }
                }

                // 削除カスタムプロパティ
                var removedCustomPropertyNames = new List<string>();
                if (switches.ContainsKey(Program.SWITCH_REMOVE_CUSTOM_PROPERTY)
                        && (0 < switches[Program.SWITCH_REMOVE_CUSTOM_PROPERTY].Count))
                {
                    // The list from the switch dictionary is assigned by reference.
                    removedCustomPropertyNames = switches[Program.SWITCH_REMOVE_CUSTOM_PROPERTY];
                }

                // テキスト抽出ファイル名
                var textExtractionFileNames = new List<string>();
                // Without -ouf at least one name is needed and every name must be non-blank (code
                // 5); each name gets its own page, mode and area by position. With -ouf the given
                // names are ignored and one placeholder entry only signals that page text goes
                // into the user data file.
                if (switches.ContainsKey(Program.SWITCH_TEXT_EXTRACTION_FILENAME))
                {
                    if (string.IsNullOrWhiteSpace(outputUserDataFileName))
                    {
                        if (0 < switches[Program.SWITCH_TEXT_EXTRACTION_FILENAME].Count)
                        {
                            textExtractionFileNames = switches[Program.SWITCH_TEXT_EXTRACTION_FILENAME];
                        }
                        else
                        {
                            Result(5, "テキスト抽出ファイルが指定されていません。");
                            return;
                        }
                        foreach (var fileName in textExtractionFileNames)
                        {
                            if (string.IsNullOrWhiteSpace(fileName))
                            {
                                Result(5, "テキスト抽出ファイルが指定されていません。");
                                return;
                            }
                        }
                    }
                    else
                    {
                        textExtractionFileNames.Add("userData");
                    }
                }

                // テキスト抽出ページ
                var textExtractionPageNos = new List<int>();
                // Page numbers are read whenever an extraction target exists; each must be an
                // integer of 1 or more, otherwise code 6 names the first bad value.
                if ((0 < textExtractionFileNames.Count)
                        || (0 < outputUserDataFileName.Length))
                {
                    if (switches.ContainsKey(Program.SWITCH_TEXT_EXTRACTION_PAGE_NO)
                            && (0 < switches[Program.SWITCH_TEXT_EXTRACTION_PAGE_NO].Count))
                    {
                        foreach (var item in switches[Program.SWITCH_TEXT_EXTRACTION_PAGE_NO])
                        {
                            if (int.TryParse(item, out var pageNo)
                                    && (0 < pageNo))
                            {
                                textExtractionPageNos.Add(pageNo);
                            }
                            else
                            {
                                Result(6, "テキスト抽出ページは1以上の整数を指定してください。 " + item);
                                return;
                            }
                        }
                    }

                    // Outside user data mode, file names without a page get consecutive numbers
                    // after the highest page given: -tef a b c -tep 5 yields pages 5, 6, 7, and
                    // with no -tep at all the pages are 1, 2, 3. In user data mode nothing is
                    // filled in, and an empty list later means all pages.
                    if ((outputUserDataFileName.Length <= 0)
                            && (textExtractionPageNos.Count < textExtractionFileNames.Count))
                    {
                        var pageNo = 1;
                        if (0 < textExtractionPageNos.Count)
                        {
                            var sorted = new List<int>(textExtractionPageNos);
                            sorted.Sort();
                            // The highest number is used even when it is not the last one given,
                            // so -tef a b c -tep 4 2 adds page 5 for c.
                            pageNo = sorted[sorted.Count - 1] + 1;
                        }
                        foreach (var index in Library.Standard.Range(textExtractionFileNames.Count - textExtractionPageNos.Count))
                        {
                            textExtractionPageNos.Add(pageNo++);
                        }
                    }
                }

                // テキスト抽出モード
                var textExtractionModes = new List<TextExtractionMode>();
                // Modes are parsed for extraction files, user data mode or a split pattern; values
                // are matched case-insensitively to text or textposition, and anything else is
                // code 7.
                if ((0 < textExtractionFileNames.Count)
                        || (0 < outputUserDataFileName.Length)
                        || (paginationTextMatchingRe != null))
                {
                    if (switches.ContainsKey(Program.SWITCH_TEXT_EXTRACTION_MODE)
                            && (0 < switches[Program.SWITCH_TEXT_EXTRACTION_MODE].Count))
                    {
                        foreach (var item in switches[Program.SWITCH_TEXT_EXTRACTION_MODE])
                        {
                            switch (item.ToLower())
                            {
                                case "text":
                                    {
                                        textExtractionModes.Add(TextExtractionMode.Text);
                                    }
                                    break;
                                case "textposition":
                                    {
                                        textExtractionModes.Add(TextExtractionMode.TextPosition);
                                    }
                                    break;
                                default:
                                    {
                                        Result(7, "指定されたテキスト抽出モードは使用できません。 " + item);
                                        return;
                                    }
                            }
                        }
                    }

                    // The list is padded with Text up to the number of pages in user data mode or
                    // the number of file names otherwise. With only -pntm that count is 0, so
                    // nothing is padded and the split code falls back to Text on its own.
                    var requiredCount = (0 < outputUserDataFileName.Length) ? textExtractionPageNos.Count : textExtractionFileNames.Count;
                    if (textExtractionModes.Count < requiredCount)
                    {
                        var diffCount = requiredCount - textExtractionModes.Count;
                        foreach (var index in Library.Standard.Range(diffCount))
                        {
                            textExtractionModes.Add(TextExtractionMode.Text);
                        }
                    }
                }

                // テキスト抽出範囲
                var textExtractionAreasInfos = new List<List<TextExtractionArea?>?>();
                // Areas form one slot per position, parallel to the file or page list, and a null
                // slot means the whole page. -tea and -teat both write into the same slots, -tea
                // first.
                if ((0 < textExtractionFileNames.Count)
                        || (0 < outputUserDataFileName.Length)
                        || (paginationTextMatchingRe != null))
                {
                    // 矩形
                    if (switches.ContainsKey(Program.SWITCH_TEXT_EXTRACTION_AREA)
                            && (0 < switches[Program.SWITCH_TEXT_EXTRACTION_AREA].Count))
                    {
                        // Each match takes four unsigned numbers, x, y, width and height in
                        // millimetres measured from the top-left corner as extractText reports
                        // word positions; one argument may hold several groups, giving several
                        // rectangles for one slot. Text that does not form a full group of four
                        // adds nothing and raises no error.
                        var regex = new Regex(@"\s*(\d+(?:\.\d+)?)\s+(\d+(?:\.\d+)?)\s+(\d+(?:\.\d+)?)\s+(\d+(?:\.\d+)?)");
                        foreach (var (index, text) in Library.Standard.Enumerate(switches[Program.SWITCH_TEXT_EXTRACTION_AREA], start: 0))
                        {
                            List<TextExtractionArea?>? targetAreasInfo = null;

                            // An existing slot is picked up so its rectangles are extended rather
                            // than replaced.
                            if (index < textExtractionAreasInfos.Count) { targetAreasInfo = textExtractionAreasInfos[index]; }
                            // Grows the list with null slots until this index exists, so each
                            // argument lands at its own position.
                            while (textExtractionAreasInfos.Count <= index) { textExtractionAreasInfos.Add(null); }

                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                if (targetAreasInfo == null) { targetAreasInfo = new List<TextExtractionArea?>(); }

                                try
                                {
                                    // Values are rounded to two decimals, like word positions in
                                    // IsInTextExtractionAreas; a parse exception inside this loop
                                    // is reported as code 8.
                                    foreach (Match match in regex.Matches(text))
                                    {
                                        targetAreasInfo.Add(new TextExtractionArea
                                        {
                                            X = (float)Math.Round(float.Parse(match.Groups[1].Value), 2),
                                            Y = (float)Math.Round(float.Parse(match.Groups[2].Value), 2),
                                            Width = (float)Math.Round(float.Parse(match.Groups[3].Value), 2),
                                            Height = (float)Math.Round(float.Parse(match.Groups[4].Value), 2)
                                        });
                                    }
                                }
                                catch
                                {
                                    Result(8, "テキスト抽出範囲は4つの数値(単位はmm)で指定してください。(4つの数値を1セットとして複数セット指定可能) " + text);
                                    return;
                                }

                                // An argument that yielded no rectangle leaves its slot null,
                                // meaning whole page, rather than holding an empty list.
                                if (targetAreasInfo.Count == 0) { targetAreasInfo = null; }
                            }

                            // Only a non-null result is written back, so a blank argument keeps
                            // whatever the slot already held.
                            if (targetAreasInfo != null) { textExtractionAreasInfos[index] = targetAreasInfo; }
                        }
                    }

                    // Null slots are appended until every file name or page has one, so the
                    // indexed reads later cannot run past the end.
                    var requiredCount = (0 < outputUserDataFileName.Length) ? textExtractionPageNos.Count : textExtractionFileNames.Count;
                    if (textExtractionAreasInfos.Count < requiredCount)
                    {
                        var diffCount = requiredCount - textExtractionAreasInfos.Count;
                        foreach (var index in Library.Standard.Range(diffCount))
                        {
                            textExtractionAreasInfos.Add(null);
                        }
                    }
                }
                // -teat is merged after -tea into the same slots, so one position may carry
                // rectangles from both switches.
                if ((0 < textExtractionFileNames.Count)
                        || (0 < outputUserDataFileName.Length)
                        || (paginationTextMatchingRe != null))
                {
                    if (switches.ContainsKey(Program.SWITCH_TEXT_EXTRACTION_AREA_TOLERANCE)
                            && (0 < switches[Program.SWITCH_TEXT_EXTRACTION_AREA_TOLERANCE].Count))
                    {
                        // Three numbers per group: centre x, centre y and a half-size t, all in
                        // millimetres.
                        var regex = new Regex(@"\s*(\d+(?:\.\d+)?)\s+(\d+(?:\.\d+)?)\s+(\d+(?:\.\d+)?)");
                        foreach (var (index, text) in Library.Standard.Enumerate(switches[Program.SWITCH_TEXT_EXTRACTION_AREA_TOLERANCE], start: 0))
                        {
                            List<TextExtractionArea?>? targetAreasInfo = null;

                            if (index < textExtractionAreasInfos.Count) { targetAreasInfo = textExtractionAreasInfos[index]; }
                            while (textExtractionAreasInfos.Count <= index) { textExtractionAreasInfos.Add(null); }

                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                if (targetAreasInfo == null) { targetAreasInfo = new List<TextExtractionArea?>(); }

                                try
                                {
                                    foreach (Match match in regex.Matches(text))
                                    {
                                        // The rectangle is the square of side 2t around the
                                        // centre; "100 50 3" gives X 97, Y 47, width 6 and height
                                        // 6.
                                        var tolerance = (float)Math.Round(float.Parse(match.Groups[3].Value), 2);
                                        targetAreasInfo.Add(new TextExtractionArea
                                        {
                                            X = (float)Math.Round(float.Parse(match.Groups[1].Value), 2) - tolerance,
                                            Y = (float)Math.Round(float.Parse(match.Groups[2].Value), 2) - tolerance,
                                            Width = tolerance * 2,
                                            Height = tolerance * 2
                                        });
                                    }
                                }
                                catch
                                {
                                    Result(9, "テキスト抽出範囲は3つの数値(単位はmm)で指定してください。(3つの数値を1セットとして複数セット指定可能) " + text);
                                    return;
                                }

                                if (targetAreasInfo.Count == 0) { targetAreasInfo = null; }
                            }

                            if (targetAreasInfo != null) { textExtractionAreasInfos[index] = targetAreasInfo; }
                        }
                    }

                    var requiredCount = (0 < outputUserDataFileName.Length) ? textExtractionPageNos.Count : textExtractionFileNames.Count;
                    if (textExtractionAreasInfos.Count < requiredCount)
                    {
                        var diffCount = requiredCount - textExtractionAreasInfos.Count;
                        foreach (var index in Library.Standard.Range(diffCount))
                        {
                            textExtractionAreasInfos.Add(null);
                        }
                    }
                }

                // 追加画像
                var additionalImages = new List<ImageFileInfo>();
                // Image arguments come in groups of four: file, page, x and y in millimetres from
                // the top-left of the page. Items absent at the end default to page 1 at (0, 0),
                // so -ai stamp.png 2 places the image on page 2 at the corner.
                if (switches.ContainsKey(Program.SWITCH_ADD_IMAGE))
                {
                    var items = switches[Program.SWITCH_ADD_IMAGE];
                    for (var i = 0; i < items.Count; i += 4)
                    {
                        var imageFileName = ((i + 0) < items.Count) ? items[i + 0] : "";
                        var pageNo = ((i + 1) < items.Count) ? items[i + 1] : "1";
                        var x = ((i + 2) < items.Count) ? items[i + 2] : "0";
                        var y = ((i + 3) < items.Count) ? items[i + 3] : "0";

                        // Checking stops at the first bad group: a nonexistent file is code 15, a
                        // page that is not an integer of 1 or more is code 16, and a non-numeric x
                        // or y is code 17.
                        if (!File.Exists(imageFileName))
                        {
                            Result(15, "指定された追加画像ファイルは存在しません。 " + imageFileName);
                            return;
                        }
                        if (!int.TryParse(pageNo, out var page)
                                || (0 >= page))
                        {
                            Result(16, "画像ファイル追加ページは1以上の整数を指定してください。 " + pageNo);
                            return;
                        }
                        // x and y are parsed as floats and rounded to two decimals before storing.
                        if (!float.TryParse(x, out var xx)
                                || !float.TryParse(y, out var yy))
                        {
                            Result(17, "画像ファイル追加位置は整数を指定してください。 " + x + ", " + y);
                            return;
                        }
                        additionalImages.Add(new ImageFileInfo
                        {
                            ImageFileName = imageFileName,
                            PageNo = page,
                            X = (float)Math.Round(xx, 2),
                            Y = (float)Math.Round(yy, 2)
                        });
                    }
                }

                // ページ分割ベースファイル名
                var paginationBaseFileName = "";
                if (switches.ContainsKey(Program.SWITCH_PAGINATION_BASE_FILENAME)
                        && (0 < switches[Program.SWITCH_PAGINATION_BASE_FILENAME].Count))
                {
                    paginationBaseFileName = switches[Program.SWITCH_PAGINATION_BASE_FILENAME][0];
                }

                // ページ分割ページ
                var paginationPageNos = new List<int>();
                // Split pages must be integers of 1 or more (code 10); duplicates are dropped
                // here, and page 1 and one past the last page are added later as boundaries.
                if (switches.ContainsKey(Program.SWITCH_PAGINATION_PAGE_NO)
                        && (0 < switches[Program.SWITCH_PAGINATION_PAGE_NO].Count))
                {
                    foreach (var item in switches[Program.SWITCH_PAGINATION_PAGE_NO])
                    {
                        if (int.TryParse(item, out var pageNo)
                                && (0 < pageNo))
                        {
                            if (!paginationPageNos.Contains(pageNo))
                            {
                                paginationPageNos.Add(pageNo);
                            }
                        }
                        else
                        {
                            Result(10, "ページ分割ページは1以上の整数を指定してください。 " + item);
                            return;
                        }
                    }
                }

                // Dumps the resolved and padded parameter lists before any file is processed.
                if (debug && (debugLog != null))
                {
                    debugLog.WriteLine("textExtractionFileNames");
                    foreach (var item in textExtractionFileNames)
                    {
                        debugLog.WriteLine(item ?? "");
                    }
                    debugLog.WriteLine("");
                    debugLog.WriteLine("textExtractionPageNos");
                    foreach (var item in textExtractionPageNos)
                    {
                        debugLog.WriteLine($"{item}");
                    }
                    debugLog.WriteLine("");
                    debugLog.WriteLine("textExtractionModes");
                    foreach (var item in textExtractionModes)
                    {
                        debugLog.WriteLine($"{item}");
                    }
                    debugLog.WriteLine("");
                    debugLog.WriteLine("textExtractionAreasInfos");
                    foreach (var item in textExtractionAreasInfos)
                    {
                        if (item != null)
                        {
                            foreach (var targetAreas in item)
                            {
                                debugLog.WriteLine($"{targetAreas!.X} {targetAreas.Y} {targetAreas.Width} {targetAreas.Height}");
                            }
                        }
                        else
                        {
                            debugLog.WriteLine("null");
                        }
                        debugLog.WriteLine("");
                    }
                    debugLog.WriteLine("paginationBaseFileName: " + paginationBaseFileName);
                    debugLog.WriteLine("paginationPageNos: " + string.Join(" ", paginationPageNos));
                    debugLog.WriteLine("");
                }

                // 全ページ分割
                var paginationAllPagesPagesPerFile = 0;
                // -pnap alone means one page per part; a given value must be an integer of 1 or
                // more (code 20). It takes effect only when neither -pntm nor -pnp produced split
                // pages.
                if (switches.ContainsKey(Program.SWITCH_PAGINATION_ALL_PAGES))
                {
                    paginationAllPagesPagesPerFile = 1;
                    if (0 < switches[Program.SWITCH_PAGINATION_ALL_PAGES].Count)
                    {
                        var srcPagesPerFile = switches[Program.SWITCH_PAGINATION_ALL_PAGES][0];
                        if (!int.TryParse(srcPagesPerFile, out paginationAllPagesPagesPerFile)
                                || (0 >= paginationAllPagesPagesPerFile))
                        {
                            Result(20, "全ページ分割の分割ページ数は1以上の数値を指定してください。 '" + srcPagesPerFile + "'");
                            if (debug && (debugLog != null))
                            {
                                debugLog.WriteLine("");
                            }
                            return;
                        }
                    }
                }

                // 束ねPDFファイル名
                var bundlePdfFileName = "";
                if (switches.ContainsKey(Program.SWITCH_BUNDLE_PDF_FILENAME)
                        && (0 < switches[Program.SWITCH_BUNDLE_PDF_FILENAME].Count))
                {
                    bundlePdfFileName = switches[Program.SWITCH_BUNDLE_PDF_FILENAME][0];
                }

                // 束ね位置
                var bundlePosition = BundlePosition.Tail;
                // The bundle position is case-insensitive and defaults to Tail; anything other
                // than head or tail is code 14.
                if (switches.ContainsKey(Program.SWITCH_BUNDLE_POSITION)
                        && (0 < switches[Program.SWITCH_BUNDLE_POSITION].Count))
                {
                    var temp = switches[Program.SWITCH_BUNDLE_POSITION][0];
                    switch (temp.ToLower())
                    {
                        case "head":
                            bundlePosition = BundlePosition.Head;
                            break;
                        case "tail":
                            bundlePosition = BundlePosition.Tail;
                            break;
                        default:
                            Result(14, "指定された束ね位置は使用できません。 " + temp);
                            return;
                    }
                }

                // 削除ページ
                RangeList? removedPageInfo = null;
                // All -rp arguments go into one RangeList; any piece it cannot read throws, and
                // that exception's message is reported with code 18.
                if (switches.ContainsKey(Program.SWITCH_REMOVE_PAGE_NO)
                        && (0 < switches[Program.SWITCH_REMOVE_PAGE_NO].Count))
                {
                    try
                    {
                        removedPageInfo = new RangeList(switches[Program.SWITCH_REMOVE_PAGE_NO]);
                    }
                    catch (Exception ex)
                    {
                        Result(18, "削除ページの解析に失敗しました。 " + ex.Message);
                        return;
                    }
                }

                // 康熙部首からCJK統合漢字への変換
                var convertKangxiRadicalsToCjkUnifiedIdeographsSw = true;
                // Conversion is on by default; on, true and 1 in any case keep it on and every
                // other value turns it off, so an unknown value disables it instead of failing.
                if (switches.ContainsKey(Program.SWITCH_KANGXI_TO_CJK)
                        && (0 < switches[Program.SWITCH_KANGXI_TO_CJK].Count))
                {
                    var str = switches[Program.SWITCH_KANGXI_TO_CJK][0].ToLower();
                    if ((str == "on") || (str == "true") || (str == "1"))
                    {
                        convertKangxiRadicalsToCjkUnifiedIdeographsSw = true;
                    }
                    else
                    {
                        convertKangxiRadicalsToCjkUnifiedIdeographsSw = false;
                    }
                }

                // 用意すべきファイル確認
                string? qpdfModuleFileName = null;
                // qpdf is needed for normalization, any Info dictionary work and page removal,
                // because a save after page removal is normalized again. It is looked for next to
                // the entry assembly first and then in its qpdf subfolder; the first existing path
                // wins, and none found is code 23.
                if (normalizationSw ||
                        !string.IsNullOrWhiteSpace(outputCustomPropertyFileName)
                        || (0 < additionalCustomProperties.Count)
                        || (0 < removedCustomPropertyNames.Count)
                        || (removedPageInfo != null))
                {
                    var entryFolderName = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly()!.Location)!;
                    var optionPaths = new string[] {
                            Library.IO.Path.Combine(entryFolderName, QPDF_MODULE_FILENAME),
                            Library.IO.Path.Combine(entryFolderName, QPDF_MODULE_FOLDER, QPDF_MODULE_FILENAME),
                        };
                    for (var index = 0; index < optionPaths.Length; index++)
                    {
                        var optionPath = optionPaths[index];
                        if (File.Exists(optionPath))
                        {
                            qpdfModuleFileName = optionPath;
                            break;
                        }
                    }

                    if (string.IsNullOrEmpty(qpdfModuleFileName))
                    {
                        Result(23, $"qpdfモジュールファイルが存在しません。 '{QPDF_MODULE_FILENAME}'");
                        return;
                    }
                }

                // Normalized copy of the input, or null when none is made; later code opens and
                // copies normalizedPdfFileName ?? pdfFileName, so the input file is only read
                // until the final copy at the end.
                string? normalizedPdfFileName = null;
                // Page removal alone does not normalize before opening; only -nmlz and the
                // property switches do.
                if (normalizationSw ||
                        !string.IsNullOrWhiteSpace(outputCustomPropertyFileName)
                        || (0 < additionalCustomProperties.Count)
                        || (0 < removedCustomPropertyNames.Count))
                {

                    normalizedPdfFileName = normalizePdf(pdfFileName, "PDFファイルオープン前の");
                    // normalizePdf has already called Result with code 24 when it returns null.
                    if (normalizedPdfFileName == null) { return; }
                }

                // カスタムプロパティ操作
                // 文書プロパティ
                var documentPropertyStrings = new Dictionary<string, string>();
                // Both maps are keyed by Info entry name without the leading slash: the first
                // holds the text after qpdf's type prefix, the second the prefix letter such as u
                // or b, or an empty string for a value without prefix. They are filled here and
                // read again when the property files are written.
                var documentPropertyTypes = new Dictionary<string, string>();
                // カスタムプロパティ追加数
                var addCustomPropertyCount = 0;
                // カスタムプロパティ削除数
                var removeCustomPropertyCount = 0;
                // The Info dictionary is read whenever properties are to be listed, added or
                // removed; addCustomPropertyCount and removeCustomPropertyCount stay 0 otherwise,
                // which later tells the save step that no property changed.
                if (!string.IsNullOrWhiteSpace(outputCustomPropertyFileName)
                        || (0 < additionalCustomProperties.Count)
                        || (0 < removedCustomPropertyNames.Count))
                {
                    var exitCode = -1;
                    ProcessStartInfo? psi = null;

                    var dataLines = new List<string>();

                    // Template for a new indirect object in qpdf's JSON update format, holding the
                    // entries from getSetKeyValue; the trailing comma lets it sit before the
                    // existing trailer key.
                    var objectFormat = "\"obj:{0} 0 R\": {{ \"value\": {{ {1} }} }},";
                    // Trailer entry that points /Info at the new object; the trailing comma lets
                    // it precede the existing trailer entries.
                    var infoFormat = "\"/Info\": \"{0} 0 R\",";
                    // Finds the highest object number qpdf reports, used to choose a number for a
                    // new Info object.
                    var reMaxObjectId = new Regex(@"""maxobjectid""\s*:\s*(\d+)");
                    var maxObjectId = 0;
                    // These two line patterns assume qpdf prints "trailer": { and "value": { each
                    // on a line of its own.
                    var reTrailer = new Regex(@"^\s*""trailer""\s*:\s*\{\s*$");
                    var trailerKeyIndex = 0;
                    var reValue = new Regex(@"^\s*""value""\s*:\s*\{\s*$");
                    var valueKeyIndex = 0;
                    // Captures the reference stored in the trailer's /Info entry, such as 5 0 R,
                    // which is passed back to qpdf as a --json-object selector.
                    var reInfo = new Regex(@"""/Info""\s*:\s*""(.+)"",?");

                    // Stays empty when the trailer has no /Info entry; that case creates a new
                    // Info object instead of editing one.
                    var infoObjectCode = string.Empty;

                    // qpdf --json-object=trailer --json-output xxx.pdf
                    exitCode = -1;
                    // Asks qpdf for the trailer as JSON on standard output, read as UTF-8; every
                    // output line is kept in dataLines so it can be edited and fed back.
                    psi = new ProcessStartInfo()
                    {
                        FileName = qpdfModuleFileName,
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        Arguments = "\"" + normalizedPdfFileName + "\" \"--json-object=trailer\" --json-output -",
                        RedirectStandardOutput = true,
                        StandardOutputEncoding = Encoding.UTF8,
                    };
                    using (var p = new Process() { StartInfo = psi })
                    {
                        p.Start();
                        Match? dataMatch = null;
                        // Only the first /Info match and the first non-zero maxobjectid are taken;
                        // later lines cannot replace them.
                        foreach (var line in Library.IO.File.Iterate(p.StandardOutput))
                        {
                            dataLines.Add(line);

                            if (string.IsNullOrWhiteSpace(infoObjectCode))
                            {
                                dataMatch = reInfo.Match(line);
                                if (dataMatch.Success)
                                {
                                    infoObjectCode = dataMatch.Groups[1].Value;
                                }
                            }

                            if (maxObjectId == 0)
                            {
                                dataMatch = reMaxObjectId.Match(line);
                                if (dataMatch.Success)
                                {
                                    maxObjectId = int.Parse(dataMatch.Groups[1].Value);
                                }
                            }

                            // trailerKeyIndex is the index of the "trailer" line itself, and
                            // valueKeyIndex the index just after the first "value": { line that
                            // follows it, which is where a new first entry of the trailer
                            // dictionary goes. Zero in either means not found.
                            if ((trailerKeyIndex == 0) && reTrailer.IsMatch(line))
                            {
                                trailerKeyIndex = dataLines.Count - 1;
                            }
                            if ((0 < trailerKeyIndex) && (valueKeyIndex == 0) && reValue.IsMatch(line))
                            {
                                valueKeyIndex = dataLines.Count;
                            }
                        }
                        // Standard output is read to the end before WaitForExit, so a full output
                        // pipe cannot stall qpdf.
                        p.WaitForExit();
                        exitCode = p.ExitCode;
                    }

                    // A non-zero qpdf exit code, or a trailer layout the patterns did not find, is
                    // code 25 and ends the run.
                    if (exitCode != 0)
                    {
                        Result(25, $"qpdfモジュールによる文書プロパティの取得に失敗しました。(trailer情報の取得に失敗しました) '{pdfFileName}' '{normalizedPdfFileName}' exitCode: {exitCode}");
                        return;
                    }

                    if ((trailerKeyIndex == 0) || (valueKeyIndex == 0))
                    {
                        Result(25, $"qpdfモジュールによる文書プロパティの取得に失敗しました。(trailer情報の取得に失敗しました) '{pdfFileName}' '{normalizedPdfFileName}' trailerKeyIndex: {trailerKeyIndex} valueKeyIndex: {valueKeyIndex}");
                        return;
                    }
                    else
                    {
                        var tempFileName = "";
                        var jsonFileName = "";

                        // No Info dictionary yet: removals have nothing to act on, so only
                        // additions are applied, and nothing is rewritten when no custom property
                        // was added.
                        if (string.IsNullOrWhiteSpace(infoObjectCode))
                        {
                            // 操作
                            addCustomProperties();
                            if (0 < addCustomPropertyCount)
                            {
                                // tempFileName receives the edited JSON and jsonFileName receives
                                // the PDF that qpdf writes; both are registered for deletion.
                                tempFileName = Path.GetTempFileName();
                                removeTempFileNames.Add(tempFileName);

                                jsonFileName = Path.GetTempFileName();
                                removeTempFileNames.Add(jsonFileName);

                                using (var sw = new StreamWriter(tempFileName, false, new UTF8Encoding(false)))
                                {
                                    // The new object number is one past the highest reported, or
                                    // 65535 when qpdf reported none.
                                    var objectID = ((0 < maxObjectId) ? (maxObjectId + 1) : 65535);
                                    // The /Info reference goes in first because valueKeyIndex lies
                                    // after trailerKeyIndex; inserting the object line first would
                                    // push the trailer's value position down by one line.
                                    dataLines.Insert(valueKeyIndex, string.Format(infoFormat, objectID));
                                    dataLines.Insert(trailerKeyIndex, string.Format(objectFormat, objectID, getSetKeyValue()));
                                    // Written as UTF-8 without a byte order mark, lines joined
                                    // with \n.
                                    sw.Write(string.Join("\n", dataLines));
                                }

                                // qpdf reads the normalized PDF, applies the JSON as an update and
                                // writes a new PDF to jsonFileName; a non-zero exit code is code
                                // 26.
                                psi = new ProcessStartInfo
                                {
                                    FileName = qpdfModuleFileName,
                                    CreateNoWindow = true,
                                    UseShellExecute = false,
                                    Arguments = $"\"{normalizedPdfFileName}\" \"--update-from-json={tempFileName}\" \"{jsonFileName}\""
                                };
                                exitCode = -1;
                                using (var p = new Process() { StartInfo = psi })
                                {
                                    p.Start();
                                    p.WaitForExit();
                                    exitCode = p.ExitCode;
                                }

                                if (exitCode != 0)
                                {
                                    Result(26, $"qpdfモジュールによる文書プロパティの設定に失敗しました。(trailer情報とInfo情報の書き込みに失敗しました) '{pdfFileName}' '{normalizedPdfFileName}'");
                                    return;
                                }

                                // 更新したPDFファイルで上書き
                                try
                                {
                                    // The updated PDF replaces the normalized copy, not the input;
                                    // the input is overwritten only at the end, when a later save
                                    // happens.
                                    Library.IO.File.Copy(jsonFileName, normalizedPdfFileName,
                                        behaviorWhenFileExists: Library.IO.File.BehaviorWhenFileExists.Overwrite,
                                        destinationType: Library.IO.File.DestinationType.File);
                                }
                                catch
                                {
                                    Result(26, "qpdfモジュールによる文書プロパティの設定に失敗しました。(PDFファイルのコピーに失敗しました) '" + pdfFileName + "' '" + normalizedPdfFileName + "'");
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // Matches one Info entry line "/Name": "value": group 1 is the name,
                            // groups 2 and 3 are the type letter and text for a value of the form
                            // x:text, and group 4 is the whole value otherwise. For example
                            // "/Title": "u:Report" gives type u and text Report.
                            var entriesRe = new Regex(@"""/(.+)""\s*:\s*""(?:(.):(.*)|(.*))"",?");

                            // Receives every line of the Info object output except the entries,
                            // which are moved into the maps; the entries are later rebuilt from
                            // the maps as one line.
                            var infoLines = new List<string>();

                            // Reused to mark where the entries stood in infoLines: the index of
                            // the first non-entry line read after at least one entry.
                            valueKeyIndex = 0;

                            exitCode = -1;
                            psi = new ProcessStartInfo { FileName = qpdfModuleFileName, CreateNoWindow = true, UseShellExecute = false };
                            // Fetches only the Info object, by the reference taken from the
                            // trailer.
                            psi.Arguments = $"\"{normalizedPdfFileName}\" \"--json-object={infoObjectCode}\" --json-output -";
                            psi.RedirectStandardOutput = true;
                            psi.StandardOutputEncoding = Encoding.UTF8;
                            using (var p = new Process() { StartInfo = psi })
                            {
                                p.Start();
                                foreach (var line in Library.IO.File.Iterate(p.StandardOutput))
                                {
                                    var entriesMatch = entriesRe.Match(line);
                                    if (entriesMatch.Success)
                                    {
                                        var key = entriesMatch.Groups[1].Value;
                                        var type = entriesMatch.Groups[2].Value;
                                        var typedValue = entriesMatch.Groups[3].Value;
                                        var value = entriesMatch.Groups[4].Value;
                                        // An entry without a type prefix keeps its whole value and
                                        // an empty type, which getSetKeyValue writes back without
                                        // a prefix.
                                        if (string.IsNullOrWhiteSpace(type))
                                        {
                                            documentPropertyStrings[key] = value;
                                            documentPropertyTypes[key] = string.Empty;
                                        }
                                        else
                                        {
                                            documentPropertyStrings[key] = typedValue;
                                            documentPropertyTypes[key] = type;
                                        }
                                        continue;
                                    }

                                    infoLines.Add(line);
                                    if ((valueKeyIndex == 0) && (0 < documentPropertyStrings.Count))
                                    {
                                        valueKeyIndex = infoLines.Count - 1;
                                    }
                                }
                                p.WaitForExit();
                                exitCode = p.ExitCode;
                            }

                            if (exitCode != 0)
                            {
                                Result(25, $"qpdfモジュールによる文書プロパティの取得に失敗しました。(Info情報の取得に失敗しました) '{pdfFileName}' '{normalizedPdfFileName}'");
                                return;
                            }

                            // 操作
                            addCustomProperties();
                            // Additions run before removals, so a name given to both -acp and -rcp
                            // ends up removed; names in the standard Info table are skipped by
                            // both.
                            removeCustomProperties();
                            // The Info object is rewritten only when at least one entry was added
                            // or actually removed; -rcp of an absent name changes nothing.
                            if ((0 < (addCustomPropertyCount)) || (0 < removeCustomPropertyCount))
                            {
                                tempFileName = Path.GetTempFileName();
                                removeTempFileNames.Add(tempFileName);
                                jsonFileName = Path.GetTempFileName();
                                removeTempFileNames.Add(jsonFileName);

                                using (var sw = new StreamWriter(tempFileName, false, new UTF8Encoding(false)))
                                {
                                    // All entries, old and new, are inserted as one line where the
                                    // original entries stood, so the object's surrounding lines
                                    // stay as qpdf printed them.
                                    infoLines.Insert(valueKeyIndex, getSetKeyValue());
                                    sw.Write(string.Join("\n", infoLines));
                                }

                                psi = new ProcessStartInfo
                                {
                                    FileName = qpdfModuleFileName,
                                    CreateNoWindow = true,
                                    UseShellExecute = false
                                };
                                psi.Arguments = $"\"{normalizedPdfFileName}\" \"--update-from-json={tempFileName}\" \"{jsonFileName}\"";
                                exitCode = -1;
                                using (var p = new Process() { StartInfo = psi })
                                {
                                    p.Start();
                                    p.WaitForExit();
                                    exitCode = p.ExitCode;
                                }

                                if (exitCode != 0)
                                {
                                    Result(26, $"qpdfモジュールによる文書プロパティの設定に失敗しました。(Info情報の書き込みに失敗しました) '{pdfFileName}' '{normalizedPdfFileName}'");
                                    return;
                                }

                                try
                                {
                                    Library.IO.File.Copy(jsonFileName, normalizedPdfFileName,
                                        behaviorWhenFileExists: Library.IO.File.BehaviorWhenFileExists.Overwrite,
                                        destinationType: Library.IO.File.DestinationType.File);
                                }
                                catch
                                {
                                    Result(26, $"qpdfモジュールによる文書プロパティの設定に失敗しました。(PDFファイルのコピーに失敗しました) '{pdfFileName}' '{normalizedPdfFileName}'");
                                    return;
                                }
                            }
                        }
                    }
                }

                //--------------------------------
                // PDFファイルオープン
                //--------------------------------
                FileStream? pdfFs = null;
                // Opens the normalized copy when there is one, otherwise the input, for reading
                // only. Returning false marks a failed attempt for Retry; only an exception of
                // exactly type IOException, such as a sharing violation, is treated so, while
                // subclasses such as FileNotFoundException escape to the outer catch and become
                // code 99.
                Func<bool> openStream = () =>
                {
                                    try
                                    {
                                        pdfFs = new FileStream((normalizedPdfFileName ?? pdfFileName)!,
                                            FileMode.Open, FileAccess.Read);
                                        if (debug && (debugLog != null))
                                        {
                                            debugLog.ElapsedWriteLine("PDFファイル読み込み [" + (normalizedPdfFileName ?? pdfFileName) + "]");
                                        }
                                    }
                                    catch (IOException ex) when (ex.GetType() == typeof(IOException))
                                    {
                                        return false;
                                    }
                                    return true;
                };
                // Success is judged only by whether pdfFs was assigned; if no attempt opened the
                // file, the run ends with code 11.
                Library.Standard.Retry(openStream);
                if (pdfFs == null)
                {
                    Result(11, "読み込みリトライ回数を超えました。指定されたPDFファイルは読み込めませんでした。 '" + (normalizedPdfFileName ?? pdfFileName) + "'");
                    if (debug && (debugLog != null))
                    {
                        debugLog.WriteLine("");
                    }
                    return;
                }

                //--------------------------------
                // 出力関連処理
                //--------------------------------
                string? tempStandardFileName = null;
                // Temporary output paths and save flags are filled inside the document scope and
                // used after the streams close, because the final copies over real targets must
                // happen once the input file is no longer open.
                string? tempIncrementalFileName = null;
                string? tempBundleFileName = null;
                var standardSaveCompleted = false;
                var incrementalSaveCompleted = false;
                var bundleSaveCompleted = false;
                // Name of the split output when the split produced exactly one part; it is cleared
                // when more than one part is written.
                string? paginationResultIs1FileName = null;
                // Everything that reads or changes the document happens inside this scope:
                // extraction, images, splitting, bundling and page removal, in that order.
                // Splitting and bundling therefore see added images but not removed pages.
                using (pdfFs)
                {
                    using var document = PdfDocument.Open(pdfFs);

                    // Removes line breaks from property values so each property stays on one
                    // output line.
                    Regex? reLineBreak = new Regex(@"[\r\n]+");
                    // Matches each two-digit hex pair when decoding b-typed values.
                    Regex? reByte = new Regex(@"(?i:[0-9a-f]{2})");
                    // Matches a PDF date D:YYYYMMDDHHmmSS with an optional +HH'mm' or -HH'mm'
                    // offset; convertQpdfJsonValue below uses it to turn dates into yyyy/MM/dd
                    // HH:mm:ss shifted to UTC+9. A date in any other form, such as one ending in
                    // Z, is returned unchanged.
                    Regex? reDateTimeValue = new Regex(@"^D:(\d{4})(\d{2})(\d{2})(\d{2})(\d{2})(\d{2})(?:([\+\-])(\d{2})'(\d{2})')?$");

                    string convertQpdfJsonValue(string type, string value)
                    {
                        // カスタムプロパティ
                        if (type == "b")
                        {
                            // hex string
                            var buffer = new byte[value.Length];
                            // A b-typed value is decoded pair by pair into bytes and read as
                            // UTF-8, stopping at the first zero byte. The buffer has one byte per
                            // input character, at least twice the number of pairs, so the length
                            // check only bounds the loop.
                            var index = 0;
                            foreach (var m in from m in reByte.Matches(value).Cast<Match>() select m.Value)
                            {
                                var cb = byte.Parse(m, System.Globalization.NumberStyles.HexNumber);
                                if (cb == 0)
                                {
                                    break;
                                }
                                buffer[index++] = cb;
                                if (buffer.Length <= index)
                                {
                                    break;
                                }
                            }
                            value = Encoding.UTF8.GetString(buffer, 0, index);
                        }

                        // 日付型
                        var match = reDateTimeValue.Match(value);
                        if (!match.Success)
                        {
                            return value;
                        }

                        // 日付型の場合に、JST表示になるように、値の変更を行っておく
                        // GMT +09:00 の場合は +09:00 を加算するイメージ
                        var year = match.Groups[1].Value;
                        var month = match.Groups[2].Value;
                        var day = match.Groups[3].Value;
                        var hour = match.Groups[4].Value;
                        var min = match.Groups[5].Value;
                        var sec = match.Groups[6].Value;
                        var pm = match.Groups[7].Value;
                        var diffHour = match.Groups[8].Value;
                        var diffMin = match.Groups[9].Value;
                        if (!DateTime.TryParse($"{year}/{month}/{day} {hour}:{min}:{sec}", out var dt))
                        {
                            return value;
                        }
                        // A date without offset is treated as UTC and gets nine hours added, so a
                        // midnight value is shown as 09:00:00.
                        if (string.IsNullOrWhiteSpace(pm)
                                && string.IsNullOrWhiteSpace(diffHour)
                                && string.IsNullOrWhiteSpace(diffMin))
                        {
                            dt = dt.Add(new TimeSpan(9, 0, 0));
                        }
                        else
                        {
                            if (!TimeSpan.TryParse(diffHour + ":" + diffMin + ":00", out var ts))
                            {
                                return value;
                            }
                            // For an offset the shift works out as nine hours minus the signed
                            // offset: +09'00' gives 0 and leaves the value as is, +05'00' gives
                            // +4h, and -05'00' gives ts = -9h - 5h = -14h, then -14h × -1 = +14h.
                            ts = new TimeSpan(9, 0, 0) * ((pm == "-") ? -1 : 1) - ts;
                            dt = dt.Add(ts * ((pm == "-") ? -1 : 1));
                        }
                        return dt.ToString("yyyy/MM/dd HH:mm:ss");
                    }

                    // ユーザーデータファイル出力
                    if (0 < outputUserDataFileName.Length)
                    {
                        // Creates the parent folder first, since the writer only creates the file.
                        createFolderIfNotExists(outputUserDataFileName);

                        // User data layout, Shift_JIS encoded: a FileName line, the optional
                        // DocumentProperty and CustomProperty sections, PageCount, then the
                        // optional Pages section with one tab-indented page number followed by
                        // that page's items indented by two tabs.
                        using (var sw = new StreamWriter(outputUserDataFileName, false, Encoding.GetEncoding("Shift_JIS")))
                        {
                            // ユーザーデータファイル情報出力
                            sw.WriteLine("FileName" + "\t" + pdfFileName);

                            // DocumentPropertyとCustomProperty
                            if (0 < outputCustomPropertyFileName.Length)
                            {
                                // DocumentProperty
                                sw.WriteLine("DocumentProperty");
                                // Entries come from the Info dictionary read through qpdf, already
                                // including this run's additions and removals; standard names go
                                // in the first section and all others in the second, each value
                                // passed through convertQpdfJsonValue with line breaks removed.
                                foreach (var (key, value) in documentPropertyStrings)
                                {
                                    if (isCustomProperty(key))
                                    {
                                        // DocumentPropertyのみ
                                        continue;
                                    }
                                    sw.WriteLine("\t" + key + "\t" + reLineBreak.Replace(convertQpdfJsonValue(documentPropertyTypes[key], value), ""));
                                }

                                // CustomProperty
                                sw.WriteLine("CustomProperty");
                                foreach (var (key, value) in documentPropertyStrings)
                                {
                                    if (isCustomProperty(key))
                                    {
                                        // カスタムプロパティのみ
                                        sw.WriteLine("\t" + key + "\t" + reLineBreak.Replace(convertQpdfJsonValue(documentPropertyTypes[key], value), ""));
                                    }
                                }
                            }

                            // PageCount
                            sw.WriteLine($"PageCount\t{document.Pages.Count}");

                            // Pages are written only when -tef was given as a flag in user data
                            // mode; PageCount and page numbers refer to the document as opened,
                            // before any page removal.
                            if (0 < textExtractionFileNames.Count)
                            {
                                // テキスト抽出
                                sw.WriteLine("Pages");

                                IEnumerable<int> pageNos;
                                // An empty page list means every page from 1 to the page count.
                                if (textExtractionPageNos.Count <= 0)
                                {
                                    pageNos = Library.Standard.Range(1, document.Pages.Count + 1);
                                }
                                else
                                {
                                    pageNos = textExtractionPageNos;
                                }
                                foreach (var (index, pageNo) in Library.Standard.Enumerate(pageNos, start: 0))
                                {
                                    var pageIndex = pageNo - 1;
                                    // With pages listed, each page takes the mode and area slot at
                                    // its own position; with none listed, every page uses the
                                    // first mode and first area slot, or Text and the whole page
                                    // when those lists are empty.
                                    var textExtractionMode = (0 < textExtractionPageNos.Count) ? textExtractionModes[index] : ((0 < textExtractionModes.Count) ? textExtractionModes[0] : TextExtractionMode.Text);
                                    var textExtractionAreas = (0 < textExtractionPageNos.Count) ? textExtractionAreasInfos[index] : ((0 < textExtractionAreasInfos.Count) ? textExtractionAreasInfos[0] : null);
                                    // Any format type forces TextPosition, since the xy and key
                                    // layouts parse the five tab-separated fields that only that
                                    // mode produces.
                                    if (!string.IsNullOrWhiteSpace(userDataFormatType))
                                    {
                                        textExtractionMode = TextExtractionMode.TextPosition;
                                    }

                                    // Page numbers beyond the document are skipped without a page
                                    // line or an error.
                                    if (document.Pages.Count < pageNo)
                                    {
                                        // ページ無し
                                        continue;
                                    }
                                    if (debug && (debugLog != null))
                                    {
                                        var page = document.Pages[pageIndex];
                                        debugLog.WriteLine("pageNo: " + pageNo);
                                        debugLog.WriteLine("pageIndex: " + pageIndex);
                                        debugLog.WriteLine("page.MediaBox.Width: " + page.MediaBox.Width);
                                        debugLog.WriteLine("page.MediaBox.Height: " + page.MediaBox.Height);
                                        debugLog.WriteLine("page.MediaBox.Width (mm): " + PointToMillimeter((float)page.MediaBox.Width));
                                        debugLog.WriteLine("page.MediaBox.Height (mm): " + PointToMillimeter((float)page.MediaBox.Height));
                                        debugLog.WriteLine("textExtractionMode: " + textExtractionMode);
                                        debugLog.WriteLine("");
                                    }
                                    sw.WriteLine("\t" + pageNo);

                                    // Each call starts a fresh reader thread; a timeout on any
                                    // page throws out of this loop and ends the whole run with
                                    // code 27.
                                    IEnumerable<string> texts = extractText(document, document.Pages[pageIndex], textExtractionMode, textExtractionAreas);
                                    // Kangxi conversion runs after extraction, so area filtering
                                    // is unaffected and only the word text changes.
                                    if (convertKangxiRadicalsToCjkUnifiedIdeographsSw)
                                    {
                                        texts = KangxiRadicalsToCjkUnifiedIdeographs(texts);
                                    }
                                    var itemPrefix = "\t\t";
                                    // No format type, an empty string, falls to the default
                                    // branch.
                                    switch (userDataFormatType.ToLower())
                                    {
                                        case "xy":
                                            // X座標とY座標の値で纏める→ {XCoordinate: {YCoordinate: Text}} したコレクション
                                            var info = new Dictionary<decimal, Dictionary<decimal, string>>();
                                            // Builds X → (Y → text) from TextPosition lines,
                                            // coordinates in millimetres with two decimals; two
                                            // words at the same X and Y keep only the later one.
                                            foreach (var line in texts)
                                            {
                                                // {X座標}\t{Y座標}\t{幅}\t{高さ}\t{テキスト}
                                                var values = line.Split("\t");
                                                // Lines with fewer than five fields or coordinates
                                                // that do not parse are skipped.
                                                if (values.Length < 5)
                                                {
                                                    continue;
                                                }
                                                if (!decimal.TryParse(values[0], out var xCoordinate)
                                                        || !decimal.TryParse(values[1], out var yCoordinate))
                                                {
                                                    continue;
                                                }
                                                var text = values[4];
                                                if (!info.ContainsKey(xCoordinate))
                                                {
                                                    info[xCoordinate] = new Dictionary<decimal, string>();
                                                }
                                                info[xCoordinate][yCoordinate] = text;
                                            }

                                            // Writes X values in ascending order, each followed by
                                            // its Y values in ascending order with their texts.
                                            foreach (var (xCoordinate, yPart) in from a in info orderby a.Key select a)
                                            {
                                                sw.WriteLine($"{itemPrefix}{xCoordinate}");
                                                foreach (var (yCoordinate, text) in from a in yPart orderby a.Key select a)
                                                {
                                                    sw.WriteLine($"{itemPrefix}\t{yCoordinate}\t{text}");
                                                }
                                            }
                                            break;
                                        case "key":
                                            // 単純な配列
                                            //   1
                                            //	    Text	テキスト
                                            //	    X	X座標
                                            //	    Y	Y座標
                                            //	    Width	幅
                                            //	    Height	高さ
                                            foreach (var (no, line) in Library.Standard.Enumerate(texts, start: 0))
                                            {
                                                // Each item is numbered by its position in texts
                                                // plus one, so a skipped line leaves a gap in the
                                                // numbering.
                                                var values = line.Split("\t");
                                                if (values.Length < 5)
                                                {
                                                    continue;
                                                }
                                                if (!decimal.TryParse(values[0], out var xCoordinate)
                                                        || !decimal.TryParse(values[1], out var yCoordinate)
                                                        || !decimal.TryParse(values[2], out var width)
                                                        || !decimal.TryParse(values[3], out var height))
                                                {
                                                    continue;
                                                }
                                                var text = values[4];
                                                sw.WriteLine($"{itemPrefix}{no + 1}");
                                                sw.WriteLine($"{itemPrefix}\tText\t{text}");
                                                sw.WriteLine($"{itemPrefix}\tX\t{xCoordinate}");
                                                sw.WriteLine($"{itemPrefix}\tY\t{yCoordinate}");
                                                sw.WriteLine($"{itemPrefix}\tWidth\t{width}");
                                                sw.WriteLine($"{itemPrefix}\tHeight\t{height}");
                                            }
                                            break;
                                        // Without a format type the whole page goes on one Text
                                        // line: Text mode joins words with the marker [!Tab], and
                                        // TextPosition mode turns each line's tabs into [!Tab] and
                                        // ends every line with [!CrLf], so the value holds no real
                                        // tab or line break.
                                        default:
                                            string allText;
                                            switch (textExtractionMode)
                                            {
                                                case TextExtractionMode.Text:
                                                    allText = string.Join("[!Tab]", texts);
                                                    break;
                                                case TextExtractionMode.TextPosition:
                                                    var itemDelimiter = "[!CrLf]";
                                                    var tabDelimiter = "[!Tab]";
                                                    var lines = new List<string>();
                                                    foreach (var line in texts)
                                                    {
                                                        lines.Add(line.Replace("\t", tabDelimiter));
                                                    }
                                                    allText = string.Join(itemDelimiter, lines) + itemDelimiter;
                                                    break;
                                                default:
                                                    allText = "";
                                                    break;
                                            }
                                            sw.WriteLine(itemPrefix + "Text\t" + allText);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // カスタムプロパティだけ出力
                        if (0 < outputCustomPropertyFileName.Length)
                        {
                            // Without -ouf, -ocp writes only custom entries, one name and cleaned
                            // value per line separated by a tab; standard Info entries are left
                            // out.
                            createFolderIfNotExists(outputCustomPropertyFileName);

                            using (var sw = new StreamWriter(outputCustomPropertyFileName, false, Encoding.GetEncoding("Shift_JIS")))
                            {
                                foreach (var (key, value) in documentPropertyStrings)
                                {
                                    if (!isCustomProperty(key))
                                    {
                                        // カスタムプロパティのみ
                                        continue;
                                    }
                                    sw.WriteLine(key + "\t" + reLineBreak.Replace(convertQpdfJsonValue(documentPropertyTypes[key], value), ""));
                                }
                            }
                        }

                        // テキスト抽出
                        foreach (var (index, textExtractionFileName) in Library.Standard.Enumerate(textExtractionFileNames, start: 0))
                        {
                            // Positions line up across the four lists because each was padded to
                            // the file count above.
                            var pageNo = textExtractionPageNos[index];
                            var pageIndex = pageNo - 1;
                            var textExtractionMode = textExtractionModes[index];
                            var textExtractionAreas = textExtractionAreasInfos[index];

                            // A page beyond the document is skipped before its output file is
                            // created, so no file is written for it.
                            if (document.Pages.Count < pageNo)
                            {
                                // ページ無し
                                continue;
                            }

                            if (debug && (debugLog != null))
                            {
                                var page = document.Pages[pageIndex];
                                debugLog.WriteLine("pageNo: " + pageNo);
                                debugLog.WriteLine("pageIndex: " + pageIndex);
                                debugLog.WriteLine("page.MediaBox.Width: " + page.MediaBox.Width);
                                debugLog.WriteLine("page.MediaBox.Height: " + page.MediaBox.Height);
                                debugLog.WriteLine("page.MediaBox.Width (mm): " + PointToMillimeter((float)page.MediaBox.Width));
                                debugLog.WriteLine("page.MediaBox.Height (mm): " + PointToMillimeter((float)page.MediaBox.Height));
                                debugLog.WriteLine("");
                            }
                            // Each output file gets its folder created and is overwritten,
                            // Shift_JIS encoded.
                            createFolderIfNotExists(textExtractionFileName);

                            using (var sw = new StreamWriter(textExtractionFileName, false, Encoding.GetEncoding("Shift_JIS")))
                            {
                                IEnumerable<string> texts = extractText(document, document.Pages[pageIndex], textExtractionMode, textExtractionAreas);
                                if (convertKangxiRadicalsToCjkUnifiedIdeographsSw)
                                {
                                    texts = KangxiRadicalsToCjkUnifiedIdeographs(texts);
                                }
                                switch (textExtractionMode)
                                {
                                    case TextExtractionMode.Text:
                                        // Text mode puts the whole page on one tab-separated line,
                                        // or with areas one tab-joined group per area;
                                        // TextPosition writes one line per word.
                                        sw.WriteLine(string.Join("\t", texts));
                                        break;
                                    case TextExtractionMode.TextPosition:
                                        foreach (var line in texts)
                                        {
                                            sw.WriteLine(line);
                                        }
                                        break;
                                }
                            }
                        }
                    }

                    // 画像追加
                    var dirtyPageExists = false;
                    // Images are drawn into the in-memory document before splitting and bundling,
                    // and dirtyPageExists then forces the final save.
                    if (0 < additionalImages.Count)
                    {
                        foreach (var item in additionalImages)
                        {
                            // An image for a page beyond the document is skipped without error.
                            if (document.Pages.Count < item.PageNo)
                            {
                                // ページ無し
                                continue;
                            }

                            var page = document.Pages[item.PageNo - 1];
                            // The page height in points is needed to turn the top-down y value
                            // into PDF's bottom-up coordinate.
                            var pageHeight = (float)page.MediaBox.Height;
                            // Append mode draws over the existing page content.
                            using (var writer = page.GetWriter(PageWriteMode.Append))
                            {
                                // Loaded as Rgba32 through ImageSharp, so any format ImageSharp
                                // can decode is accepted.
                                using (var image = SixLabors.ImageSharp.Image.Load<SixLabors.ImageSharp.PixelFormats.Rgba32>(item.ImageFileName!))
                                {
                                    var metaData = image.Metadata;
                                    if (debug && (debugLog != null))
                                    {
                                        debugLog.ElapsedWriteLine("イメージ追加");
                                        debugLog.WriteLine("image.Width: " + image.Width);
                                        debugLog.WriteLine("image.Height: " + image.Height);
                                        debugLog.WriteLine("");
                                    }

                                    // Size starts in pixels and the switch below turns it into
                                    // points from the image's resolution metadata; for a unit not
                                    // handled there, such as aspect ratio only, the pixel counts
                                    // are used as points unchanged.
                                    var width = (float)image.Width;
                                    var height = (float)image.Height;

                                    // 1 ポイント = 1/72 インチ
                                    switch (metaData.ResolutionUnits)
                                    {
                                        case SixLabors.ImageSharp.Metadata.PixelResolutionUnit.PixelsPerInch:
                                            float InchToPoint = 72.0f;    // インチをポイントに変換
                                            // At 150 pixels per inch a 300-pixel-wide image
                                            // becomes 300 × 72 / 150 = 144 points, two inches.
                                            width *= InchToPoint / (float)metaData.HorizontalResolution;
                                            height *= InchToPoint / (float)metaData.VerticalResolution;
                                            if (debug && (debugLog != null))
                                            {
                                                debugLog.WriteLine("metaData.ResolutionUnits: " + metaData.ResolutionUnits);
                                                debugLog.WriteLine("");
                                                debugLog.WriteLine("metaData.HorizontalResolution: " + metaData.HorizontalResolution);
                                                debugLog.WriteLine("metaData.VerticalResolution: " + metaData.VerticalResolution);
                                                debugLog.WriteLine("");
                                                debugLog.WriteLine("inchToPoint: " + InchToPoint);
                                                debugLog.WriteLine("inchToPoint * metaData.HorizontalResolution: " + (InchToPoint * metaData.HorizontalResolution));
                                                debugLog.WriteLine("inchToPoint * metaData.VerticalResolution: " + (InchToPoint * metaData.VerticalResolution));
                                                debugLog.WriteLine("");
                                                debugLog.WriteLine("width: " + width);
                                                debugLog.WriteLine("height: " + height);
                                                debugLog.WriteLine("");
                                            }
                                            break;
                                        // About 2834.6 points per metre; 300 pixels at 5906 pixels
                                        // per metre, roughly 150 per inch, gives about 144 points.
                                        case SixLabors.ImageSharp.Metadata.PixelResolutionUnit.PixelsPerMeter:
                                            float MeterToPoint = 100.0f * 72.0f / 2.54f;    // メートルをポイントに変換
                                            width *= MeterToPoint / (float)metaData.HorizontalResolution;
                                            height *= MeterToPoint / (float)metaData.VerticalResolution;
                                            if (debug && (debugLog != null))
                                            {
                                                debugLog.WriteLine("metaData.ResolutionUnits: " + metaData.ResolutionUnits);
                                                debugLog.WriteLine("");
                                                debugLog.WriteLine("metaData.HorizontalResolution: " + metaData.HorizontalResolution);
                                                debugLog.WriteLine("metaData.VerticalResolution: " + metaData.VerticalResolution);
                                                debugLog.WriteLine("");
                                                debugLog.WriteLine("meterToPoint: " + MeterToPoint);
                                                debugLog.WriteLine("meterToPoint * metaData.HorizontalResolution: " + (MeterToPoint * metaData.HorizontalResolution));
                                                debugLog.WriteLine("meterToPoint * metaData.VerticalResolution: " + (MeterToPoint * metaData.VerticalResolution));
                                                debugLog.WriteLine("");
                                                debugLog.WriteLine("width: " + width);
                                                debugLog.WriteLine("height: " + height);
                                                debugLog.WriteLine("");
                                            }
                                            break;
                                        // About 28.35 points per centimetre; 300 pixels at 59.06
                                        // per centimetre gives about 144 points.
                                        case SixLabors.ImageSharp.Metadata.PixelResolutionUnit.PixelsPerCentimeter:
                                            float CentiMeterToPoint = 72.0f / 2.54f;        // センチメートルをポイントに変換
                                            width *= CentiMeterToPoint / (float)metaData.HorizontalResolution;
                                            height *= CentiMeterToPoint / (float)metaData.VerticalResolution;
                                            if (debug && (debugLog != null))
                                            {
                                                debugLog.WriteLine("metaData.ResolutionUnits: " + metaData.ResolutionUnits);
                                                debugLog.WriteLine("");
                                                debugLog.WriteLine("metaData.HorizontalResolution: " + metaData.HorizontalResolution);
                                                debugLog.WriteLine("metaData.VerticalResolution: " + metaData.VerticalResolution);
                                                debugLog.WriteLine("");
                                                debugLog.WriteLine("centiMeterToPoint: " + CentiMeterToPoint);
                                                debugLog.WriteLine("centiMeterToPoint * metaData.HorizontalResolution: " + (CentiMeterToPoint * metaData.HorizontalResolution));
                                                debugLog.WriteLine("centiMeterToPoint * metaData.VerticalResolution: " + (CentiMeterToPoint * metaData.VerticalResolution));
                                                debugLog.WriteLine("");
                                                debugLog.WriteLine("width: " + width);
                                                debugLog.WriteLine("height: " + height);
                                                debugLog.WriteLine("");
                                            }
                                            break;
                                    }

                                    XObjImage pdfImage;
                                    pdfImage = image.CreatePdfImage();

                                    // 座標系 PDFファイル→左下が(0,0)
                                    //       ユーザーデータファイル→左上が(0,0)
                                    var x = millimeterToPoint(item.X) - AdjustX;
                                    // x subtracts AdjustX, undoing the AdjustX that extractText
                                    // adds, so an x copied from TextPosition output lands on the
                                    // word's left edge. y puts the image's top edge item.Y below
                                    // the page top: on an 842-point page with a 144-point-high
                                    // image at 10 mm, y = 842 - 144 - 28.35 = 669.65.
                                    var y = pageHeight - height - millimeterToPoint(item.Y);

                                    if (debug && (debugLog != null))
                                    {
                                        debugLog.WriteLine("pageHeight: " + pageHeight);
                                        debugLog.WriteLine($"millimeterToPoint({item.X}): " + x);
                                        debugLog.WriteLine($"pageHeight - height - millimeterToPoint({item.Y}): " + y);
                                        debugLog.WriteLine("");
                                        debugLog.WriteLine("pdfImage.Width: " + pdfImage.Width);
                                        debugLog.WriteLine("pdfImage.Height: " + pdfImage.Height);
                                        debugLog.WriteLine("");
                                    }

                                    writer.Image(pdfImage, x, y, width, height);

                                    dirtyPageExists = true;
                                }
                            }
                        }
                    }

                    {
                        // ページ分割

                        if (!string.IsNullOrWhiteSpace(paginationBaseFileName))
                        {
                            //--------------------------------
                            // ページ分割ページ番号作成

                            var capturedInfo = new Dictionary<int, string[]>();
                            // With a split pattern every page is extracted with the first mode and
                            // first area slot and matched; each page that starts a part is
                            // recorded with all its group values, group 0 being the whole match.
                            if (paginationTextMatchingRe != null)
                            {
                                var textExtractionMode = (0 < textExtractionModes.Count) ? textExtractionModes[0] : TextExtractionMode.Text;
                                var textExtractionAreas = (0 < textExtractionAreasInfos.Count) ? textExtractionAreasInfos[0] : null;
                                // Captures of the last matching page; pages that do not match
                                // leave it unchanged, so a control break compares with the
                                // previous matching page.
                                List<string>? oldCaptures = null;
                                foreach (var (pageIndex, page) in Library.Standard.Enumerate(document.Pages, start: 0))
                                {
                                    var texts = extractText(document, page, textExtractionMode, textExtractionAreas);
                                    if (convertKangxiRadicalsToCjkUnifiedIdeographsSw)
                                    {
                                        texts = KangxiRadicalsToCjkUnifiedIdeographs(texts);
                                    }
                                    // Words are joined with tabs in Text mode and newlines in
                                    // TextPosition mode, so a pattern can rely on either
                                    // separator.
                                    var match = paginationTextMatchingRe.Match(string.Join((textExtractionMode == TextExtractionMode.Text) ? "\t" : "\n", texts));
                                    if (match.Success)
                                    {
                                        var newCaptures = new List<string>();
                                        foreach (Group group in match.Groups)
                                        {
                                            newCaptures.Add(group.Value);
                                        }

                                        // Without control-break numbers every matching page starts
                                        // a part; with them the first matching page does, and
                                        // later ones only when any listed group differs from the
                                        // previous match. With pattern No\.(\d+) and -pncb 1,
                                        // pages reading No.1, No.1, No.2 start parts at pages 1
                                        // and 3.
                                        var addFlag = (paginationControlBreakNos == null);
                                        if (!addFlag)
                                        {
                                            if (oldCaptures == null)
                                            {
                                                addFlag = true;
                                            }
                                            else
                                            {
                                                foreach (var captureInfoIndex in paginationControlBreakNos!)
                                                {
                                                    // A group number past the end of either capture list
                                                    // is ignored and never causes a break.
                                                    if ((captureInfoIndex < oldCaptures.Count) && (captureInfoIndex < newCaptures.Count) && (oldCaptures[captureInfoIndex] != newCaptures[captureInfoIndex]))
                                                    {
                                                        addFlag = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        if (addFlag)
                                        {
                                            capturedInfo[pageIndex + 1] = newCaptures.ToArray();
                                        }

                                        oldCaptures = newCaptures;
                                    }
                                }

                                // ページ分割ページ番号をこの時点のリストに置き換える
                                paginationPageNos.Clear();
                                // The recorded start pages replace the -pnp values, so -pnp has no
                                // effect when -pntm is given; the list is sorted below.
                                paginationPageNos.AddRange(capturedInfo.Keys);
                            }
                            else if ((paginationPageNos.Count == 0) && (0 < paginationAllPagesPagesPerFile))
                            {
                                // 全ページ分割
                                foreach (var item in Library.Standard.Range(0, document.Pages.Count, paginationAllPagesPagesPerFile))
                                {
                                    // Used only when no split pages exist after -pnp and -pntm;
                                    // each zero-based value from the range becomes a one-based
                                    // start page.
                                    paginationPageNos.Add(item + 1);
                                }
                            }

                            // Page 1 and the page count plus one are added when absent, then the
                            // list is sorted so each neighbouring pair marks one part. For 10
                            // pages and -pnp 3 8 the list is 1, 3, 8, 11, giving parts 1–2, 3–7
                            // and 8–10.
                            if (!paginationPageNos.Contains(1))
                            {
                                paginationPageNos.Add(1);
                            }
                            if (!paginationPageNos.Contains(document.Pages.Count + 1))
                            {
                                paginationPageNos.Add(document.Pages.Count + 1);
                            }
                            paginationPageNos.Sort();

                            if (debug && (debugLog != null))
                            {
                                debugLog.WriteLine("ページ分割");
                                debugLog.WriteLine("paginationPageNos: " + string.Join(", ", paginationPageNos));
                                debugLog.WriteLine("");
                            }

                            var newFileNum = 0;
                            var beforePageNo = 0;
                            // Each step writes the part from beforePageNo up to pageNo - 1; the
                            // first entry only sets the start.
                            foreach (var pageNo in paginationPageNos)
                            {
                                // Stops once the start lies past the last page, which happens for
                                // split pages beyond the document: with 10 pages and -pnp 15 the
                                // list 1, 11, 15 writes pages 1–10 and then stops.
                                if (document.Pages.Count < beforePageNo)
                                {
                                    // ページが存在しない
                                    break;
                                }

                                if (beforePageNo < 1)
                                {
                                    // 先頭
                                    beforePageNo = pageNo;
                                    continue;
                                }

                                // 1ファイルにページを纏める
                                var tempFileName = Path.GetTempFileName();
                                // Each part is saved to its own temporary file, registered for
                                // deletion.
                                removeTempFileNames.Add(tempFileName);

                                string paginationPdfFileName;
                                // Without a pattern the part name is the base name with _ and the
                                // start page before the extension, so new.pdf with start page 3
                                // gives new_3.pdf in the base name's folder.
                                if (paginationTextMatchingRe == null)
                                {
                                    paginationPdfFileName = Library.IO.Path.Combine(Path.GetDirectoryName(paginationBaseFileName)!, Path.GetFileNameWithoutExtension(paginationBaseFileName) + "_" + beforePageNo + Path.GetExtension(paginationBaseFileName));
                                }
                                else
                                {
                                    // With a pattern, $n is replaced by group n of the part's
                                    // start page and $$ by a single $; a start page without
                                    // recorded captures gives an empty string, and a group number
                                    // out of range keeps the $n text as written.
                                    paginationPdfFileName = Regex.Replace(paginationBaseFileName, @"\$(\d+|\$)",
                                                                m =>
                                                                {
                                                                    if (m.Groups[1].Value == "$")
                                                                    {
                                                                        return "$";
                                                                    }
                                                                    try
                                                                    {
                                                                        if (capturedInfo.ContainsKey(beforePageNo))
                                                                        {
                                                                            return capturedInfo[beforePageNo][int.Parse(m.Groups[1].Value)];
                                                                        }
                                                                        return "";
                                                                    }
                                                                    catch { }
                                                                    return m.Groups[0].Value;
                                                                });
                                    // A name that is blank after expansion and trimming falls back
                                    // to the input PDF's name.
                                    var name = Path.GetFileNameWithoutExtension(paginationPdfFileName).Trim();
                                    if (name.Length == 0)
                                    {
                                        name = Path.GetFileNameWithoutExtension(pdfFileName!);
                                    }
                                    paginationPdfFileName = Library.IO.Path.Combine(Path.GetDirectoryName(paginationPdfFileName)!, name + Path.GetExtension(paginationPdfFileName));

                                    // When the result equals the base name, as when no $n is used,
                                    // or the file already exists, _ and the start page are
                                    // appended.
                                    if ((paginationPdfFileName == paginationBaseFileName) || File.Exists(paginationPdfFileName))
                                    {
                                        paginationPdfFileName = Library.IO.Path.Combine(Path.GetDirectoryName(paginationPdfFileName)!, Path.GetFileNameWithoutExtension(paginationPdfFileName) + "_" + beforePageNo + Path.GetExtension(paginationPdfFileName));
                                    }
                                }

                                // Records the latest part name; it is kept only if this turns out
                                // to be the only part.
                                paginationResultIs1FileName = paginationPdfFileName;

                                if (debug && (debugLog != null))
                                {
                                    debugLog.WriteLine("tempFileName: " + tempFileName);
                                    debugLog.WriteLine("paginationPdfFileName: " + paginationPdfFileName);
                                    debugLog.WriteLine("beforePageNo: " + beforePageNo);
                                    debugLog.WriteLine("pageNo: " + pageNo);
                                    debugLog.WriteLine("");
                                }

                                using var newDocument = PdfDocument.Create();
                                // Takes pageNo - beforePageNo pages from index beforePageNo - 1,
                                // so start 3 with next boundary 8 copies pages 3 to 7.
                                newDocument.Pages.AddRange(document.Pages.Skip(beforePageNo - 1).Take(pageNo - 1 - (beforePageNo - 1)));
                                var saveCompleted = false;
                                try
                                {
                                    // Saved to a temporary file first and copied to the
                                    // destination only after a successful save; a failure in
                                    // either step is code 12 and ends the run, leaving parts
                                    // already written in place.
                                    newDocument.SaveTo(tempFileName);
                                    saveCompleted = true;
                                }
                                catch { }
                                try
                                {
                                    if (saveCompleted)
                                    {
                                        Library.IO.File.Copy(tempFileName, paginationPdfFileName,
                                            behaviorWhenFileExists: Library.IO.File.BehaviorWhenFileExists.Overwrite,
                                            destinationType: Library.IO.File.DestinationType.File);
                                    }
                                    else
                                    {
                                        throw new Exception();
                                    }
                                }
                                catch
                                {
                                    Result(12, "PDFファイルの保存に失敗しました。 '" + paginationPdfFileName + "'");
                                    return;
                                }

                                beforePageNo = pageNo;
                                ++newFileNum;
                            }

                            // With more than one part, the single-part copy at the end is
                            // cancelled.
                            if (1 < newFileNum)
                            {
                                paginationResultIs1FileName = null;
                            }
                        }

                        // Bundling into an existing file happens here; when the bundle file does
                        // not exist yet, the end of Main copies the opened file there instead.
                        var useBundle = (!string.IsNullOrWhiteSpace(bundlePdfFileName) && File.Exists(bundlePdfFileName));
                        if (useBundle)
                        {
                            // 束ね
                            tempBundleFileName = Path.GetTempFileName();
                            removeTempFileNames.Add(tempBundleFileName);

                            //--------------------------------
                            // 束ねPDFファイル読み込み
                            //--------------------------------

                            string? tempNormalizedBundleFileName = null;
                            // With -nmlz the bundle file is normalized too, into its own temporary
                            // file.
                            if (normalizationSw)
                            {
                                tempNormalizedBundleFileName = normalizePdf(bundlePdfFileName, "束ねPDFファイルオープン前の");
                                if (tempNormalizedBundleFileName == null) { return; }
                            }

                            FileStream? bundlePdfFs = null;
                            // Same retry pattern as for the input, now for the bundle file; the
                            // reassigned lambda captures bundlePdfFs.
                            openStream = () =>
                            {
                                                try
                                                {
                                                    bundlePdfFs = new FileStream(tempNormalizedBundleFileName ?? bundlePdfFileName,
                                                            FileMode.Open, FileAccess.Read);
                                                    if (debug && (debugLog != null))
                                                    {
                                                        debugLog.ElapsedWriteLine("束ねPDFファイル読み込み [" + (tempNormalizedBundleFileName ?? bundlePdfFileName) + "]");
                                                    }
                                                }
                                                catch (IOException ex) when (ex.GetType() == typeof(IOException))
                                                {
                                                    return false;
                                                }
                                                return true;
                            };
                            Library.Standard.Retry(openStream);
                            if (bundlePdfFs == null)
                            {
                                Result(11, "読み込みリトライ回数を超えました。指定されたPDFファイルは読み込めませんでした。 '" + bundlePdfFileName + "'");
                                if (debug && (debugLog != null))
                                {
                                    debugLog.WriteLine("");
                                }
                                return;
                            }
                            //--------------------------------

                            using (bundlePdfFs)
                            {
                                // Head inserts all current pages of the input before the bundle's
                                // first page; Tail appends them after its last.
                                using (var bundleDocument = PdfDocument.Open(bundlePdfFs))
                                {
                                    switch (bundlePosition)
                                    {
                                        case BundlePosition.Head:
                                            bundleDocument.Pages.InsertRange(0, document.Pages);
                                            break;
                                        case BundlePosition.Tail:
                                            bundleDocument.Pages.AddRange(document.Pages);
                                            break;
                                    }
                                    // A failed bundle save is swallowed here; bundleSaveCompleted
                                    // stays false and the copy step at the end reports code 12.
                                    try
                                    {
                                        bundleDocument.SaveTo(tempBundleFileName);
                                        bundleSaveCompleted = true;
                                    }
                                    catch { }
                                }
                            }
                        }

                        {
                            // ページ削除
                            var pageRemoved = false;
                            // removedPageInfo is enumerated only over the current page count, so
                            // it yields existing pages only.
                            if (removedPageInfo != null)
                            {
                                if (debug && (debugLog != null))
                                {
                                    debugLog.WriteLine("ページ削除");
                                }
                                // Pages are removed from the highest number down so lower indices
                                // stay valid; for -rp 2 4 on a five-page file, page 4 goes first
                                // and then page 2.
                                foreach (var pageNo in removedPageInfo.ToEnumerable(from: 1, to: document.Pages.Count).Reverse())
                                {
                                    // 削除
                                    document.Pages.RemoveAt(pageNo - 1);
                                    if (!pageRemoved)
                                    {
                                        pageRemoved = true;
                                    }
                                    if (debug && (debugLog != null))
                                    {
                                        debugLog.WriteLine("pageNo: " + pageNo);
                                    }
                                }
                                if (debug && (debugLog != null))
                                {
                                    debugLog.WriteLine("");
                                }
                            }

                            // 変更が存在
                            if ((0 < addCustomPropertyCount) || (0 < removeCustomPropertyCount) || dirtyPageExists || pageRemoved)
                            {
                                // A save happens only when properties changed or pages were drawn
                                // on or removed; -nmlz alone, extraction or splitting leave the
                                // input file untouched.
                                tempStandardFileName = Path.GetTempFileName();
                                tempIncrementalFileName = Path.GetTempFileName();

                                // 一時ファイル削除用
                                removeTempFileNames.Add(tempStandardFileName);
                                removeTempFileNames.Add(tempIncrementalFileName);

                                if (debug && (debugLog != null))
                                {
                                    debugLog.WriteLine("tempStandardFileName: " + tempStandardFileName);
                                    debugLog.WriteLine("tempIncrementalFileName: " + tempIncrementalFileName);
                                }

                                //--------------------------------
                                // PDFファイル保存
                                //--------------------------------
                                try
                                {
                                    // The document is saved to a temporary file; the input is
                                    // overwritten only after its stream is closed, further down.
                                    document.SaveTo(tempIncrementalFileName);
                                    // Any save exception is swallowed by the catch below; this
                                    // flag then stays false and the final copy step reports code
                                    // 12.
                                    incrementalSaveCompleted = true;
                                    if (debug && (debugLog != null))
                                    {
                                        debugLog.WriteLine("インクリメンタルモード保存: OK");
                                    }

                                    // When properties changed or pages were removed, the saved
                                    // file is normalized again through qpdf and that copy becomes
                                    // the one copied back; a normalization failure returns after
                                    // code 24.
                                    if ((0 < addCustomPropertyCount) || (0 < removeCustomPropertyCount) || pageRemoved)
                                    {
                                        // 保存後のPDFファイルを正規化
                                        tempIncrementalFileName = normalizePdf(tempIncrementalFileName, "");
                                        if (tempIncrementalFileName == null) { return; }

                                        if (debug && (debugLog != null))
                                        {
                                            debugLog.WriteLine("PDFファイル保存後の正規化: OK");
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }

                // Both temporary names are set only when a save was attempted; the explicit throw
                // sends a failed save into the same code 12 catch as a failed copy.
                if (!string.IsNullOrWhiteSpace(tempIncrementalFileName) && !string.IsNullOrWhiteSpace(tempStandardFileName))
                {
                    try
                    {
                        if (debug && (debugLog != null))
                        {
                            debugLog.WriteLine("standardSaveCompleted: " + standardSaveCompleted);
                            debugLog.WriteLine("incrementalSaveCompleted: " + incrementalSaveCompleted);
                        }
                        if (incrementalSaveCompleted)
                        {
                            // The only place where the input file itself is overwritten.
                            Library.IO.File.Copy(tempIncrementalFileName, pdfFileName,
                                behaviorWhenFileExists: Library.IO.File.BehaviorWhenFileExists.Overwrite,
                                destinationType: Library.IO.File.DestinationType.File);
                            if (debug && (debugLog != null))
                            {
                                debugLog.WriteLine("インクリメンタルモードによる保存: " + tempIncrementalFileName + " → " + pdfFileName);
                            }
                        }
                        else
                        {
                            throw new Exception();
                        }
                    }
                    catch
                    {
                        Result(12, "PDFファイルの保存に失敗しました。 '" + pdfFileName + "'");
                        return;
                    }
                }

                // When the split produced exactly one part, that part is overwritten with a copy
                // of normalizedPdfFileName ?? pdfFileName, the file as opened, instead of the
                // pages PdfLexer re-saved.
                if (!string.IsNullOrWhiteSpace(paginationResultIs1FileName))
                {
                    if (debug && (debugLog != null))
                    {
                        debugLog.WriteLine("ページ分割結果が1ファイルだった");
                        debugLog.WriteLine("paginationResultIs1FileName: " + paginationResultIs1FileName);
                        debugLog.WriteLine("");
                    }
                    try
                    {
                        Library.IO.File.Copy(normalizedPdfFileName ?? pdfFileName, paginationResultIs1FileName,
                            behaviorWhenFileExists: Library.IO.File.BehaviorWhenFileExists.Overwrite,
                            destinationType: Library.IO.File.DestinationType.File);
                    }
                    catch
                    {
                        Result(12, "PDFファイルの保存に失敗しました。 '" + paginationResultIs1FileName + "'");
                        return;
                    }
                }

                if (!string.IsNullOrWhiteSpace(bundlePdfFileName))
                {
                    if (debug && (debugLog != null))
                    {
                        debugLog.WriteLine("束ねPDFファイル名が指定されている");
                        debugLog.WriteLine("bundlePdfFileName: " + bundlePdfFileName);
                        debugLog.WriteLine("");
                    }
                    // No temporary bundle means the bundle file did not exist, so the opened file
                    // is copied there as the new bundle.
                    if (string.IsNullOrWhiteSpace(tempBundleFileName))
                    {
                        if (debug && (debugLog != null))
                        {
                            debugLog.WriteLine("束ね一時ファイル名が指定されていない");
                            debugLog.WriteLine((normalizedPdfFileName ?? pdfFileName) + " → " + bundlePdfFileName);
                            debugLog.WriteLine("");
                        }
                        try
                        {
                            Library.IO.File.Copy(normalizedPdfFileName ?? pdfFileName, bundlePdfFileName,
                                behaviorWhenFileExists: Library.IO.File.BehaviorWhenFileExists.Overwrite,
                                destinationType: Library.IO.File.DestinationType.File);
                        }
                        catch
                        {
                            Result(12, "PDFファイルの保存に失敗しました。 '" + bundlePdfFileName + "'");
                            return;
                        }
                    }
                    else
                    {
                        if (debug && (debugLog != null))
                        {
                            debugLog.WriteLine("束ね一時ファイル名が指定されている");
                            debugLog.WriteLine("bundleSaveCompleted: " + bundleSaveCompleted);
                            debugLog.WriteLine("");
                        }
                        try
                        {
                            if (bundleSaveCompleted)
                            {
                                Library.IO.File.Copy(tempBundleFileName, bundlePdfFileName,
                                    behaviorWhenFileExists: Library.IO.File.BehaviorWhenFileExists.Overwrite,
                                    destinationType: Library.IO.File.DestinationType.File);
                            }
                            else
                            {
                                throw new Exception();
                            }
                        }
                        catch
                        {
                            Result(12, "PDFファイルの保存に失敗しました。 '" + bundlePdfFileName + "'");
                            return;
                        }
                    }
                }

                Result(0, "");
                return;

                // テキスト抽出
                IEnumerable<string> extractText(PdfDocument document, PdfPage page, TextExtractionMode textExtractionMode, IEnumerable<TextExtractionArea>? textExtractionAreas = null)
                {
                    // extractText runs PdfLexer's SimpleWordReader on one page and returns strings
                    // whose form depends on the mode: plain words, tab-joined groups per area, or
                    // tab-separated lines of x, y, width and height in millimetres followed by the
                    // word. Debug mode first logs every page box in millimetres.
                    if (debug && (debugLog != null))
                    {
                        debugLog.WriteLine($"page.ArtBox.LLx: {PointToMillimeter((float)page.ArtBox.LLx)}");
                        debugLog.WriteLine($"page.ArtBox.LLy: {PointToMillimeter((float)page.ArtBox.LLy)}");
                        debugLog.WriteLine($"page.ArtBox.Width: {PointToMillimeter((float)page.ArtBox.Width)}");
                        debugLog.WriteLine($"page.ArtBox.Height: {PointToMillimeter((float)page.ArtBox.Height)}");
                        debugLog.WriteLine("");
                        debugLog.WriteLine($"page.BleedBox.LLx: {PointToMillimeter((float)page.BleedBox.LLx)}");
                        debugLog.WriteLine($"page.BleedBox.LLy: {PointToMillimeter((float)page.BleedBox.LLy)}");
                        debugLog.WriteLine($"page.BleedBox.Width: {PointToMillimeter((float)page.BleedBox.Width)}");
                        debugLog.WriteLine($"page.BleedBox.Height: {PointToMillimeter((float)page.BleedBox.Height)}");
                        debugLog.WriteLine("");
                        debugLog.WriteLine($"page.MediaBox.LLx: {PointToMillimeter((float)page.MediaBox.LLx)}");
                        debugLog.WriteLine($"page.MediaBox.LLy: {PointToMillimeter((float)page.MediaBox.LLy)}");
                        debugLog.WriteLine($"page.MediaBox.Width: {PointToMillimeter((float)page.MediaBox.Width)}");
                        debugLog.WriteLine($"page.MediaBox.Height: {PointToMillimeter((float)page.MediaBox.Height)}");
                        debugLog.WriteLine("");
                        debugLog.WriteLine($"page.TrimBox.LLx: {PointToMillimeter((float)page.TrimBox.LLx)}");
                        debugLog.WriteLine($"page.TrimBox.LLy: {PointToMillimeter((float)page.TrimBox.LLy)}");
                        debugLog.WriteLine($"page.TrimBox.Width: {PointToMillimeter((float)page.TrimBox.Width)}");
                        debugLog.WriteLine($"page.TrimBox.Height: {PointToMillimeter((float)page.TrimBox.Height)}");
                        debugLog.WriteLine("");
                        debugLog.WriteLine($"page.CropBox.LLx: {PointToMillimeter((float)page.CropBox.LLx)}");
                        debugLog.WriteLine($"page.CropBox.LLy: {PointToMillimeter((float)page.CropBox.LLy)}");
                        debugLog.WriteLine($"page.CropBox.Width: {PointToMillimeter((float)page.CropBox.Width)}");
                        debugLog.WriteLine($"page.CropBox.Height: {PointToMillimeter((float)page.CropBox.Height)}");
                        debugLog.WriteLine("");
                        debugLog.WriteLine($"page.Rotate: {page.Rotate}");
                        debugLog.WriteLine("");
                    }

                    // MediaBox size and the Rotate value drive the conversion of each word box to
                    // top-left-origin coordinates below.
                    var pageWidth = (float)page.MediaBox.Width;
                    var pageHeight = (float)page.MediaBox.Height;
                    var pageRotate = (int)page.Rotate;
                    var textExtractionResults = new List<(TextExtractionArea Area, string Text)>();
                    // Flag and exception set by the reader thread and polled by this thread; the
                    // reader's words go into textExtractionResults.
                    var wordReaderThreadEnd = false;
                    Exception? wordReaderException = null;

                    // 読み取りが終わらない事があるため、別スレッドで実行してタイムアウトを監視する
                    new Thread(() =>
                    {
                        // The reader runs on a background thread so a page that never finishes
                        // cannot hang the run: this thread stops waiting after TimeoutExtractText,
                        // and a background thread does not keep the process alive at exit.
                        try
                        {
                            var reader = new SimpleWordReader(document.Context, page, null);
                            while (reader.Advance())
                            {
                                // Boxes come in PDF points with origin at the bottom left;
                                // reversed corners are swapped so width and height come out
                                // non-negative.
                                var (llx, lly, urx, ury) = reader.GetWordBoundingBox();
                                if (debug && (debugLog != null))
                                {
                                    debugLog.WriteLine($"{llx}, {lly}, {urx}, {ury}: {reader.CurrentWord}");
                                }
                                if (urx < llx)
                                {
                                    var temp = urx;
                                    urx = llx;
                                    llx = temp;
                                }
                                if (ury < lly)
                                {
                                    var temp = ury;
                                    ury = lly;
                                    lly = temp;
                                }

                                // ページの回転を考慮して、左上を(0,0)とする座標に変換
                                var width = 0f;
                                var height = 0f;
                                var x = 0f;
                                var y = 0f;
                                // Converts to top-left origin taking page rotation into account,
                                // adding AdjustX to x in every case; a rotation other than 90, 180
                                // or 270 uses the unrotated formula.
                                switch (pageRotate)
                                {
                                    // At 90 degrees width and height swap, and x and y come from
                                    // the box's lower y and lower x.
                                    case 90:
                                        width = ury - lly;
                                        height = urx - llx;
                                        x = lly + AdjustX;
                                        y = llx;
                                        break;
                                    // At 180 degrees x is measured back from the right edge and y
                                    // is the page height minus the box's lower y.
                                    case 180:
                                        width = urx - llx;
                                        height = ury - lly;
                                        x = pageWidth - llx - width + AdjustX;
                                        y = pageHeight - lly;
                                        break;
                                    // At 270 degrees sizes swap and both coordinates are measured
                                    // back from the page width and height.
                                    case 270:
                                        width = ury - lly;
                                        height = urx - llx;
                                        x = pageWidth - lly - width + AdjustX;
                                        y = pageHeight - llx;
                                        break;
                                    default:
                                        width = urx - llx;
                                        height = ury - lly;
                                        x = llx + AdjustX;
                                        // y is the distance from the page top to the word's top
                                        // edge: on an 842-point page a word from lly 700 to ury
                                        // 712 gets height 12 and y = 842 - 700 - 12 = 130.
                                        y = pageHeight - lly - height;
                                        break;
                                }
                                textExtractionResults.Add((new TextExtractionArea { X = x, Y = y, Width = width, Height = height }, reader.CurrentWord));
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception is handed to the waiting thread and rethrown there, so
                            // it reaches Main's catch as code 99.
                            wordReaderException = ex;
                        }
                        wordReaderThreadEnd = true;
                    }) { IsBackground = true }.Start();

                    var stopwatch = Stopwatch.StartNew();
                    // Polls every IntervalExtractText milliseconds until the reader is done or
                    // TimeoutExtractText milliseconds have passed.
                    while (stopwatch.ElapsedMilliseconds < TimeoutExtractText)
                    {
                        if (wordReaderThreadEnd)
                        {
                            break;
                        }
                        Thread.Sleep(IntervalExtractText);
                    }
                    if (wordReaderException != null)
                    {
                        throw wordReaderException;
                    }
                    // The timeout message is matched by Main's catch and reported as code 27; the
                    // reader thread itself is left running in the background.
                    if (!wordReaderThreadEnd)
                    {
                        throw new Exception("タイムアウト発生: SimpleWordReader");
                    }

                    var texts = new List<string>();
                    switch (textExtractionMode)
                    {
                        case TextExtractionMode.Text:
                            // Text mode with no areas, or an empty area list, returns every word
                            // in reading order.
                            if ((textExtractionAreas == null) || !textExtractionAreas.Any())
                            {
                                foreach (var result in textExtractionResults)
                                {
                                    texts.Add(result.Text);
                                }
                            }
                            else if (0 < outputUserDataFileName.Length)
                            {
                                // In user data mode the areas produce one flat list of words, area
                                // by area, so a word inside two areas appears twice.
                                foreach (var area in textExtractionAreas)
                                {
                                    foreach (var result in textExtractionResults)
                                    {
                                        // A word counts as inside when its top-left point lies in
                                        // the rectangle; its size is not considered.
                                        if (IsInTextExtractionAreas(result.Area, new TextExtractionArea[] { area }))
                                        {
                                            texts.Add(result.Text);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Otherwise each area yields one tab-joined string, empty when no
                                // word falls inside, so the output keeps one field per area in
                                // area order.
                                foreach (var area in textExtractionAreas)
                                {
                                    var areaTexts = new List<string>();
                                    foreach (var result in textExtractionResults)
                                    {
                                        if (IsInTextExtractionAreas(result.Area, new TextExtractionArea[] { area }))
                                        {
                                            areaTexts.Add(result.Text);
                                        }
                                    }
                                    texts.Add(string.Join("\t", areaTexts));
                                }
                            }
                            break;
                        case TextExtractionMode.TextPosition:
                            // TextPosition mode keeps reading order and tests each word against
                            // all areas at once, and null areas keep every word; values are
                            // converted to millimetres with two decimals.
                            foreach (var result in textExtractionResults)
                            {
                                if (IsInTextExtractionAreas(result.Area, textExtractionAreas))
                                {
                                    texts.Add($"{PointToMillimeter(result.Area.X):0.00}\t{PointToMillimeter(result.Area.Y):0.00}\t{PointToMillimeter(result.Area.Width):0.00}\t{PointToMillimeter(result.Area.Height):0.00}\t{result.Text}");
                                }
                            }
                            break;
                    }
                    return texts;
                }

                // qpdfによる正規化
                string? normalizePdf(string originalPdfFileName, string? preMessage = null)
                {
                    // normalizePdf runs qpdf twice, first writing a QDF form of the file and then
                    // rewriting that QDF into a regular PDF, and returns the second temporary
                    // file. On any failure it calls Result with code 24, prefixed by preMessage,
                    // and returns null, which every caller checks before going on.
                    try
                    {
                        // Registered for deletion before use, so it is removed even when qpdf
                        // fails.
                        var qdfFileName = Path.GetTempFileName();
                        removeTempFileNames.Add(qdfFileName);
                        var psi = new ProcessStartInfo
                        {
                            FileName = qpdfModuleFileName,
                            CreateNoWindow = true,
                            UseShellExecute = false,
                            Arguments = $"\"{originalPdfFileName}\" --qdf \"{qdfFileName}\""
                        };
                        using (var p = new Process() { StartInfo = psi })
                        {
                            p.Start();
                            p.WaitForExit();
                        }
                        // Success is judged by the output file being non-empty:
                        // Path.GetTempFileName has already created an empty file, so its existence
                        // alone proves nothing.
                        if (!File.Exists(qdfFileName) || (new FileInfo(qdfFileName).Length <= 0))
                        {
                            Result(24, $"{preMessage}qpdfモジュールによる正規化に失敗しました。(qdfファイルの出力に失敗しました) '{originalPdfFileName}' '{qdfFileName}'");
                            return null;
                        }

                        var normalizedFileName = Path.GetTempFileName();
                        removeTempFileNames.Add(normalizedFileName);
                        // The same start info is reused with new arguments for the second run.
                        psi.Arguments = $"\"{qdfFileName}\" \"{normalizedFileName}\"";
                        using (var p = new Process() { StartInfo = psi })
                        {
                            p.Start();
                            p.WaitForExit();
                        }
                        if (!File.Exists(normalizedFileName) || (new FileInfo(normalizedFileName).Length <= 0))
                        {
                            Result(24, $"{preMessage}qpdfモジュールによる正規化に失敗しました。(正規化されたPDFファイルが存在しません) '{originalPdfFileName}' '{normalizedFileName}'");
                            return null;
                        }

                        if (debug && (debugLog != null))
                        {
                            debugLog.WriteLine("正規化");
                            debugLog.WriteLine("");
                            debugLog.WriteLine("qpdfモジュール: " + qpdfModuleFileName);
                            debugLog.WriteLine("オリジナルPDFファイル: " + originalPdfFileName);
                            debugLog.WriteLine("qdfファイル: " + qdfFileName);
                            debugLog.WriteLine("正規化されたPDFファイル: " + normalizedFileName);
                            debugLog.WriteLine("");
                        }
                        return normalizedFileName;
                    }
                    catch
                    {
                        // An exception, such as qpdf failing to start, is also code 24.
                        Result(24, preMessage + "qpdfモジュールによる正規化に失敗しました。'" + originalPdfFileName + "'");
                    }
                    return null;
                }

                // カスタムプロパティ追加
                void addCustomProperties()
                {
                    // addCustomProperties copies the -acp pairs into the property maps with type
                    // u, skipping names in the standard Info table, and counts every copy,
                    // including one that overwrites an existing custom entry.
                    foreach (var (name, value) in additionalCustomProperties)
                    {
                        if (!IsDocumentPropertyName(name))
                        {
                            documentPropertyStrings[name] = value;
                            // Type u makes getSetKeyValue write the value as u:text, qpdf's JSON
                            // prefix for a Unicode string.
                            documentPropertyTypes[name] = "u";
                            addCustomPropertyCount++;
                        }
                    }
                }

                // カスタムプロパティ削除
                void removeCustomProperties()
                {
                    // removeCustomProperties deletes -rcp names from the string map and counts
                    // only names that were present; standard names are skipped. The type map keeps
                    // its entry, but getSetKeyValue iterates only the string map, so the removed
                    // name is not written.
                    foreach (var name in removedCustomPropertyNames)
                    {
                        if (!IsDocumentPropertyName(name) && documentPropertyStrings.Remove(name))
                        {
                            removeCustomPropertyCount++;
                        }
                    }
                }

                // qpdfのjsonに書き込むキーと値
                string getSetKeyValue()
                {
                    // getSetKeyValue renders every entry as "/Name": "type:value", or "/Name":
                    // "value" when untyped, joined by commas for insertion into qpdf's JSON; Title
                    // with type u and text A"B becomes "/Title": "u:A\"B".
                    var items = new List<string>();
                    foreach (var (key, value) in documentPropertyStrings)
                    {
                        var jsonValue = string.Empty;
                        if (string.IsNullOrWhiteSpace(documentPropertyTypes[key]))
                        {
                            jsonValue = EscapeJsonString(value);
                        }
                        else
                        {
                            jsonValue = EscapeJsonString(documentPropertyTypes[key]) + ":" + EscapeJsonString(value);
                        }
                        items.Add($"\"/{EscapeJsonString(key)}\": \"{jsonValue}\"");
                    }
                    return string.Join(", ", items);
                }
            }
            catch (Exception ex)
            {
                // A SimpleWordReader timeout from extractText is code 27 with the input file name;
                // any other exception is code 99 with its full text flattened to one line.
                if (Regex.IsMatch(ex.Message, @"タイムアウト発生.*?SimpleWordReader"))
                {
                    Result(27, "テキスト抽出の処理でタイムアウトが発生しました。 '" + pdfFileNameForLog + "'");
                }
                else
                {
                    Result(99, "例外が発生しました。 " + ex.ToString().Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " "));
                }
                if (debug && (debugLog != null))
                {
                    debugLog.WriteLine("");
                }
                return;
            }
            finally
            {
                // Runs after every return above as well as after exceptions. The list file names
                // every temporary file and then itself, so the child deletes it last.
                if (0 < removeTempFileNames.Count)
                {
                    try
                    {
                        // 一時ファイル名を出力
                        var tempFileName = Path.GetTempFileName();
                        using (var sw = new StreamWriter(tempFileName))
                        {
                            foreach (var item in removeTempFileNames)
                            {
                                sw.WriteLine(item);
                            }
                            sw.WriteLine(tempFileName);
                        }

                        // 削除対象一時ファイル名一覧ファイルが書かれた別プロセスを起動して、本プロセスは終了
                        var processFileName = System.Reflection.Assembly.GetExecutingAssembly().Location;
                        // Rebuilds the path of this program's executable from the assembly
                        // location, adding .exe on Windows.
                        processFileName = Path.Combine(Path.GetDirectoryName(processFileName)!, Path.GetFileNameWithoutExtension(processFileName) + (OperatingSystem.IsWindows() ? ".exe" : ""));
                        // Passes the list file and RemoveTemporaryFileDelay, plus -debug when this
                        // run was in debug mode.
                        var psi = new ProcessStartInfo { FileName = processFileName, Arguments = $"-{Program.SWITCH_REMOVE_TEMPORARY_FILENAME_LIST_FILENAME} \"{tempFileName}\" -{Program.SWITCH_REMOVE_TEMPORARY_FILE_DELAY} {Program.RemoveTemporaryFileDelay}" + ((debug) ? " -debug" : "") };
                        psi.UseShellExecute = false;
                        if (debug && (debugLog != null))
                        {
                            debugLog.WriteLine("一時ファイル削除用プロセス実行: " + psi.FileName + " " + psi.Arguments);
                        }
                        // The child is started and not awaited, so this process can exit while the
                        // child waits out its delay; if it cannot be started the error is ignored
                        // and the temporary files remain.
                        using var p = Process.Start(psi);
                    }
                    catch { }
                }
            }

            // フォルダー作成
            void createFolderIfNotExists(string fileName)
            {
                // A bare file name has an empty folder part, and then nothing is created.
                var folderPath = Path.GetDirectoryName(fileName)!;
                if ((0 < folderPath.Length) && !System.IO.Directory.Exists(folderPath))
                {
                    System.IO.Directory.CreateDirectory(folderPath);
                }
            }

            // Any name not in the standard Info table counts as custom; the lookup is exact and
            // case-sensitive.
            bool isCustomProperty(string key)
            {
                return !mDocumentPropertyNameInfo.ContainsKey(key);
            }

            // 10 mm gives 10 / 25.4 × 72 ≈ 28.35 points.
            float millimeterToPoint(float mm)
            {
                return mm * (1.0f / 25.4f) * 72.0f;
            }

            // Replaces each character found in KangxiRadicalsToCjkUnifiedIdeographsMap with its
            // mapped code point, working per code point so a surrogate pair is looked up as one
            // value. If no character in any string changed, the original sequence is returned as
            // it is; otherwise the converted list is returned.
            IEnumerable<string> KangxiRadicalsToCjkUnifiedIdeographs(IEnumerable<string> texts)
            {
                var converted = false;
                var list = new List<string>();
                foreach (var text in texts)
                {
                    // The pattern takes a surrogate pair or any single character except a line
                    // feed, which '.' does not match and so passes through unchanged.
                    list.Add(Regex.Replace(text, @"[\uD800-\uDBFF][\uDC00-\uDFFF]|.", m =>
                    {
                        var c = 1 < m.Groups[0].Value.Length ? char.ConvertToUtf32(m.Groups[0].Value, 0) : m.Groups[0].Value[0];
                        if (KangxiRadicalsToCjkUnifiedIdeographsMap.ContainsKey(c))
                        {
                            converted = true;
                            return char.ConvertFromUtf32(KangxiRadicalsToCjkUnifiedIdeographsMap[c]);
                        }
                        return m.Groups[0].Value;
                    }));
                }
                if (!converted)
                {
                    return texts;
                }
                return list;
            }
        }

        /// <summary>
        /// 終了コードと結果ファイルにメッセージを出力
        /// </summary>
        /// <param name="exitCode">終了コード</param>
        /// <param name="message">メッセージ</param>
        /// <param name="param">パラメーター</param>
        /// <returns>なし</returns>
        private static void Result(int exitCode, string message, params object[] param)
        {
            // Result formats message with param when any are given, writes the exit code and the
            // message as Shift_JIS lines ending in CRLF to the result file when one is set, prints
            // the message, and sets Environment.ExitCode. Each call overwrites the file, so the
            // last call decides what it holds.
            if (param.Length != 0)
            {
                message = string.Format(message!, param);
            }

            // ファイルに結果を出力
            if (0 < mResultFileName.Length)
            {
                // Creates the result file's folder first.
                var folderPath = Path.GetDirectoryName(mResultFileName);
                if (!string.IsNullOrWhiteSpace(folderPath) && !System.IO.Directory.Exists(folderPath))
                {
                    System.IO.Directory.CreateDirectory(folderPath);
                }
                var text = exitCode + "\r\n";
                if (0 < message.Length)
                {
                    text += message + "\r\n";
                }
                try
                {
                    // A failed write is ignored; the exit code is still set below.
                    System.IO.File.WriteAllText(mResultFileName, text, Encoding.GetEncoding("Shift_JIS"));
                }
                catch { }
            }

            // コンソールにメッセージを表示
            if (0 < message.Length)
            {
                Console.WriteLine(message);
            }

            Environment.ExitCode = exitCode;
            return;
        }

        /// <summary>
        /// スイッチ - 正規化
        /// </summary>
        private static readonly string SWITCH_NORMALIZATION = "nmlz";
        /// <summary>
        /// スイッチ - PDFファイル名
        /// </summary>
        private static readonly string SWITCH_PDF_FILENAME = "pf";
        /// <summary>
        /// スイッチ - カスタムプロパティ
        /// </summary>
        private static readonly string SWITCH_ADD_CUSTOM_PROPERTY = "acp";
        /// <summary>
        /// スイッチ - カスタムプロパティ
        /// </summary>
        private static readonly string SWITCH_REMOVE_CUSTOM_PROPERTY = "rcp";
        /// <summary>
        /// スイッチ - カスタムプロパティファイル
        /// </summary>
        private static readonly string SWITCH_OUTPUT_CUSTOM_PROPERTY = "ocp";
        /// <summary>
        /// スイッチ - テキスト抽出ファイル名
        /// </summary>
        private static readonly string SWITCH_TEXT_EXTRACTION_FILENAME = "tef";
        /// <summary>
        /// スイッチ - テキスト抽出ページ
        /// </summary>
        private static readonly string SWITCH_TEXT_EXTRACTION_PAGE_NO = "tep";
        /// <summary>
        /// スイッチ - テキスト抽出モード
        /// </summary>
        private static readonly string SWITCH_TEXT_EXTRACTION_MODE = "tem";
        /// <summary>
        /// スイッチ - テキスト抽出範囲
        /// </summary>
        private static readonly string SWITCH_TEXT_EXTRACTION_AREA = "tea";
        /// <summary>
        /// スイッチ - テキスト抽出範囲（許容値付き）
        /// </summary>
        private static readonly string SWITCH_TEXT_EXTRACTION_AREA_TOLERANCE = "teat";
        /// <summary>
        /// スイッチ - 出力ユーザーデータファイル名
        /// </summary>
        private static readonly string SWITCH_OUTPUT_USER_DATA_FILENAME = "ouf";
        /// <summary>
        /// スイッチ - ユーザーデータファイルフォーマットタイプ
        /// </summary>
        private static readonly string SWITCH_USER_DATA_FORMAT_TYPE = "uft";
        /// <summary>
        /// スイッチ - 追加画像
        /// </summary>
        private static readonly string SWITCH_ADD_IMAGE = "ai";
        /// <summary>
        /// スイッチ - ページ分割ベースファイル名
        /// </summary>
        private static readonly string SWITCH_PAGINATION_BASE_FILENAME = "pnf";
        /// <summary>
        /// スイッチ - ページ分割ページ
        /// </summary>
        private static readonly string SWITCH_PAGINATION_PAGE_NO = "pnp";
        /// <summary>
        /// スイッチ - ページ分割テキスト
        /// </summary>
        private static readonly string SWITCH_PAGINATION_TEXT_MATCHING = "pntm";
        /// <summary>
        /// スイッチ - ページ分割コントロールブレイク
        /// </summary>
        private static readonly string SWITCH_PAGINATION_CONTROL_BREAK = "pncb";
        /// <summary>
        /// スイッチ - 全ページ分割
        /// </summary>
        private static readonly string SWITCH_PAGINATION_ALL_PAGES = "pnap";
        /// <summary>
        /// スイッチ - 束ねPDFファイル名
        /// </summary>
        private static readonly string SWITCH_BUNDLE_PDF_FILENAME = "bpf";
        /// <summary>
        /// スイッチ - 束ね位置
        /// </summary>
        private static readonly string SWITCH_BUNDLE_POSITION = "bp";
        /// <summary>
        /// スイッチ - 削除ページ
        /// </summary>
        private static readonly string SWITCH_REMOVE_PAGE_NO = "rp";
        /// <summary>
        /// スイッチ - 康煕部首からCJK統合漢字への変換
        /// </summary>
        private static readonly string SWITCH_KANGXI_TO_CJK = "kangxitocjk";
        /// <summary>
        /// スイッチ - 一時ファイル削除 一時ファイル名列挙ファイル
        /// </summary>
        private static readonly string SWITCH_REMOVE_TEMPORARY_FILENAME_LIST_FILENAME = "removetemoraryfilenamelistfilename";
        /// <summary>
        /// スイッチ - 一時ファイル削除 削除するまでの待ち時間
        /// </summary>
        private static readonly string SWITCH_REMOVE_TEMPORARY_FILE_DELAY = "removetemporaryfiledelay";
        /// <summary>
        /// スイッチ - 結果ファイル名
        /// </summary>
        private static readonly string SWITCH_RESULT_FILENAME = "z";
        /// <summary>
        /// スイッチ - 終了コード
        /// </summary>
        private static readonly string SWITCH_EXIT_CODE = "ec";
        /// <summary>
        /// スイッチ - ヘルプ
        /// </summary>
        private static readonly string SWITCH_HELP = "?";
        /// <summary>
		/// スイッチ - デバッグ
		/// </summary>
		private static readonly string SWITCH_DEBUG = "debug";
        /// <summary>
        /// 一時ファイル削除待ち時間
        /// </summary>
        private static readonly int RemoveTemporaryFileDelay = 1000;
        /// <summary>
		/// テキスト抽出待ち時間（タイムアウト値）
		/// </summary>
		private static readonly int TimeoutExtractText = 3000;
        /// <summary>
		/// テキスト抽出間隔
		/// </summary>
		private static readonly int IntervalExtractText = 10;
        /// <summary>
		/// テキスト抽出位置座標調整値
		/// </summary>
		private static readonly float AdjustX = 9.30f;
        /// <summary>
		/// 文書プロパティ名情報
		/// </summary>
		private static readonly Dictionary<string, bool> mDocumentPropertyNameInfo = new Dictionary<string, bool>()
        {
            {"Title", true},            // タイトル
		    {"Author", true},           // 作成者
		    {"Subject", true},          // 件名
		    {"Keyword", true},          // キーワード
		    {"Creator", true},          // アプリケーション
		    {"Producer", true},         // PDF作成
		    {"CreationDate", true},     // 作成日時
		    {"ModDate", true},          // 更新日時
            {"Trapped", true},          // トラップ情報
            {"Keywords", true},         // キーワード
        };
        /// <summary>
        /// 結果ファイル名
        /// </summary>
        private static string mResultFileName = "";
        /// <summary>
        /// qpdfのフォルダー名
        /// </summary>
        private static readonly string QPDF_MODULE_FOLDER = "qpdf";
        /// <summary>
        /// qpdfのモジュールファイル名
        /// </summary>
        private static readonly string QPDF_MODULE_FILENAME = "qpdf.exe";
        /// <summary>
        /// 康煕部首 → CJK統合漢字の対応表
        /// </summary>
        private static readonly Dictionary<int, int> KangxiRadicalsToCjkUnifiedIdeographsMap = new Dictionary<int, int>()
            {
                [12176] = 34915, [12032] = 19968, [12155] = 32701, [12204] = 38632, [12165] = 33276, [12128] = 29916,
                [12009] = 40644, [12036] = 20057, [12211] = 38899, [12117] = 28779, [12146] = 31166, [12185] = 35997,
                [12179] = 35282, [12208] = 38761, [12129] = 29926, [12082] = 24178, [12130] = 29976, [12152] = 32566,
                [12004] = 39740, [12225] = 39740, [12018] = 20096, [12233] = 40653, [12088] = 24339, [12124] = 29275,
                [12226] = 39770, [12127] = 29577, [12081] = 24062, [12100] = 26020, [12198] = 37329, [12107] = 27424,
                [12147] = 31348, [12174] = 34880, [12105] = 26376, [12125] = 29356, [12178] = 35211, [12126] = 29572,
                [12180] = 35328, [12080] = 24049, [12094] = 25144, [11969] = 34382, [12238] = 40723, [12061] = 21475,
                [12079] = 24037, [12175] = 34892, [12217] = 39321, [12220] = 39640, [12234] = 40658, [12219] = 39592,
                [12169] = 33390, [12139] = 30399, [12077] = 23665, [12064] = 22763, [12070] = 23376, [12096] = 25903,
                [12108] = 27490, [12114] = 27663, [12151] = 31992, [12164] = 33267, [12013] = 27503, [12144] = 31034,
                [12157] = 32780, [12159] = 32819, [12163] = 33258, [12229] = 40575, [12190] = 36554, [12095] = 25163,
                [12216] = 39318, [12168] = 33311, [12055] = 21313, [12069] = 22899, [12073] = 23567, [12170] = 33394,
                [12215] = 39135, [12092] = 24515, [12162] = 33251, [12189] = 36523, [12191] = 36763, [12040] = 20154,
                [12116] = 27700, [12072] = 23544, [12131] = 29983, [11972] = 35199, [11992] = 38738, [12011] = 25993,
                [12143] = 30707, [12186] = 36196, [12166] = 33292, [12167] = 33307, [12239] = 40736, [12187] = 36208,
                [12188] = 36275, [12068] = 22823, [12192] = 36784, [12181] = 35895, [12149] = 31481, [12173] = 34411,
                [11985] = 38263, [12199] = 38263, [12227] = 40165, [12118] = 29226, [12237] = 40718, [12133] = 30000,
                [12099] = 26007, [12063] = 22303, [12049] = 20992, [12182] = 35910, [12195] = 37193, [12038] = 20108,
                [12161] = 32905, [12103] = 26085, [12042] = 20837, [12218] = 39340, [12137] = 30333, [12008] = 40614,
                [12043] = 20843, [12196] = 37318, [12112] = 27604, [12138] = 30382, [12206] = 38750, [12214] = 39131,
                [12240] = 40763, [12134] = 30091, [12119] = 29238, [12201] = 38428, [12213] = 39080, [12098] = 25991,
                [12150] = 31859, [12212] = 38913, [12122] = 29255, [11935] = 27597, [12101] = 26041, [12056] = 21340,
                [12231] = 40635, [12060] = 21448, [11922] = 24051, [11936] = 27665, [12141] = 30683, [12207] = 38754,
                [12113] = 27611, [12106] = 26408, [12140] = 30446, [12200] = 38272, [12142] = 30690, [12194] = 37009,
                [12067] = 22805, [12132] = 29992, [12154] = 32650, [12197] = 37324, [12148] = 31435, [12015] = 31452,
                [12243] = 40845, [12050] = 21147, [12156] = 32769, [12034] = 20022, [12035] = 20031, [12037] = 20101,
                [12039] = 20128, [12041] = 20799, [11918] = 20800, [12044] = 20866, [12045] = 20886, [12046] = 20907,
                [12047] = 20960, [12048] = 20981, [12051] = 21241, [12052] = 21269, [12053] = 21274, [12054] = 21304,
                [12057] = 21353, [12058] = 21378, [12059] = 21430, [12062] = 22231, [12065] = 22786, [12066] = 22794,
                [12071] = 23424, [11920] = 23586, [12074] = 23586, [12075] = 23608, [12076] = 23662, [12078] = 24027,
                [11923] = 24186, [12083] = 24186, [12084] = 24191, [12085] = 24308, [12086] = 24318, [12087] = 24331,
                [11924] = 24401, [12090] = 24417, [12091] = 24435, [12093] = 25096, [12097] = 25908, [11929] = 25909,
                [12102] = 26080, [11931] = 26081, [12104] = 26352, [12109] = 27513, [12110] = 27571, [12111] = 27595,
                [12115] = 27668, [12120] = 29243, [12121] = 29247, [12136] = 30326, [12153] = 32593, [12158] = 32786,
                [12160] = 32895, [12171] = 33400, [12172] = 34381, [12177] = 35198, [12183] = 35925, [12184] = 35960,
                [12202] = 38582, [12203] = 38585, [12209] = 38859, [12210] = 38893, [12221] = 39647, [12222] = 39717,
                [12223] = 39727, [12224] = 39730, [12228] = 40565, [12230] = 40613, [12235] = 40697, [12236] = 40701,
                [12241] = 40778, [12242] = 40786, [12244] = 40860, [12245] = 40864, [194797] = 27355, [194780] = 26451,
                [63980] = 28346, [194679] = 23648, [63890] = 28451, [63891] = 29001, [194584] = 20900, [12123] = 29273,
                [12033] = 20008, [12205] = 38737, [12232] = 40643, [11999] = 39136, [11927] = 14586, [11909] = 20155,
                [11971] = 35200, [11961] = 32770, [194604] = 133508, [11915] = 13630, [194779] = 144332, [11942] = 20012,
                [11966] = 33401, [11907] = 20058, [11913] = 20994, [11919] = 23587, [12089] = 24400, [11926] = 24516,
                [11928] = 25164, [11937] = 27701, [11939] = 28780, [11944] = 29357, [12135] = 30098, [11949] = 31035,
                [12145] = 31160, [11947] = 32594, [11954] = 32594, [11953] = 32595, [11970] = 34916, [12193] = 36789,
                [11981] = 36790, [11986] = 38264, [11983] = 38429, [11990] = 38429, [11934] = 27514,
            };
        /// <summary>
		/// Info系のキー名のものかどうか
		/// </summary>
		/// <param name="key">キー</param>
		/// <returns>True:Info系のキー名のもの、False:それ以外</returns>
		internal static bool IsDocumentPropertyName(string key)
        {
            // Exact, case-sensitive lookup in the table of standard Info keys, which lists both
            // Keyword and Keywords.
            return mDocumentPropertyNameInfo.ContainsKey(key);
        }
        /// <summary>
        /// ポイントから矩形位置特定に使用する単位のミリメートルに変換
        /// </summary>
        /// <param name="point">ポイント</param>
        ///<returns>ミリメートル</returns>
        /// <remarks>
        /// ・ミリメートル → ポイント 変換
        ///     point = mm * (1 / 25.4) * 72
        ///
        /// ・ポイント → ミリメートル 変換
        ///     mm = point / 72 * 25.4
        /// </remarks>
        internal static float PointToMillimeter(float point)
        {
            // 0.013888889 is 1/72, so 72 points give 25.4 mm and 10 points about 3.53 mm.
            return point * 0.013888889f * 25.4f;
        }
        /// <summary>
        /// 矩形が指定範囲内に存在するかどうかを確認する
        /// </summary>
        /// <param name="testArea">テスト矩形</param>
        /// <param name="targetAreas">処理対象矩形</param>
        /// <returns>True=存在する、False=存在しない</returns>
        private static bool IsInTextExtractionAreas(TextExtractionArea testArea, IEnumerable<TextExtractionArea>? targetAreas)
        {
            // No area list means no restriction, so every word passes.
            if (targetAreas == null)
            {
                // テキスト抽出範囲指定の対象外の場合は、全範囲に拡大
                return true;
            }

            // Only the word's top-left point is tested, converted to millimetres and rounded to
            // two decimals like the area values.
            var testX = (float)Math.Round(PointToMillimeter(testArea.X), 2);
            var testY = (float)Math.Round(PointToMillimeter(testArea.Y), 2);

            // 処理対象矩形確認
            var cnt = 0;
            // Bounds are inclusive on every side: for an area at X 10, Y 20 with width 30 and
            // height 5, the point (40, 25) is inside and (40.01, 25) is not.
            foreach (var areaInfo in targetAreas)
            {
                // 矩形
                if ((areaInfo.X <= testX) &&
                        (areaInfo.Y <= testY) &&
                        (testX <= (areaInfo.X + areaInfo.Width)) &&
                        (testY <= (areaInfo.Y + areaInfo.Height)))
                {
                    return true;
                }
                cnt++;
            }
            // cnt is zero only for an empty area list, which is treated like no restriction; a
            // non-empty list without a hit returns false.
            return (cnt == 0);
        }
        /// <summary>
        /// エスケープ処理（\と"）
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>エスケープ済み値</returns>
        internal static string EscapeJsonString(string value)
        {
            // Backslashes are doubled before quotes are escaped, so an input \" becomes \\\";
            // other characters are left as they are.
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
        /// <summary>
        /// テキスト抽出範囲情報クラス
        /// </summary>
        private class TextExtractionArea
        {
            /// <summary>
            /// X座標
            /// </summary>
            public float X;
            /// <summary>
            /// Y座標
            /// </summary>
            public float Y;
            /// <summary>
            /// 幅
            /// </summary>
            public float Width;
            /// <summary>
            /// 高さ
            /// </summary>
            public float Height;
        }
        /// <summary>
        /// 画像ファイル情報クラス
        /// </summary>
        private class ImageFileInfo
        {
            /// <summary>
            /// 画像ファイル名
            /// </summary>
            public string? ImageFileName;
            /// <summary>
            /// ページNo
            /// </summary>
            public int PageNo;
            /// <summary>
            /// X座標
            /// </summary>
            public float X;
            /// <summary>
            /// Y座標
            /// </summary>
            public float Y;
        }
        /// <summary>
        /// テキスト抽出方法
        /// </summary>
        private enum TextExtractionMode
        {
            /// <summary>
            /// タブ区切り
            /// </summary>
            Text,
            /// <summary>
            /// 行毎
            /// </summary>
            TextPosition
        }
        /// <summary>
        /// 束ね位置
        /// </summary>
        private enum BundlePosition
        {
            /// <summary>
            /// 先頭
            /// </summary>
            Head,
            /// <summary>
            /// 末尾
            /// </summary>
            Tail
        }
        /// <summary>
        /// 削除ページ解析用のページ範囲クラス
        /// </summary>
        private class Range
        {
            /// <summary>
            /// Range holds one inclusive page interval parsed from a single -rp piece.
            /// </summary>
            public int From
            {
                get;
                set;
            }
            public int To
            {
                get;
                set;
            }
            /// <summary>
            /// The default interval runs from 0 to int.MaxValue.
            /// </summary>
            public Range()
            {
                From = 0;
                To = int.MaxValue;
            }
            /// <summary>
            /// Patterns are tried in this order and none is anchored: a-b, then a-, then -b, then a
            /// single number. So 5-1 is swapped to 1–5, 2- means 2 to int.MaxValue, -5 means 0 to 5
            /// and 7 means only 7; text without any digit throws.
            /// </summary>
            public Range(string arg)
            {
                // 1-5
                var match = Regex.Match(arg, @"(\d+)-(\d+)");
                if (match.Success && int.TryParse(match.Groups[1].Value, out var val1) && int.TryParse(match.Groups[2].Value, out var val2))
                {
                    if (val2 < val1)
                    {
                        Library.Standard.Swap(ref val1, ref val2);
                    }
                    From = val1;
                    To = val2;
                    return;
                }

                // 2-
                match = Regex.Match(arg, @"(\d+)-");
                if (match.Success && int.TryParse(match.Groups[1].Value, out var val))
                {
                    From = val;
                    To = int.MaxValue;
                    return;
                }

                // -5
                match = Regex.Match(arg, @"-(\d+)");
                if (match.Success && int.TryParse(match.Groups[1].Value, out val))
                {
                    From = 0;
                    To = val;
                    return;
                }

                // 5
                match = Regex.Match(arg, @"(\d+)");
                if (match.Success && int.TryParse(match.Groups[1].Value, out val))
                {
                    To = From = val;
                    return;
                }

                throw new Exception("範囲として認識できない値です。 " + arg);
            }
            public bool IsIncluded(int value)
            {
                return ((From <= value) && (value <= To));
            }
            /// <summary>
            /// Caps To at max and adds one for an exclusive end, except at int.MaxValue where
            /// adding would overflow; To 5 with max 3 yields values from From up to 3.
            /// </summary>
            public IEnumerable<int> ToEnumerable(int max)
            {
                var useTo = Math.Min(To, max);
                if (useTo < int.MaxValue)
                {
                    ++useTo;
                }
                foreach (var item in Library.Standard.Range(From, useTo))
                {
                    yield return item;
                }
            }
        }
        /// <summary>
        /// 削除ページ解析用のページ範囲リストクラス
        /// </summary>
        private class RangeList
        {
            /// <summary>
            /// A single string is treated as a one-element list.
            /// </summary>
            public RangeList(string arg) : this(new string[] { arg })
            {
            }
            /// <summary>
            /// Any run of characters other than digits and '-' separates ranges, so "1-3, 7" gives
            /// the pieces 1-3 and 7; a trailing separator leaves an empty piece, which Range
            /// rejects.
            /// </summary>
            private readonly Regex mReRangeDelimiter = new Regex(@"[^-\d]+");
            private readonly List<Program.Range> mRanges = new List<Program.Range>();
            /// <summary>
            /// Each argument is trimmed and split, every piece becomes one Range, and the first
            /// unreadable piece throws out of the constructor.
            /// </summary>
            public RangeList(IEnumerable<string> args)
            {
                foreach (var arg in args)
                {
                    foreach (var item in mReRangeDelimiter.Split(arg.Trim()))
                    {
                        mRanges.Add(new Program.Range(item));
                    }
                }
            }
            /// <summary>
            /// A value is included when any of the ranges contains it.
            /// </summary>
            public bool IsIncluded(int value)
            {
                foreach (var range in mRanges)
                {
                    if (range.IsIncluded(value))
                    {
                        return true;
                    }
                }
                return false;
            }
            /// <summary>
            /// Walks every page from from to to inclusive and yields those inside any range,
            /// ascending and each once, so overlapping ranges 1-3 and 2-4 yield 1, 2, 3, 4.
            /// </summary>
            public IEnumerable<int> ToEnumerable(int from, int to)
            {
                foreach (var i in Library.Standard.Range(from, to + 1))
                {
                    if (IsIncluded(i))
                    {
                        yield return i;
                    }
                }
            }
        }
    }
}
