// The app as the host runs it: one app in this process for the tests here, which run one at a time
// and each begin on MainPage; the recognizer stand-in answers on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using HandsfreeSms;
using HandsfreeSms.AppResources;
using HandsfreeSms.ViewModel;
using Microsoft.Phone.Controls;
using PhoneHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AppFixture
{
    public static readonly StringWriter Output = new StringWriter();
    /// <summary>
    /// Text locks this wrapper, which its synchronized methods also lock, so reading Output doesn't
    /// overlap a write made through it.
    /// </summary>
    public static readonly TextWriter Writer = TextWriter.Synchronized(Output);

    public AppFixture()
    {
        var port = AppTests.FreePort();
        SpeechApi.Server.Listen(port);
        Environment.SetEnvironmentVariable("SPEECH_API_URL", "http://127.0.0.1:" + port + "/speech-api/v1/recognize");
        Console.SetOut(Writer);
        Host.Start();
    }
}

/// <summary>
/// Ties AppTests and StartTests to one shared AppFixture.
/// </summary>
[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<AppFixture>
{
}

[Collection("app")]
public class AppTests
{
    private const string Data = "/usr/share/pocketsphinx/test/data/";
    /// <summary>
    /// Output length when the test began; Said searches only past it.
    /// </summary>
    private readonly int mark;

    /// <summary>
    /// xUnit makes an instance per test, so this resets the shared app: recording stopped, MainPage
    /// shown, and the two wallpapers present that the settings test lists.
    /// </summary>
    public AppTests(AppFixture fixture)
    {
        OnUi(() => Main.StopRecording());
        if (!(Page is MainPage))
        {
            OnUi(() => Navigation.Navigate(new Uri("/MainPage.xaml", UriKind.Relative)));
            WaitFor(() => Page is MainPage);
        }
        WaitFor(() => Main.Wallpapers.Count == 2);
        mark = Text().Length;
    }

    private static MainViewModel Main
    {
        get { return ViewModelLocator.MainStatic; }
    }

    private static object Page
    {
        get { return ((PhoneApplicationFrame)Application.Current.RootVisual).Content; }
    }

    /// <summary>
    /// On Unix, Environment.SetEnvironmentVariable changes only .NET's own copy, which native
    /// getenv doesn't see; setenv with overwrite 1 changes the real one and replaces an earlier
    /// test's value.
    /// </summary>
    [DllImport("libc", EntryPoint = "setenv")]
    private static extern int SetEnv(string name, string value, int overwrite);

    // As start.sh does: the 16 kHz input resampled to the 44.1 kHz the microphone records at,
    // then a second of silence.
    private static void Microphone(string file)
    {
        var recording = Path.Combine(Path.GetTempPath(), "microphone.raw");
        // trim 0 60 gives /dev/zero an end: 60 s at 44100 two-byte samples is 5292000 bytes, plus
        // 88200 for the padded second, which is all that /dev/null yields.
        Process.Start("sox", "-V1 -t raw -r 16000 -e signed -b 16 -c 1 " + file + " -t raw -r 44100 " + recording + " trim 0 60 pad 0 1").WaitForExit();
        SetEnv("MICROPHONE_INPUT", recording, 1);
    }

    // A 16 kHz 1000 Hz tone, loud to its last sample.
    private static string Tone(int seconds)
    {
        var tone = Path.Combine(Path.GetTempPath(), "tone1000.raw");
        // vol 0.5 puts the peaks near 16000 of 32767; each call rewrites the same file.
        Process.Start("sox", "-n -r 16000 -b 16 -c 1 -e signed " + tone + " synth " + seconds + " sine 1000 vol 0.5").WaitForExit();
        return tone;
    }

    /// <summary>
    /// Port 0 lets the system choose; stopping at once leaves a port with nothing on it, to listen
    /// on or to fail against.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string Text()
    {
        lock (AppFixture.Writer)
            return AppFixture.Output.ToString();
    }

    private bool Said(string text)
    {
        return Text().IndexOf(text, mark) >= 0;
    }

    /// <summary>
    /// Dispatcher.Invoke is internal, so the wait is done here; an exception in the action goes to
    /// Application.UnhandledException, not to the test, and a call from the UI thread would wait
    /// forever.
    /// </summary>
    private static void OnUi(Action action)
    {
        using (var done = new ManualResetEventSlim())
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    action();
                }
                finally
                {
                    done.Set();
                }
            });
            done.Wait();
        }
    }

    /// <summary>
    /// Polls every 100 ms; after 60 s it fails with everything the app printed.
    /// </summary>
    private static void WaitFor(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "timed out; the app printed:\n" + Text());
            Thread.Sleep(100);
        }
    }

    /// <summary>
    /// Reads MainViewModel's private stream field by reflection and copies it on the UI thread,
    /// where the app's dispatched actions run, so the copy doesn't interleave with them.
    /// </summary>
    private static byte[] Wav()
    {
        byte[] wav = null;
        var stream = typeof(MainViewModel).GetField("stream", BindingFlags.NonPublic | BindingFlags.Instance);
        OnUi(() => wav = ((MemoryStream)stream.GetValue(Main)).ToArray());
        return wav;
    }

    private static void Record()
    {
        Host.Execute("tap IconButton");
        // 200000 bytes is about 2.3 s at 44100 two-byte samples a second, well past a bare header.
        WaitFor(() => Page is RecordPage && Main.IsRecording && Wav().Length > 200000);
    }

    [Fact]
    public void StartSetsThemeAndViewModelAndShowsMainPage()
    {
        var app = Application.Current;

        // Text, not Said: this line was printed at start, before mark.
        Assert.Contains("Navigated: /MainPage.xaml", Text());
        Assert.IsType<PhoneApplicationFrame>(app.RootVisual);
        Assert.Equal(Colors.White, ((SolidColorBrush)app.Resources["PhoneForegroundBrush"]).Color);
        Assert.Equal(Colors.Black, ((SolidColorBrush)app.Resources["PhoneBackgroundBrush"]).Color);
        Assert.Same(Main, ((ViewModelLocator)app.Resources["Locator"]).Main);
        Assert.NotNull(Main.Wallpaper);
    }

    [Fact]
    public void RecordingWritesWavWithMatchingSizes()
    {
        Microphone(Tone(1));
        Record();
        OnUi(() => Main.StopRecording());
        // The range starts at sample 44541, which is 44100 for the tone's second plus 441 for 10
        // ms, and runs to the last of the (wav.Length - 44) / 2 samples.
        var wav = Wav();
        // The samples past the tone's second and the resampler's 10-ms tail: silence but for sox's dither.
        var afterInput = Enumerable.Range(44100 + 441, (wav.Length - 44) / 2 - 44100 - 441)
            .Select(i => BitConverter.ToInt16(wav, 44 + 2 * i)).ToArray();

        // Canonical 44-byte header: bytes 4-7 hold the file length less 8, 24-27 the sample rate,
        // and 40-43 the data length, which is the file length less 44.
        Assert.Equal("RIFF", Encoding.ASCII.GetString(wav, 0, 4));
        Assert.Equal(wav.Length - 8, BitConverter.ToInt32(wav, 4));
        Assert.Equal(wav.Length - 44, BitConverter.ToInt32(wav, 40));
        Assert.Equal(Microsoft.Xna.Framework.Audio.Microphone.Default.SampleRate, BitConverter.ToInt32(wav, 24));
        // A repeat of the tone, peaking near 16000, would break the ±100 bound.
        Assert.True(afterInput.Length > 0 && afterInput.All(sample => sample > -100 && sample < 100), "the input's end repeats after it");
    }

    [Fact]
    public void StopListsTheRecognizedText()
    {
        Microphone(Data + "goforward.raw");
        Record();
        Host.Execute("tap stopButton");

        WaitFor(() => Said("Navigated: /SelectTextPage.xaml\n  0: go forward ten meters\n"));
        Assert.Equal(new[] { "go forward ten meters" }, Main.Hypotheses);
        Assert.False(Main.IsRecording);
    }

    [Fact]
    public void SilenceAsksToRepeatAndRecordsAgain()
    {
        // 60 s of zeros hold no speech; the app must ask for a repeat and record again.
        Microphone("/dev/zero");
        Record();
        Host.Execute("tap stopButton");

        WaitFor(() => Said("MessageBox: Repeat, please. :("));
        WaitFor(() => Main.IsRecording);
        Assert.IsType<RecordPage>(Page);
        Assert.Empty(Main.Hypotheses);
    }

    [Fact]
    public void UnreachableRecognizerShowsErrorAndMainPage()
    {
        var address = MainViewModel.SpeechApiUrl;
        // Nothing listens on a fresh free port, so the request fails; the finally restores the
        // static address for later tests in this process.
        MainViewModel.SpeechApiUrl = "http://127.0.0.1:" + FreePort() + "/";
        try
        {
            Microphone(Data + "goforward.raw");
            Record();
            Host.Execute("tap stopButton");

            WaitFor(() => Said("MessageBox: " + LocalizedStringsResource.some_error + "\nNavigated: /MainPage.xaml"));
        }
        finally
        {
            MainViewModel.SpeechApiUrl = address;
        }
    }

    [Fact]
    public void AnswerToAnEarlierRecordingIsDropped()
    {
        Microphone(Data + "goforward.raw");
        Record();
        // Emptied first, so Empty below shows the late answer added nothing.
        OnUi(() => Main.Hypotheses.Clear());
        Host.Execute("tap stopButton");
        Host.Execute("back");
        WaitFor(() => Page is MainPage);
        // Time for the answer to the stopped recording to arrive and be dropped.
        Thread.Sleep(8000);

        Assert.False(Said("SelectTextPage"));
        Assert.Empty(Main.Hypotheses);
    }

    [Fact]
    public void ChosenTextOpensSmsComposerAndMainPage()
    {
        // Edits off the UI thread, as a load makes them: each event sees the list it reports.
        var counts = new List<int>();
        NotifyCollectionChangedEventHandler count = (sender, e) => counts.Add(Main.Hypotheses.Count);
        Main.Hypotheses.CollectionChanged += count;
        OnUi(() => Main.Hypotheses.Clear());
        Main.Hypotheses.Add("see you at noon");
        Main.Hypotheses.Add("sea ewe");
        OnUi(() => Main.Hypotheses.CollectionChanged -= count);
        // Clear on the UI thread gives 0, and each Add on the test thread gives 1 then 2: every
        // handler read the count right after its own change.
        Assert.Equal(new[] { 0, 1, 2 }, counts);
        OnUi(() => Navigation.ToSelectText());
        WaitFor(() => Page is SelectTextPage);
        // Index 1, "sea ewe", must become the SMS body before the app returns to MainPage.
        Host.Execute("select 1");

        WaitFor(() => Said("SmsComposeTask: Body=sea ewe\nNavigated: /MainPage.xaml"));
    }

    [Fact]
    public void BackFromTheListStepsBackThroughRecordPage()
    {
        // /dev/null leaves only the padded second; the list is then opened directly rather than by
        // stopping.
        Microphone("/dev/null");
        Host.Execute("tap IconButton");
        WaitFor(() => Page is RecordPage);
        OnUi(() => Navigation.ToSelectText());
        WaitFor(() => Page is SelectTextPage);
        Host.Execute("back");

        WaitFor(() => Said("Navigated: /SelectTextPage.xaml\nNavigated: /RecordPage.xaml?action=startrecord\nNavigated: /MainPage.xaml"));
        Assert.False(Main.GoBack);
    }

    [Fact]
    public void SettingsChooseWallpaperAndShowTasks()
    {
        Host.Execute("tap settingsButton");
        // Image0 and Image1 are the two wallpapers the constructor waits for.
        WaitFor(() => Said("Navigated: /SettingsPage.xaml\n  0: Image0\n  1: Image1\n"));
        Host.Execute("select 1");
        Host.Execute("tap moreButton");
        Host.Execute("tap reviewButton");

        Assert.Equal(1, Main.Wallpapers.Index);
        Assert.Equal("images/img1.png", ((BitmapImage)Main.Wallpaper.ImageSource).UriSource.OriginalString);
        Assert.True(Said("WebBrowserTask: URL=http://www.weldavel.example\nMarketplaceReviewTask"));
    }

    [Fact]
    public void RecordedToneIsLoudestInItsBand()
    {
        Microphone(Tone(5));
        // A fresh list, so Count counts only this recording's levels.
        OnUi(() => Main.Pcm.AudioData = new ObservableCollection<double>());
        Host.Execute("tap IconButton");

        WaitFor(() => Main.Pcm.AudioData.Count == 19);
        var levels = Main.Pcm.AudioData.ToList();
        Assert.Equal(11, levels.IndexOf(levels.Min()));

        // Exact silence, not resampled: every band is 0.
        var silence = Path.Combine(Path.GetTempPath(), "silence.raw");
        // 44100 * 2 bytes is one second of 16-bit zeros at 44100 Hz, written without sox, so there
        // is no dither to lift a band above 0.
        File.WriteAllBytes(silence, new byte[44100 * 2]);
        SetEnv("MICROPHONE_INPUT", silence, 1);
        // A new recording after MICROPHONE_INPUT changed, with its levels alone in the fresh list.
        OnUi(() => Main.StopRecording());
        OnUi(() => Main.Pcm.AudioData = new ObservableCollection<double>());
        OnUi(() => Main.StartRecording());
        WaitFor(() => Main.Pcm.AudioData.Count == 19);
        Assert.All(Main.Pcm.AudioData, level => Assert.Equal(0, level));
    }
}

