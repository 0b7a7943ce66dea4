/*
 * Stand-in for the speech recognizer the app posts to: an HTTP server on 127.0.0.1 (port from the
 * first argument). A POST with a FLAC body is turned into 16 kHz mono WAV by sox and read by
 * pocketsphinx_continuous; the words it prints are the one hypothesis of the reply, in the compact
 * JSON that JsonReader reads: {"status":0,"id":"","hypotheses":[{"utterance":"..."}]}, with
 * "hypotheses":[] when nothing was recognized.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace SpeechApi
{
    public static class Server
    {
        public static void Main(string[] args)
        {
            Listen(int.Parse(args[0]));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts answering on http://127.0.0.1:port/ on a background thread.
        /// </summary>
        public static void Listen(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Answer(context));
                }
            }) { IsBackground = true }.Start();
        }

        private static void Answer(HttpListenerContext context)
        {
            var flac = Path.GetTempFileName();
            var wav = flac + ".wav";
            try
            {
                using (var file = File.Create(flac))
                    context.Request.InputStream.CopyTo(file);
                Run("sox", "-t flac \"" + flac + "\" -r 16000 -c 1 -b 16 \"" + wav + "\"");
                var words = string.Join(" ", Run("pocketsphinx_continuous", "-infile \"" + wav + "\" -logfn /dev/null")
                    .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
                var json = "{\"status\":0,\"id\":\"\",\"hypotheses\":["
                    + (words.Length == 0 ? "" : "{\"utterance\":\"" + words.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}")
                    + "]}";
                var body = Encoding.UTF8.GetBytes(json);
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                context.Response.StatusCode = 500;
            }
            finally
            {
                context.Response.Close();
                File.Delete(flac);
                File.Delete(wav);
            }
        }

        private static string Run(string program, string arguments)
        {
            var info = new ProcessStartInfo(program, arguments) { RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(info))
            {
                process.ErrorDataReceived += (sender, e) => { };
                process.BeginErrorReadLine();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(program + " exited with code " + process.ExitCode);
                return output;
            }
        }
    }
}
