/*
 * xUnit tests that build the engine through MEF as the host does and redirect Console.Out to a
 * StringWriter, so the spoken output can be asserted on. They check the engine's name, the voice
 * and language lists, the spoken text with its voice, speed and volume, and the recognition
 * results. xUnit makes a new instance for each test, so every test gets a fresh engine and an
 * empty capture buffer.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Jalmebex.PhonoWriter.SpeechEngines.Mac;
using Xunit;

namespace Jalmebex.PhonoWriter.SpeechEngines.Tests
{
    // One class: the tests share standard output, where the synthesizer speaks
    public class MacSpeechEngineTests : IDisposable
    {
        private readonly SpeechEngine _engine;
        private readonly StringWriter _speaker = new StringWriter();
        /// <summary>
        /// Saved before the constructor redirects output, so Dispose can put the real console back.
        /// </summary>
        private readonly TextWriter _stdout = Console.Out;

        public MacSpeechEngineTests()
        {
            // Found as the host finds it
            var container = new CompositionContainer(new AssemblyCatalog(typeof(MacSpeechEngine).Assembly));
            _engine = container.GetExportedValue<SpeechEngine>();
            Console.SetOut(_speaker);
        }

        public void Dispose()
        {
            Console.SetOut(_stdout);
        }

        [Fact]
        public void HostFindsTheEngine()
        {
            Assert.Equal("MacSpeechEngine", _engine.ShortName);
        }

        [Fact]
        public void ListsVoicesAndLanguages()
        {
            // Each voice reads as one word and a two-letter code, e.g. "Amelie (fr)". The
            // languages are sorted before comparing, so the engine's list order doesn't matter.
            Assert.All(_engine.AvailableVoices, v => Assert.Matches(@"^\w+ \([a-z]{2}\)$", v));
            // Two voices share the name Alex
            Assert.Equal(new[] { "en_GB", "en_US", "fr_CA", "fr_FR" }, _engine.AvailableLanguages.OrderBy(l => l));
        }

        [Fact]
        public void SpeaksWithVolumeAndSpeed()
        {
            _engine.Speak("Bonjour tout le monde", "fr", 0.5f, 120);
            Assert.True(_engine.IsPlaying);
            // The interpolated volume uses the current culture, e.g. "0,5" under a comma-decimal
            // culture.
            Assert.Contains($"120 wpm, volume {0.5f}] Bonjour tout le monde", _speaker.ToString());
        }

        [Fact]
        public void SpeaksWithTheChosenOrDefaultVoice()
        {
            _engine.SetVoiceToUse("Amelie (fr)");
            _engine.Speak("un", "fr", 1, 200);
            // An unknown name is accepted, and the next line shows speech falling back to Alex.
            _engine.SetVoiceToUse("Nobody (xx)");
            _engine.Speak("deux", "fr", 1, 200);
            var lines = _speaker.ToString().Split(Environment.NewLine);
            Assert.StartsWith("[voice.amelie,", lines[0]);
            Assert.StartsWith("[voice.alex,", lines[1]);
        }

        [Fact]
        public void RecognizesTheCleanedText()
        {
            // The comma and "!" are stripped, while the hyphen and accented letters stay. The
            // single result has confidence 1.
            var result = Assert.Single(_engine.Recognize("fo-netik, ékri!", "fr_FR", "", new ParallelOptions()));
            Assert.Equal("fo-netik ékri", result.text);
            Assert.Equal(1, result.value);
            // Text made only of punctuation gives no results at all.
            Assert.Empty(_engine.Recognize("?!", "fr_FR", "", new ParallelOptions()));
        }

        [Fact]
        public void DisposeReleasesTheRecognizers()
        {
            // Recognize throws ObjectDisposedException after the engine is disposed.
            _engine.Dispose();
            Assert.Throws<ObjectDisposedException>(() => _engine.Recognize("encore", "fr", "", new ParallelOptions()));
        }
    }
}
