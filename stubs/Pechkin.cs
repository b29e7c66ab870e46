// Stand-in for Pechkin (not served here): converts HTML to PDF through Debian's wkhtmltopdf, HTML on stdin, PDF on stdout.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Pechkin
{
    public class GlobalConfig
    {
    }

    public class ObjectConfig
    {
        internal readonly List<string> Flags = new List<string>();

        public ObjectConfig SetPrintBackground(bool value) { return Flag(value, "--background", "--no-background"); }
        public ObjectConfig SetAllowLocalContent(bool value) { return Flag(value, "--enable-local-file-access", "--disable-local-file-access"); }
        public ObjectConfig SetLoadImages(bool value) { return Flag(value, "--images", "--no-images"); }
        public ObjectConfig SetScreenMediaType(bool value) { return Flag(value, "--no-print-media-type", "--print-media-type"); }
        public ObjectConfig SetCreateExternalLinks(bool value) { return Flag(value, "--enable-external-links", "--disable-external-links"); }

        private ObjectConfig Flag(bool value, string whenTrue, string whenFalse)
        {
            Flags.Add(value ? whenTrue : whenFalse);
            return this;
        }
    }

    public static class Factory
    {
        public static Converter Create(GlobalConfig config)
        {
            // This stub ignores the configuration, unlike Pechkin, whose converter takes its
            // global settings from it.
            return new Converter();
        }
    }

    public class Converter
    {
        public byte[] Convert(ObjectConfig config, string html)
        {
            // This stub runs the wkhtmltopdf program instead of Pechkin's in-process library, and
            // it does not check the exit code.
            var start = new ProcessStartInfo("wkhtmltopdf", "--quiet --encoding utf-8 " + string.Join(" ", config.Flags) + " - -")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            using (var pdf = new MemoryStream())
            {
                byte[] input = Encoding.UTF8.GetBytes(html);
                process.StandardInput.BaseStream.Write(input, 0, input.Length);
                process.StandardInput.Close();
                process.StandardOutput.BaseStream.CopyTo(pdf);
                process.WaitForExit();
                return pdf.ToArray();
            }
        }
    }
}