/// <summary>
/// Runs the app as a separate process through start.sh rather than the in-process one.
/// </summary>
[Collection("app")]
public class StartTests
{
    private static string Start(string data, params string[] commands)
    {
        var info = new ProcessStartInfo("bash", Path.Combine(AppContext.BaseDirectory, "../../../../../start.sh"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        // A data folder chosen by the caller, so a later run reads what an earlier one saved; the
        // recognizer URL has nothing listening.
        info.Environment["XDG_DATA_HOME"] = data;
        info.Environment["SPEECH_API_URL"] = "http://127.0.0.1:" + AppTests.FreePort() + "/";
        var output = new StringBuilder();
        using (var process = Process.Start(info))
        {
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            var watch = Stopwatch.StartNew();
            // Up to 30 s for the first MainPage navigation; after that the commands go anyway, a
            // second apart.
            while (watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                lock (output)
                    if (output.ToString().Contains("Navigated: /MainPage.xaml"))
                        break;
                Thread.Sleep(100);
            }
            foreach (var command in commands)
            {
                Thread.Sleep(1000);
                process.StandardInput.WriteLine(command);
            }
            process.StandardInput.Close();
            // The run fails unless the process exits within 60 s of standard input closing.
            Assert.True(process.WaitForExit(60000));
        }
        lock (output)
            return output.ToString();
    }

    [Fact]
    public void WallpaperChoiceIsKeptAcrossStarts()
    {
        var data = Directory.CreateTempSubdirectory().FullName;

        var first = Start(data, "tap settingsButton", "select 1");
        // Single fails unless exactly one setting.dat exists under the data folder.
        var setting = Directory.GetFiles(data, "setting.dat", SearchOption.AllDirectories).Single();
        Assert.Contains("Navigated: /SettingsPage.xaml", first);
        Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(setting));
        // A run with no commands; the byte staying 1 shows that starting doesn't reset the saved
        // choice.
        Start(data);

        Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(setting));
    }
}
