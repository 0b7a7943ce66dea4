/*
 * Stand-in for CUETools' Flake FLAC encoder: a WAV stream in, a FLAC stream out, the encoding
 * handed on to Debian's flac.
 */
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace CUETools.FlakeExe
{
    public static class Flake
    {
        public static Stream ConvertWavToFlac(Stream wav)
        {
            var info = new ProcessStartInfo("flac", "--totally-silent --stdout -")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(info))
            {
                var input = Task.Run(() =>
                {
                    wav.CopyTo(process.StandardInput.BaseStream);
                    process.StandardInput.Close();
                });
                var flac = new MemoryStream();
                process.StandardOutput.BaseStream.CopyTo(flac);
                input.Wait();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new IOException("flac exited with code " + process.ExitCode);
                flac.Position = 0;
                return flac;
            }
        }
    }
}
