// Stand-in for the Windows OCR engine, which exists only on Windows:
// recognition hands on to the tesseract command.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Windows.Foundation;
using Windows.Graphics.Imaging;

namespace Windows.Media.Ocr
{
    public sealed class OcrEngine
    {
        private readonly string language;

        private OcrEngine(string language)
        {
            this.language = language;
        }

        public static uint MaxImageDimension => 10000;

        // The profile language counts when tesseract has data for it; its list starts with a title line.
        public static OcrEngine TryCreateFromUserProfileLanguages()
        {
            // This stub tries only the current UI culture, unlike Windows, which tries each
            // language in the user profile and builds an engine for the first one it supports.
            string language = CultureInfo.CurrentUICulture.ThreeLetterISOLanguageName;
            var listed = Tesseract(null, "--list-langs").Split('\n').Skip(1).Select(line => line.Trim());
            return listed.Contains(language) ? new OcrEngine(language) : null;
        }

        public IAsyncOperation<OcrResult> RecognizeAsync(SoftwareBitmap bitmap)
        {
            return new AsyncOperation<OcrResult>(() =>
            {
                // A binary PPM of the bitmap's colours goes to tesseract's standard input.
                var image = new MemoryStream();
                byte[] header = Encoding.ASCII.GetBytes("P6\n" + bitmap.PixelWidth + " " + bitmap.PixelHeight + "\n255\n");
                image.Write(header, 0, header.Length);
                for (int index = 0; index < bitmap.Pixels.Length; index += 4)
                {
                    image.WriteByte(bitmap.Pixels[index + 2]);
                    image.WriteByte(bitmap.Pixels[index + 1]);
                    image.WriteByte(bitmap.Pixels[index]);
                }
                string tsv = Tesseract(image.ToArray(), "stdin", "stdout", "-l", language, "tsv");

                // Word rows are level 5: level, page, block, paragraph, line, word, left, top, width, height, confidence, text.
                var lines = new List<OcrLine>();
                string lineKey = null;
                foreach (string[] row in tsv.Split('\n').Select(row => row.TrimEnd('\r').Split('\t')))
                {
                    if (row.Length < 12 || row[0] != "5" || row[11].Trim().Length == 0)
                    {
                        continue;
                    }
                    string key = row[2] + " " + row[3] + " " + row[4];
                    if (key != lineKey)
                    {
                        lines.Add(new OcrLine());
                        lineKey = key;
                    }
                    double[] box = row.Skip(6).Take(4).Select(value => double.Parse(value, CultureInfo.InvariantCulture)).ToArray();
                    lines[lines.Count - 1].Words.Add(new OcrWord(row[11].Trim(), new Rect(box[0], box[1], box[2], box[3])));
                }
                return new OcrResult(string.Join(" ", lines.Select(line => string.Join(" ", line.Words.Select(word => word.Text)))), lines);
            });
        }

        // Runs tesseract and gives its standard output; its messages never reach ours.
        private static string Tesseract(byte[] input, params string[] arguments)
        {
            var start = new ProcessStartInfo("tesseract", arguments)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8
            };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEndAsync();
                var error = process.StandardError.ReadToEndAsync();
                if (input != null)
                {
                    process.StandardInput.BaseStream.Write(input, 0, input.Length);
                }
                process.StandardInput.Close();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(error.Result.Trim());
                }
                return output.Result;
            }
        }
    }

    public sealed class OcrResult
    {
        internal OcrResult(string text, IReadOnlyList<OcrLine> lines)
        {
            Text = text;
            Lines = lines;
        }

        public string Text { get; }
        public IReadOnlyList<OcrLine> Lines { get; }
    }

    /// <summary>
    /// Unlike the Windows OcrLine, this one has no Text property and exposes a mutable list of
    /// words rather than a read-only one.
    /// </summary>
    public sealed class OcrLine
    {
        public List<OcrWord> Words { get; } = new List<OcrWord>();
    }

    public sealed class OcrWord
    {
        internal OcrWord(string text, Rect boundingRect)
        {
            Text = text;
            BoundingRect = boundingRect;
        }

        public string Text { get; }
        public Rect BoundingRect { get; }
    }
}
