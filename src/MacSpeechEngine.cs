using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using CoreFoundation;
using Foundation;
using Jalmebex.PhonoWriter.SpeechEngines;
using Jalmebex.PhonoWriter.SpeechEngines.MacNative;

namespace Jalmebex.PhonoWriter.SpeechEngines.Mac
{
    // Exports the engine
    [System.ComponentModel.Composition.Export(typeof(SpeechEngine))]

    public class MacSpeechEngine : SpeechEngine
    {
        private RecognizersManager _recognizersManager;
        private NSSpeechSynthesizer _synthesizer;
        private NSSpeechSynthesizer _recogSynthesizer;
        private Dictionary<string, string> _voices;

       

        // Initalize the platform
        public MacSpeechEngine() : base()
        {
            // All fields are assigned inside this callback; members that use them assume it has
            // run before they are called.
            NSApplication.SharedApplication.InvokeOnMainThread(() =>
            {
                _voices = new Dictionary<string, string>();

                // Create the main speech synthesizer - Note: Must be created in main thread for some reason.
                _synthesizer = new NSSpeechSynthesizer();

                // Browse all voices that the current OS supports
                _recognizersManager = new RecognizersManager();
                _recognizersManager.Initialize();

                AvailableCultures = new List<string>();
                AvailableLanguages = new List<string>();
                AvailableVoices = new List<string>();
                var languages = new HashSet<string>();
                foreach (var voice in NSSpeechSynthesizer.AvailableVoices)
                {
                    // Get all voices
                    var vname = NSSpeechSynthesizer.AttributesForVoice(voice)["VoiceName"].ToString();
                    var vlang = NSSpeechSynthesizer.AttributesForVoice(voice)["VoiceLanguage"].ToString();
                    // Entries look like "Name (fr)"; SetVoiceToUse strips this suffix again, so
                    // the two formats must stay in step.
                    AvailableVoices.Add($"{vname} ({(vlang.Length > 1 ? vlang.Substring(0, 2) : "")})");
                    // Where two voices share a display name, the first one is kept.
                    _voices.TryAdd(vname, voice);

                    languages.Add(vlang);
                }

                // Update list
                AvailableLanguages = languages.ToList();

                // Synthesizer used for phonetic recognition
                _recogSynthesizer = new NSSpeechSynthesizer();
                foreach (var voice in NSSpeechSynthesizer.AvailableVoices)
                {
                    // Matches the first voice identifier containing "thomas"; if none matches, the
                    // recognition synthesizer keeps its default voice and rate.
                    if (voice.Contains("thomas"))
                    {
                        // Set it to the french voice
                        _recogSynthesizer.Voice = voice;

                        // Set the speaking rate
                        _recogSynthesizer.Rate = 160;
                        break;
                    }
                }
                
            });
        }

        public override string ShortName => "MacSpeechEngine";
        public override string FullName => "Speech Synthesis in macOS";

        public override bool IsPlaying => _synthesizer.IsSpeaking;

        // Dispose
        public override void Dispose()
        {
            _recognizersManager.Dispose();
            _synthesizer.Dispose();
            _recogSynthesizer.Dispose();
        }

        // Speaks a text to the speakers
        public override void Speak(string text, string lang, float volume, float speed)
        {
            NSApplication.SharedApplication.InvokeOnMainThread(() =>
            {
                _synthesizer.Rate = speed;
                _synthesizer.Volume = volume;
                _synthesizer.StartSpeakingString(text);
            });
        }

