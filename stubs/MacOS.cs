// Stand-in for the macOS types of Xamarin.Mac that the engine uses (Foundation, CoreFoundation,
// AppKit). The "main thread" is a lock, the system voices are a table of four, the speaker is
// standard output, and a recording to a file holds the spoken words as text, not sound.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CoreFoundation;
using Foundation;

namespace CoreFoundation
{
    public class DispatchQueue
    {
        private readonly object _gate = new object();

        public static DispatchQueue MainQueue { get; } = new DispatchQueue();

        // Runs the action before it returns, one action at a time across threads
        public void DispatchSync(Action action)
        {
            // The action runs on the calling thread under a reentrant lock, unlike Xamarin.Mac,
            // which runs it on the main thread.
            lock (_gate)
            {
                action();
            }
        }
    }
}

namespace Foundation
{
    public class NSObject : IDisposable
    {
        public void InvokeOnMainThread(Action action)
        {
            DispatchQueue.MainQueue.DispatchSync(action);
        }

        // Nothing native to release here
        public void Dispose()
        {
        }
    }

    public class NSString : NSObject
    {
        private readonly string _text;

        public NSString(string text)
        {
            _text = text;
        }

        public override string ToString() => _text;
    }

    public class NSNumber : NSObject
    {
        public NSNumber(float value)
        {
            FloatValue = value;
        }

        public float FloatValue { get; }
    }

    public class NSUrl : NSObject
    {
        public NSUrl(string path, bool isDir)
        {
            // In this stub isDir is ignored, while macOS uses it to mark the URL as a directory.
            Path = path;
        }

        public string Path { get; }
    }

    public class NSLocale : NSObject
    {
        public NSLocale(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; }
    }

    public class NSDictionary : NSObject
    {
        private readonly Dictionary<string, NSObject> _items;

        public NSDictionary(Dictionary<string, NSObject> items)
        {
            _items = items;
        }

        public NSObject this[string key] => _items[key];
    }
}

namespace AppKit
{
    public class NSApplication : NSObject
    {
        public static NSApplication SharedApplication { get; } = new NSApplication();
    }

    public class NSSpeechSynthesizer : NSObject
    {
        // The system's voices: identifier, name, language
        private static readonly (string Id, string Name, string Language)[] _table =
        {
            ("voice.thomas", "Thomas", "fr_FR"),
            ("voice.amelie", "Amelie", "fr_CA"),
            ("voice.alex", "Alex", "en_US"),
            ("voice.alex.gb", "Alex", "en_GB"),
        };

        private DateTime _speakingUntil = DateTime.MinValue;
        private Task _rendering = Task.CompletedTask;
        private CancellationTokenSource _stopRendering = new CancellationTokenSource();

        public static string[] AvailableVoices => _table.Select(v => v.Id).ToArray();
        public static string DefaultVoice => _table[2].Id;

        public static NSDictionary AttributesForVoice(string identifier)
        {
            var voice = _table.First(v => v.Id == identifier);
            return new NSDictionary(new Dictionary<string, NSObject>
            {
                ["VoiceName"] = new NSString(voice.Name),
                ["VoiceLanguage"] = new NSString(voice.Language),
            });
        }

        public string Voice { get; set; } = DefaultVoice;
        public float Rate { get; set; } = 175;
        public float Volume { get; set; } = 1;

        /// <summary>
        /// Speaking time is estimated from word count over Rate, so 35 words at 175 wpm give 0.2
        /// minutes, unlike macOS, which reports actual playback.
        /// </summary>
        public bool IsSpeaking => DateTime.UtcNow < _speakingUntil || !_rendering.IsCompleted;

        public void StartSpeakingString(string text)
        {
            Console.WriteLine($"[{Voice}, {Rate} wpm, volume {Volume}] {text}");
            var words = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
            _speakingUntil = DateTime.UtcNow.AddMinutes(words / Rate);
        }

        // As on macOS, the file is created at once and filled after the call returns
        public void StartSpeakingStringtoURL(string text, NSUrl url)
        {
            var stop = _stopRendering = new CancellationTokenSource();
            File.WriteAllText(url.Path, "");
            _rendering = Task.Run(async () =>
            {
                await Task.Delay(20);
                if (!stop.IsCancellationRequested)
                {
                    File.WriteAllText(url.Path, text);
                }
            });
        }

        public void StopSpeaking()
        {
            _speakingUntil = DateTime.MinValue;
            _stopRendering.Cancel();
        }
    }
}
