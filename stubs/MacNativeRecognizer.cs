// Plain stand-in for the binding to the native macOS speech recogniser. It hears the words
// that the NSSpeechSynthesizer stand-in wrote into the file as text.
using System;
using System.Collections.Generic;
using System.IO;
using Foundation;

namespace Jalmebex.PhonoWriter.SpeechEngines.MacNative
{
    public class MacNativeRecognizer : IDisposable
    {
        private bool _disposed;

        public MacNativeRecognizer(NSLocale locale)
        {
        }

        // Nobody to ask here: permission stands granted
        public void PromptPermissionIfNecessary()
        {
        }

        // The transcriptions of the file, each with a confidence from 0 to 1
        public List<(string Text, NSNumber Value)> RecognizeFromFile(NSUrl fileUrl)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            return new List<(string Text, NSNumber Value)> { (File.ReadAllText(fileUrl.Path), new NSNumber(1)) };
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}