        // Phonetic - entry point
        public override List<Result> Recognize(string text, string lang, string voice, ParallelOptions parallelOptions)
        {
            // Only use first 2 letters ("fr_FR" -> "fr")
            lang = lang.Substring(0, 2);

            // Trim: only accept letter or digit or white space or - 
            var chars = text.Where(c => char.IsLetterOrDigit(c) || char.IsWhiteSpace(c) || c == '-').ToArray();
            text = new string(chars);

            // The name is the text's hash, so equal texts reuse the same temp file; string hashes
            // can differ between processes and distinct texts can collide.
            var uniqueName = text.GetHashCode().ToString(); // Just make one from the text
            var tmpFile = Path.Combine(Path.GetTempPath(), uniqueName + ".aiff");

            // Output the text phonetically as a file
            var url = new NSUrl(tmpFile, false);

            NSApplication.SharedApplication.InvokeOnMainThread(() =>
            {
                // Rendering goes on after the start call returns, so it is let finish before
                // stopping; the existence and length checks below run only after this call returns.
                _recogSynthesizer.StartSpeakingStringtoURL(text, url);
                while (_recogSynthesizer.IsSpeaking)
                {
                    Thread.Sleep(10);
                }
                _recogSynthesizer.StopSpeaking();
            });

            // if the file doesn't exist, return empty list    
            if (!File.Exists(url.Path))
            {
                return new List<Result>();
            }

            // Check if file is empty
            var file = new FileInfo(url.Path);
            try
            {
                // A zero-length file means nothing was rendered, so recognition is skipped and an
                // empty list is returned.
                if (file.Length <= 0)
                {
                    return new List<Result>();
                }
            }
            catch (Exception)
            {
                // Ignore
            }
           
            // Then recognize the speech
            return _recognizersManager.GetRecognizer(lang).Process(url, parallelOptions).Take(20).ToList();
        }

        // Set the voice to use for synthesize
        public override void SetVoiceToUse(string voiceName)
        {
            NSApplication.SharedApplication.InvokeOnMainThread(() =>
            {
                // Remove (fr)/(br)/(it) from string
                var pureVoiceName = voiceName;
                // Only a parenthesis after the first character counts as a suffix; index - 1 also
                // drops the space before it, e.g. "Thomas (fr)" gives "Thomas".
                var index = voiceName.LastIndexOf('(');
                if (index > 0)
                {
                    pureVoiceName = voiceName.Substring(0, index - 1);
                }

                if (_voices.ContainsKey(pureVoiceName))
                {
                    
                    _synthesizer.Voice = _voices[pureVoiceName];
                }
                else
                {
                    // Unknown names fall back to the system default voice instead of failing.
                    _synthesizer.Voice = NSSpeechSynthesizer.DefaultVoice;
                }
            });
        }
    }

    public class RecognizersManager : IDisposable
    {
        Dictionary<string, NativeSpeechRecognizer> _recognizers;

        public RecognizersManager()
        {
            _recognizers = new Dictionary<string, NativeSpeechRecognizer>();
        }

        void CreateRecognizer(string lang)
        {
            _recognizers.Add(lang, new NativeSpeechRecognizer(lang));
        }

        public void Dispose()
        {
            // Disposes each recognizer but leaves them in the dictionary.
            foreach (var recognizer in _recognizers.Values)
            {
                recognizer.Dispose();
            }
        }

        public NativeSpeechRecognizer GetRecognizer(string lang)
        {
            return _recognizers[lang];
        }

        public bool HasRecognizer(string lang)
        {
            return _recognizers.ContainsKey(lang);
        }

        // Initialize speech recognizers when app starts
        public void Initialize()
        {
            CreateRecognizer("fr");
        }
    }

    public class NativeSpeechRecognizer : IDisposable
    {
        NSLocale _locale;
        MacNativeRecognizer _customRecognizer;

        public NativeSpeechRecognizer(string lang)
        {
            // Create locale based on language (e.g. "fr")
            if (lang == "fr")
            {
                // Both branches use the French locale, so every language code gets a French
                // recognizer.
                _locale = new NSLocale("fr-FR");
            }
            else
            {
                _locale = new NSLocale("fr-FR");
            }

            _customRecognizer = new MacNativeRecognizer(_locale);

            // Permission is requested when the recognizer is built, which happens during engine
            // startup.
            _customRecognizer.PromptPermissionIfNecessary();
        }

        public void Dispose()
        {
            _customRecognizer.Dispose();

        }

        public List<Result> Process(NSUrl fileUrl, ParallelOptions parallelOptions)
        {
            var results = new List<Result>();

            foreach (var res in _customRecognizer.RecognizeFromFile(fileUrl))
            {
                results.Add(new Result
                {
                    text = res.Text,
                    value = res.Value.FloatValue
                });
            }

            return results;
        }
    }
}
