/*
 * Runs FocalConv.exe under mono as a child process and checks its console output and files. Each
 * test feeds a script of typed answers through standard input, then asserts on the text the
 * program prints and on what it leaves in the temporary folder. The constructor gives each test
 * its own folder holding a copy of the exe, and Dispose deletes that folder. Jpeg and LayIni set
 * up inputs there before Run, and Count tallies how many times a message appears.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace FocalConv.Tests
{
    // Runs FocalConv.exe under mono as a user does, in a new folder that holds the exe (and so
    // exif.ini). data/plain.jpg holds Make and Model, and its last EXIF item is ColorSpace;
    // data/focal.jpg also holds FocalLength; data/noexif.jpg holds no EXIF at all.
    public class FocalConvTests : IDisposable
    {
        /// <summary>
        /// Tab-separated lines: two header values, a blank line, then a maker/model/factor table
        /// with one Canon row whose factor is 1.6.
        /// </summary>
        const string Ini = "作者名\tMe\n撮影編集著作権者\tMy Copy\n\nメーカー名\t機種\t換算倍率\nCanon\tCanon EOS 40D\t1.6\n";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh random folder and
        /// no exif.ini left over from another test.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public FocalConvTests()
        {
            Directory.CreateDirectory(dir);
            // The exe looks for exif.ini beside itself, so the copy in the test folder decides
            // which ini a run reads or writes.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FocalConv.exe"), Path.Combine(dir, "FocalConv.exe"));
        }

        public void Dispose() => Directory.Delete(dir, true);

        void Jpeg(string data, string name) =>
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", data), Path.Combine(dir, name));

        void LayIni(string text) => File.WriteAllText(Path.Combine(dir, "exif.ini"), text);

        string Run(string input, params string[] args)
        {
            // Each argument is wrapped in double quotes so that paths with spaces reach the
            // program as one argument.
            var psi = new ProcessStartInfo("mono", "FocalConv.exe " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            // MONO_IOMAP makes mono ignore path case and accept backslashes. LANG makes the
            // console write UTF-8, matching StandardOutputEncoding so the Japanese messages can be
            // matched.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["LANG"] = "C.UTF-8";
            using (var p = Process.Start(psi))
            {
                p.StandardInput.Write(input);
                // Closing input sends end-of-file, so a prompt the script does not answer cannot
                // block the program.
                p.StandardInput.Close();
                // All output is read before waiting for exit, so a full output pipe cannot stall
                // the child. The 60-second limit then fails a hung run.
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                Assert.DoesNotContain("エラーが発生しました", output);
                return output;
            }
        }

        /// <summary>
        /// Counts non-overlapping occurrences. For example, "xAyA" split on "A" gives three pieces,
        /// so the count is 2.
        /// </summary>
        static int Count(string text, string part) => text.Split(new[] { part }, StringSplitOptions.None).Length - 1;

        [Fact]
        public void FirstRunWritesExifIniThatTheNextRunReads()
        {
            Jpeg("plain.jpg", "a.jpg");
            string output = Run("Me\nMy Copy\n11.7\n2.8\n1.5\n\n", "a.jpg");
            Assert.Contains("exif.iniの読み込みに失敗しました。", output);
            Assert.Contains("exif.iniに今回の指定内容を書き込みしました。", output);
            string ini = File.ReadAllText(Path.Combine(dir, "exif.ini"));
            Assert.Contains("作者名\tMe\n撮影編集著作権者\tMy Copy\n\n", ini);
            Assert.Contains("\nCanon\tCanon EOS 40D\t1.5\n", ini);

            Jpeg("plain.jpg", "b.jpg");
            Jpeg("noexif.jpg", "n.jpg");
            // With exif.ini now present, only focal length and F-number are asked. n.jpg has no
            // EXIF, yet the author is still expected to be written to it.
            output = Run("11.7\n2.8\n\n", "b.jpg", "n.jpg");
            Assert.Contains("exif.iniを読み込みできました。", output);
            Assert.Equal(2, Count(output, "作者名を書き込みました"));
            Assert.Equal(2, Count(output, "最終保存が完了しました"));
            Assert.DoesNotContain("作者名 を入力", output);
            Assert.DoesNotContain("換算倍率 を入力", output);
            // The asserted 18 matches 11.7 × 1.5 = 17.55 rounded.
            Assert.Contains("35mm換算焦点距離 18 を書き込みました", output);
        }

        [Fact]
        public void LaidExifIniIsReadAndNothingIsAskedTwice()
        {
            LayIni(Ini);
            Jpeg("plain.jpg", "a.jpg");
            string output = Run("11.7\n2.8\n\n", "a.jpg");
            Assert.Contains("exif.iniを読み込みできました。", output);
            Assert.DoesNotContain("作者名 を入力", output);
            Assert.DoesNotContain("撮影著作権者/編集著作権者 を入力", output);
            Assert.DoesNotContain("換算倍率 を入力", output);
            // The asserted 19 matches 11.7 × 1.6 = 18.72 rounded.
            Assert.Contains("35mm換算焦点距離 19 を書き込みました", output);
        }

        [Fact]
        public void CommandLineFilesThenFolder()
        {
            Jpeg("plain.jpg", "a.jpg");
            Jpeg("plain.jpg", "b.jpg");
            // A leading minus is expected to carry the answer over to the next file, so one
            // question serves both files.
            string output = Run("Me\nMy Copy\n-11.7\n-2.8\n1.5\n\n", "a.jpg", "b.jpg");
            Assert.Equal(2, Count(output, "作者名を書き込みました"));
            Assert.Equal(2, Count(output, "撮影編集著作権者を書き込みました"));
            Assert.Equal(1, Count(output, "の焦点距離が不明です。"));
            Assert.Equal(2, Count(output, "焦点距離 11.7 を書き込みました"));
            Assert.Contains("レンズ最小F値 2.8 を書き込みました", output);
            Assert.Equal(2, Count(output, "35mm換算焦点距離 18 を書き込みました"));
            Assert.Equal(2, Count(output, "最終保存が完了しました"));
            Assert.EndsWith("処理が終了しました。Enter キーを押してください。\n", output);

            Directory.CreateDirectory(Path.Combine(dir, "pics"));
            Jpeg("plain.jpg", "pics/c.jpg");
            // When a folder is given first, the file given after it is expected to be ignored.
            output = Run("-11.7\n-2.8\n\n", "pics", "a.jpg");
            Assert.Contains("画像ファイル c.jpg \n", output);
            Assert.DoesNotContain("画像ファイル a.jpg", output);
            Assert.Contains("最終保存が完了しました", output);
            // Files ending in "$.jpg" are the program's temporary copies, and none may remain
            // after a run.
            Assert.Empty(Directory.GetFiles(dir, "*$.jpg", SearchOption.AllDirectories));

            output = Run("\n", "missing.jpg");
            Assert.Contains("【エラー】指定されたファイルまたはフォルダが存在しません。", output);
        }

        [Fact]
        public void InteractiveRunSkipsEmptyLinesDropsQuotesAndEndsOnExit()
        {
            LayIni(Ini);
            Jpeg("plain.jpg", "a.jpg");
            Directory.CreateDirectory(Path.Combine(dir, "empty"));
            // With no arguments the program asks for paths repeatedly. The script gives a blank
            // line, a quoted path, answers, an empty folder, a missing name and exit. The count of
            // four prompts expects the blank line to be passed over without a new prompt.
            string output = Run("\n\"" + Path.Combine(dir, "a.jpg") + "\"\n11.7\n2.8\n" + Path.Combine(dir, "empty") + "\nmissing\nexit\n");
            Assert.Contains("最終保存が完了しました", output);
            Assert.Contains("【エラー】指定されたフォルダにはJPEGファイルが存在しません。", output);
            Assert.Contains("【エラー】指定されたファイルまたはフォルダが存在しません。", output);
            Assert.Equal(4, Count(output, "フォルダ名”を入力してください。"));
            Assert.DoesNotContain("Enter キーを押してください", output);
        }

        [Fact]
        public void ZeroSkipsOneFileMinusZeroSkipsToTheEndZeroFactorSkips35mm()
        {
            LayIni("作者名\tMe\n撮影編集著作権者\tMy Copy\n\nメーカー名\t機種\t換算倍率\n");
            foreach (string name in new[] { "a.jpg", "b.jpg", "c.jpg", "d.jpg" })
            {
                Jpeg("plain.jpg", name);
            }
            // The script is meant to trace as follows. On a.jpg, "abc" is refused and 0 skips that
            // file's values. On b.jpg, 11.7 is accepted, "f2.8" is refused, 2.8 is accepted, "x"
            // is refused and factor 0 skips the 35mm value. On c.jpg, -0 skips c and d. That gives
            // three files asked for focal length and one asked for F-number.
            string output = Run("abc\n0\n11.7\nf2.8\n2.8\nx\n0\n-0\n\n", "a.jpg", "b.jpg", "c.jpg", "d.jpg");
            Assert.Equal(3, Count(output, "の焦点距離が不明です。"));
            Assert.Equal(1, Count(output, "のレンズ最小F値が不明です。"));
            Assert.Equal(3, Count(output, "焦点距離の書き込みをスキップしました。"));
            Assert.Equal(3, Count(output, "レンズ最小F値の書き込みをスキップしました。"));
            Assert.Contains("35mm換算焦点距離の書き込みをスキップしました", output);
            Assert.DoesNotContain("35mm換算焦点距離 ", output);
        }

        [Fact]
        public void FileWithFocalLengthIsNotAsked()
        {
            LayIni(Ini);
            Jpeg("focal.jpg", "a.jpg");
            string output = Run("\n", "a.jpg");
            Assert.Contains("焦点距離はすでに存在します", output);
            Assert.Contains("レンズ最小F値はすでに存在します", output);
            Assert.DoesNotContain("焦点距離が不明です", output);
            Assert.Contains("35mm換算焦点距離 80 を書き込みました", output);
        }

        [Fact]
        public void ExistingTemporaryFileKeepsTheOriginal()
        {
            LayIni(Ini);
            Jpeg("plain.jpg", "a.jpg");
            // The temporary name for a.jpg is taken beforehand. The run must fail and leave a.jpg
            // byte-for-byte equal to the source image.
            Jpeg("focal.jpg", "a$.jpg");
            string output = Run("11.7\n2.8\n\n", "a.jpg");
            Assert.Contains("【エラー】一時ファイルの作成で失敗しました", output);
            Assert.DoesNotContain("最終保存が完了しました", output);
            Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "plain.jpg")),
                File.ReadAllBytes(Path.Combine(dir, "a.jpg")));
        }
    }
}
