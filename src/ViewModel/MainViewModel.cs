/*
 * Records microphone audio into an in-memory WAV, sends it as FLAC to a speech recognizer, and
 * shows the returned hypotheses so the user can send one as an SMS. StartRecording writes a header
 * with zero size fields; each microphone buffer event appends samples and feeds the PCM view
 * model; StopRecording fills in the sizes. SendToGoogle converts a copy of the audio and posts it.
 * Both web callbacks compare a captured recordIndex with the current one and drop results from an
 * older recording. A 33 ms DispatcherTimer pumps the XNA FrameworkDispatcher, which the XNA
 * Microphone needs in order to raise its events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using HandsfreeSms.AppResources;
using Json;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using System.Text;
using System.Net;
using System.Windows.Media.Imaging;

namespace HandsfreeSms.ViewModel
{
    public class MainViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Sized in the constructor to hold exactly one BufferDuration of samples.
        /// </summary>
        private byte[] buffer;
        private Microphone microphone = Microphone.Default;
        private MemoryStream stream = new MemoryStream();
        private SoundEffectInstance soundInstance;

        public MainViewModel()
        {
            Pcm = new PcmViewModel();
            Wallpapers = new Wallpapers();
            Hypotheses = new BindingList<string>();
            // Microphone samples are 16-bit mono, so at a 16000 Hz sample rate a 500 ms buffer is
            // 16000 bytes.
            this.microphone.BufferDuration = TimeSpan.FromMilliseconds(500);
            this.microphone.BufferReady += new EventHandler<EventArgs>(microphone_BufferReady);
            this.buffer = new byte[this.microphone.GetSampleSizeInBytes(this.microphone.BufferDuration)];
            DispatcherTimer dt = new DispatcherTimer();
            dt.Interval = TimeSpan.FromMilliseconds(33);
            dt.Tick += new EventHandler(dt_Tick); dt.Start();
            Wallpapers.Load();
            Wallpapers.Loaded += Wallpapers_Loaded;
        }

        void Wallpapers_Loaded(object sender, EventArgs e)
        {
            Action action = () => {
                ImageBrush brush = new ImageBrush();
                // The brush and BitmapImage are built inside a UI-thread action, since Loaded can
                // be raised on Load's worker thread.
                brush.ImageSource = new BitmapImage(Wallpapers[Wallpapers.Index].SourceUri);
                brush.Stretch = Stretch.UniformToFill;
                Wallpaper = brush;
            };
            AsyncInvoke.InvokeInGui(action, true);
        }

        public BindingList<string> Hypotheses { get; set; }
        public Wallpapers Wallpapers { get; set; }
        
        public PcmViewModel Pcm { get; private set; }

        public bool IsRecording
        {
            get { return _isRecording; }
            set
            {
                if (_isRecording != value)
                {
                    _isRecording = value;
                    NotifyPropertyChanged("IsRecording");
                }
            }
        }

        private bool _isRecording
        {
            get;
            set;
        }

        /// <summary>
        /// Hides the base Load(): calls through a MainViewModel reference reach this empty method,
        /// while LoadCommand, created in the base constructor, still runs the base one.
        /// </summary>
        public void Load()
        {
        }

        public void StartRecording()
        {
            IsRecording = true;
            // Each recording discards the previous audio and starts a new stream with a 44-byte
            // header.
            stream.Dispose();
            stream = new MemoryStream();
            WriteWavHeader(stream, this.microphone.SampleRate);
            microphone.Start();
            // Bumping the counter makes callbacks from any request still in flight discard their
            // results.
            recordIndex++;
        }

        public void StopRecording()
        {
            if (IsRecording)
            {
                IsRecording = false;
                microphone.Stop();
                // The header's size fields stay zero until recording stops.
                UpdateWavHeader(stream);
            }
        }

        public void SendToGoogle()
        {
            // ToArray copies the whole stream, header included, whatever its Position, so the
            // converter gets its own stream.
            var newStr = new MemoryStream(stream.ToArray());
            var fStream = CUETools.FlakeExe.Flake.ConvertWavToFlac(newStr);
            // The rate sent in the Content-Type is fixed at 16000, not read from the microphone.
            GoogleSpeechRequest(fStream, 16000);
        }

        public void SendSms(string text)
        {
            SmsComposeTask smsComposeTask = new SmsComposeTask();
            smsComposeTask.Body = text;
            smsComposeTask.Show();
            Navigation.ToHome();
        }

        /// <summary>
        /// The speech recognizer's address; the host may point it at another server.
        /// </summary>
        public static string SpeechApiUrl { get; set; } = "https://www.google.com/speech-api/v1/recognize";

        public void GoogleSpeechRequest(Stream file, int sampleRate)
        {
            // Asks for up to 10 results in the current culture's language, named like "en-US".
            var request = WebRequest.Create(SpeechApiUrl + "?xjerr=1&client=chromium&lang=" + System.Globalization.CultureInfo.CurrentCulture.Name + "&maxresults=10");
            request.Method = "POST";
            request.ContentType = "audio/x-flac; rate=" + sampleRate;
            // Each callback compares this snapshot with the live counter to detect a newer
            // recording.
            ulong currentRecordIndex = recordIndex;
            request.BeginGetRequestStream(
                ar => RequestStreamCallback(request, ar, file, currentRecordIndex),
                null);
        }

        void RequestStreamCallback(WebRequest request, IAsyncResult ar, Stream file, ulong currentRecordIndex)
        {
            Stream requestStream = null;
            try
            {
                requestStream = request.EndGetRequestStream(ar);
                // Write to the request stream.
                byte[] buffer = new Byte[102400];
                // Rewinds because the converter may leave the stream positioned at its end.
                file.Seek(0, SeekOrigin.Begin);
                int bytesRead;
                while ((bytesRead = file.Read(buffer, 0, buffer.Length)) > 0)
                {
                    requestStream.Write(buffer, 0, bytesRead);
                }
                file.Close();
                requestStream.Close();
                // If a new recording started during the upload, no response is requested.
                if (currentRecordIndex != recordIndex)
                    return;

                request.BeginGetResponse(
                    ar2 => GetResponseCallback(request, ar2, currentRecordIndex),
                    null);
            }
            catch (Exception)
            {
                // On any failure, including in EndGetRequestStream, the streams are closed and the
                // UI thread shows an error and returns to the main page.
                file.Close();
                if (requestStream != null)
                    requestStream.Close();
                Dispatcher.BeginInvoke(() => {
                    MessageBox.Show(LocalizedStringsResource.some_error);
                    Navigation.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                });
            }
        }

        private void GetResponseCallback(WebRequest request, IAsyncResult ar2, ulong currentRecordIndex)
        {
            Stream responseStream;
            WebResponse response;
            StreamReader streamReader;
            try
            {
                response = request.EndGetResponse(ar2);
                responseStream = response.GetResponseStream();
                streamReader = new StreamReader(responseStream);
                // A result that has become stale is dropped before its body is read.
                if (currentRecordIndex != recordIndex)
                {
                    response.Close();
                    return;
                }
                string responseFromServer = streamReader.ReadToEnd();
                // Parsing runs on the UI thread because Hypotheses, MessageBox and navigation are
                // used there; a recording may start before it runs, hence the second check.
                Dispatcher.BeginInvoke(() => {
                    try
                    {
                        if (currentRecordIndex != recordIndex)
                            return;

                        var jr = new JsonReader(responseFromServer);
                        var jsonObj = jr.ReadObject(null);

                        // Expects a "hypotheses" array of objects with "utterance" strings:
                        // {"hypotheses":[{"utterance":"hi"}]} yields ["hi"]. A missing key throws,
                        // and the catch below shows its type and message.
                        var list = (jsonObj["hypotheses"] as object[]).Cast<Dictionary<string, object>>().Select(item => item["utterance"] as string).ToList();
                        Hypotheses.Clear();
                        Hypotheses.AddRange(list);
                        if (list.Count > 0)
                        {
                            Navigation.ToSelectText();
                        }
                        else
                        {
                            MessageBox.Show("Repeat, please. :(");
                            Navigation.ToStartRecording();
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(e.GetType().Name + " - " + e.Message);
                    }
                });
                // Closing right after posting is fine because the body is already in a string.
                streamReader.Close();
                responseStream.Close();
                response.Close();
            }
            catch (Exception)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show(LocalizedStringsResource.some_error);
                    Navigation.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                });
            }
        }

        void microphone_BufferReady(object sender, EventArgs e)
        {
            this.microphone.GetData(this.buffer);
            // The whole buffer is appended on each event, so the audio grows in 500 ms steps.
            stream.Write(this.buffer, 0, this.buffer.Length);
            Pcm.LoadAudioData(this.buffer);
        }

        void dt_Tick(object sender, EventArgs e)
        {
            try
            {
                // Exceptions are swallowed so the timer keeps ticking.
                FrameworkDispatcher.Update();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes a 44-byte PCM header for 16-bit mono, so ByteRate is the rate times 2, e.g. 32000
        /// for 16000 Hz; both size fields start as 0.
        /// </summary>
        private void WriteWavHeader(Stream stream, int sampleRate)
        {
            // The ASCII tags encode to exactly 4 bytes each in UTF-8.
            Encoding encoding = System.Text.Encoding.UTF8;
            // RIFF header
            stream.Write(encoding.GetBytes("RIFF"), 0, 4);
            stream.Write(BitConverter.GetBytes(0), 0, 4); // EOF - 8
            stream.Write(encoding.GetBytes("WAVE"), 0, 4);

            // fmt chunk
            stream.Write(encoding.GetBytes("fmt "), 0, 4);
            stream.Write(BitConverter.GetBytes(16), 0, 4);// Length of fmt data (subchunk1Size)
            stream.Write(BitConverter.GetBytes((short)1), 0, 2); // (Audio Format (1 means no compression))
            stream.Write(BitConverter.GetBytes((short)1), 0, 2); // NumChannels

            stream.Write(BitConverter.GetBytes(sampleRate), 0, 4);
            stream.Write(BitConverter.GetBytes(sampleRate * 2), 0, 4); // ByteRate
            stream.Write(BitConverter.GetBytes((short)2), 0, 2); // BlockAlign
            stream.Write(BitConverter.GetBytes((short)16), 0, 2); // BitsPerSample

            // data chunk
            stream.Write(encoding.GetBytes("data"), 0, 4);
            stream.Write(BitConverter.GetBytes(0), 0, 4); // Length of PCM data
        }

        private void UpdateWavHeader(Stream stream)
        {
            if (!stream.CanSeek)
            {
                throw new Exception("Can't seek stream to update wav header");
            }
            // Restores the position afterwards so later writes still append.
            var pos = stream.Position;
            // EOF
            stream.Seek(4, SeekOrigin.Begin);
            // For one second at 16000 Hz the length is 44 + 32000 = 32044, so 32036 is stored here
            // and 32000 at offset 40.
            stream.Write(BitConverter.GetBytes((int)stream.Length - 8), 0, 4);
            // data chunk
            stream.Seek(40, SeekOrigin.Begin);
            stream.Write(BitConverter.GetBytes((int)stream.Length - 44), 0, 4);
            // Return to where we were
            stream.Seek(pos, SeekOrigin.Begin);
        }

        private ImageBrush _wallpaper;
        public ImageBrush Wallpaper
        {
            get { return _wallpaper; }
            set
            {
                if (_wallpaper != value)
                {
                    _wallpaper = value;
                    NotifyPropertyChanged("Wallpaper");
                }
            }
        }

        /// <summary>
        /// Counts recordings started; used only to recognise stale web results.
        /// </summary>
        private ulong recordIndex = 0;

        /// <summary>
        /// Set by SelectTextPage when Back is pressed; not read in this class.
        /// </summary>
        public bool GoBack
        {
            get;
            set;
        }
    }
}
