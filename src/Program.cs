/*
 * Main accepts exactly one existing file path and hands it to Run, which does the work
 * synchronously by blocking on each WinRT async call in turn. Run builds an engine from the user's
 * profile languages, decodes the file to a BGRA8 bitmap, rejects oversized images, recognizes
 * text, and turns each line into a page-relative box. The JSON is assembled by hand with
 * JsonString for strings and Number for coordinates. On success the exit code is 0; any exception
 * ends in Main's catch, which prints an ok:false object of the same shape and returns 2.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.Graphics.Imaging;
using Windows.Media.Ocr;

// Decodes one local image, runs the Windows OCR engine on it, then
// writes UTF-8 JSON with normalized line bounding boxes to stdout.
static class Program
{
    /// <summary>
    /// Holds one OCR line's joined text and its box as fractions of the bitmap's pixel width and
    /// height.
    /// </summary>
    private sealed class TextItem
    {
        public string Text;
        public double Left;
        public double Top;
        public double Width;
        public double Height;
    }

    // Escape the OCR text as JSON requires. Control characters use the
    // six-character \u000X form.
    static string JsonString(string value)
    {
        // A null value becomes an empty JSON string rather than the literal null.
        if (value == null)
        {
            return "\"\"";
        }
        var text = new StringBuilder("\"");
        foreach (char character in value)
        {
            switch (character)
            {
                case '\\': text.Append("\\\\"); break;
                case '"': text.Append("\\\""); break;
                case '\n': text.Append("\\n"); break;
                case '\r': text.Append("\\r"); break;
                case '\t': text.Append("\\t"); break;
                default:
                    if (character < 32)
                    {
                        text.Append("\\u").Append(((int)character).ToString("x4"));
                    }
                    else
                    {
                        text.Append(character);
                    }
                    break;
            }
        }
        return text.Append('"').ToString();
    }

    // Emit stable normalized decimals; invariant culture avoids comma decimals.
    static string Number(double value)
    {
        // Clamps to [0, 1], so 1.02 prints as 1. The format keeps at most six decimals and drops
        // trailing zeros, so 0.5 prints as 0.5 and 0.1234567 prints as 0.123457.
        double bounded = Math.Max(0, Math.Min(1, value));
        return bounded.ToString("0.######", CultureInfo.InvariantCulture);
    }

    static int Run(string imagePath)
    {
        var engine = OcrEngine.TryCreateFromUserProfileLanguages();
        // A null engine means no installed OCR language matches the profile languages; the throw
        // is reported through Main's catch.
        if (engine == null)
        {
            throw new InvalidOperationException("Aucune langue OCR Windows n'est installée.");
        }
        // GetResult rethrows the original exception rather than an AggregateException, so its
        // message reaches the error JSON unchanged.
        var file = StorageFile.GetFileFromPathAsync(Path.GetFullPath(imagePath)).AsTask().GetAwaiter().GetResult();
        var stream = file.OpenAsync(FileAccessMode.Read).AsTask().GetAwaiter().GetResult();
        try
        {
            var decoder = BitmapDecoder.CreateAsync(stream).AsTask().GetAwaiter().GetResult();
            var bitmap = decoder.GetSoftwareBitmapAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied).AsTask().GetAwaiter().GetResult();
            try
            {
                // The size check runs before recognition, so an oversized image yields the error
                // JSON instead of an engine failure.
                if (bitmap.PixelWidth > OcrEngine.MaxImageDimension || bitmap.PixelHeight > OcrEngine.MaxImageDimension)
                {
                    throw new InvalidOperationException("L'image dépasse la dimension maximale de l'OCR Windows.");
                }
                var result = engine.RecognizeAsync(bitmap).AsTask().GetAwaiter().GetResult();
                var items = new List<TextItem>();

                // Merge each line's word bounds into one page-relative box.
                foreach (var line in result.Lines)
                {
                    var words = line.Words.ToArray();
                    // Min and Max throw on an empty sequence, so wordless lines are skipped.
                    if (words.Length == 0)
                    {
                        continue;
                    }
                    // For words at x 10 (width 40) and x 60 (width 30), left is 10 and right is
                    // 90; on a 400-pixel-wide bitmap this gives left 0.025 and width 0.2.
                    double left = words.Min(word => word.BoundingRect.X);
                    double top = words.Min(word => word.BoundingRect.Y);
                    double right = words.Max(word => word.BoundingRect.X + word.BoundingRect.Width);
                    double bottom = words.Max(word => word.BoundingRect.Y + word.BoundingRect.Height);
                    items.Add(new TextItem
                    {
                        Text = string.Join(" ", words.Select(word => word.Text)),
                        Left = left / bitmap.PixelWidth,
                        Top = top / bitmap.PixelHeight,
                        Width = (right - left) / bitmap.PixelWidth,
                        Height = (bottom - top) / bitmap.PixelHeight
                    });
                }

                var json = new StringBuilder();
                // The top-level text is the engine's own full text, not the items joined together.
                json.Append("{\"ok\":true,\"text\":").Append(JsonString(result.Text)).Append(",\"textItems\":[");
                for (int index = 0; index < items.Count; index++)
                {
                    if (index > 0) json.Append(',');
                    var item = items[index];
                    // Windows OCR reports no confidence; a fixed value is emitted.
                    json.Append("{\"text\":").Append(JsonString(item.Text)).Append(",\"confidence\":0.85,\"left\":")
                        .Append(Number(item.Left)).Append(",\"top\":").Append(Number(item.Top)).Append(",\"width\":")
                        .Append(Number(item.Width)).Append(",\"height\":").Append(Number(item.Height)).Append('}');
                }
                json.Append("]}");
                // UTF-8 output keeps accented text intact regardless of the console's code page.
                Console.OutputEncoding = Encoding.UTF8;
                Console.WriteLine(json.ToString());
                return 0;
            }
            finally
            {
                // The inner finally releases the bitmap before the outer one releases the stream,
                // even when recognition throws.
                bitmap.Dispose();
            }
        }
        finally
        {
            stream.Dispose();
        }
    }

    public static int Main(string[] arguments)
    {
        try
        {
            if (arguments.Length != 1 || !File.Exists(arguments[0]))
            {
                throw new ArgumentException("Chemin d'image OCR absent ou invalide.");
            }
            return Run(arguments[0]);
        }
        catch (Exception error)
        {
            Console.OutputEncoding = Encoding.UTF8;
            // The failure object keeps the same keys as success, with empty text and items, so a
            // reader can parse either outcome the same way.
            Console.WriteLine("{\"ok\":false,\"error\":" + JsonString(error.Message) + ",\"text\":\"\",\"textItems\":[]}");
            return 2;
        }
    }
}
