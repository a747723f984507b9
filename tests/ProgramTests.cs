/*
 * Each test starts the built program under dotnet with one image path and a locale in LC_ALL, then
 * reads the JSON it prints. The first test checks a good run: it expects exit code 0, the joined
 * text, and one item per recognized line with a box. The second test runs four bad inputs and
 * expects the same error object each time, with only the message changing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using Xunit;

// Runs the built tool as a user would and reads its JSON.
public class ProgramTests
{
    static (int Exit, JsonElement Json) Run(string language, string imagePath)
    {
        var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Program.dll"));
        start.ArgumentList.Add(imagePath);
        // The locale in LC_ALL is what the program sees as its UI culture, and the OCR language
        // follows from it.
        start.Environment["LC_ALL"] = language;
        using var process = Process.Start(start);
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // Standard output is parsed whatever the exit code, so the program has to print valid JSON
        // even when it fails.
        return (process.ExitCode, JsonDocument.Parse(output).RootElement);
    }

    static string Data(string name) => Path.Combine(AppContext.BaseDirectory, "data", name);

    [Fact]
    public void RecognizesEachLineWithItsBox()
    {
        var (exit, json) = Run("fr_FR.UTF-8", Data("lines.png"));
        Assert.Equal(0, exit);
        Assert.Equal("Bonjour le monde Un été très réussi", json.GetProperty("text").GetString());
        var items = json.GetProperty("textItems");
        Assert.Equal(2, items.GetArrayLength());
        Assert.Equal("Bonjour le monde", items[0].GetProperty("text").GetString());
        Assert.Equal("Un été très réussi", items[1].GetProperty("text").GetString());
        foreach (var item in items.EnumerateArray())
        {
            foreach (var side in new[] { "left", "top", "width", "height" })
            {
                // Each side must fall between 0 and 1, so boxes are fractions of the image size
                // and not pixels.
                Assert.InRange(item.GetProperty(side).GetDouble(), 0, 1);
            }
        }
        // The second line must start at or below the bottom of the first, so the items come in
        // reading order and don't overlap vertically.
        Assert.True(items[1].GetProperty("top").GetDouble() >= items[0].GetProperty("top").GetDouble() + items[0].GetProperty("height").GetDouble());
    }

    [Fact]
    public void FailuresGiveTheErrorObject()
    {
        string notImage = Path.GetTempFileName();
        File.WriteAllText(notImage, "not an image");
        var cases = new[]
        {
            (Run("fr_FR.UTF-8", Data("missing.png")), "Chemin d'image OCR absent ou invalide."),
            (Run("fr_FR.UTF-8", notImage), "unknown image type"),
            (Run("ja_JP.UTF-8", Data("lines.png")), "Aucune langue OCR Windows n'est installée."),
            (Run("fr_FR.UTF-8", Data("wide.png")), "L'image dépasse la dimension maximale de l'OCR Windows.")
        };
        // The array initializer has already run every case at this point, so the temporary file
        // can be deleted before the results are checked.
        File.Delete(notImage);
        foreach (var ((exit, json), error) in cases)
        {
            // Every failure exits with code 2 and still gives the full object, with ok false,
            // empty text and no items.
            Assert.Equal(2, exit);
            Assert.False(json.GetProperty("ok").GetBoolean());
            Assert.Equal(error, json.GetProperty("error").GetString());
            Assert.Equal("", json.GetProperty("text").GetString());
            Assert.Equal(0, json.GetProperty("textItems").GetArrayLength());
        }
    }
}
