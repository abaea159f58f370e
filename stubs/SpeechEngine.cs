// Stand-in for the host application's engine contract: the base class that the host finds
// engines by, and the result that Recognize returns. Only what the engine and the example use.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Jalmebex.PhonoWriter.SpeechEngines
{
    public abstract class SpeechEngine : IDisposable
    {
        protected SpeechEngine()
        {
        }

        public List<string> AvailableCultures { get; protected set; }
        public List<string> AvailableLanguages { get; protected set; }
        public List<string> AvailableVoices { get; protected set; }

        public abstract string ShortName { get; }
        public abstract string FullName { get; }
        public abstract bool IsPlaying { get; }

        public abstract void Dispose();
        public abstract void Speak(string text, string lang, float volume, float speed);
        public abstract List<Result> Recognize(string text, string lang, string voice, ParallelOptions parallelOptions);
        public abstract void SetVoiceToUse(string voiceName);
    }

    public class Result
    {
        public string text;
        public float value;
    }
}
