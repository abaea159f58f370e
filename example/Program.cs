/*
 * Command-line driver that loads the engine's assembly into a MEF container, takes its
 * SpeechEngine export and prints the engine's names. It then acts on the first argument: it lists
 * voices and languages, speaks text and waits for playback to end, or runs recognition and prints
 * each result's score and text. The engine is disposed at the end.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Threading;
using System.Threading.Tasks;
using Jalmebex.PhonoWriter.SpeechEngines;
using Jalmebex.PhonoWriter.SpeechEngines.Mac;

namespace Jalmebex.PhonoWriter.SpeechEngines.Example
{
    // Does the host application's part: finds the engine through MEF and calls it
    public class Program
    {
        public static void Main(string[] args)
        {
            var container = new CompositionContainer(new AssemblyCatalog(typeof(MacSpeechEngine).Assembly));
            // GetExportedValue throws unless exactly one SpeechEngine export is found in the
            // catalog.
            var engine = container.GetExportedValue<SpeechEngine>();
            Console.WriteLine($"{engine.ShortName}: {engine.FullName}");

            // With no arguments the empty string matches no case and the usage line is printed.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "voices":
                    Console.WriteLine("Voices: " + string.Join(", ", engine.AvailableVoices));
                    Console.WriteLine("Languages: " + string.Join(", ", engine.AvailableLanguages));
                    break;
                // The guard sends a bare "speak" with no text to the usage line as well.
                case "speak" when args.Length > 1:
                    if (args.Length > 2)
                    {
                        engine.SetVoiceToUse(args[2]);
                    }
                    // Language, volume and speed are fixed here; only the voice comes from the
                    // command line.
                    engine.Speak(args[1], "fr", 0.8f, 200);
                    // Speak can return while audio is still playing, so polling every 50 ms keeps
                    // Dispose from running mid-speech.
                    while (engine.IsPlaying)
                    {
                        Thread.Sleep(50);
                    }
                    break;
                case "recognize" when args.Length > 1:
                    // Language defaults to fr_FR; the voice argument is passed empty.
                    var results = engine.Recognize(args[1], args.Length > 2 ? args[2] : "fr_FR", "", new ParallelOptions());
                    foreach (var result in results)
                    {
                        Console.WriteLine($"{result.value} {result.text}");
                    }
                    break;
                default:
                    Console.WriteLine("usage: voices | speak TEXT [VOICE] | recognize TEXT [LANG]");
                    break;
            }

            engine.Dispose();
        }
    }
}
