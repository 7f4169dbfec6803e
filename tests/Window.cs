/*
 * Wraps a shown Form1 so that tests can read and set its private instance fields and call its
 * private instance methods by name through reflection. It also writes short wave files for the
 * analysis tests. The assembly-wide attribute runs every test in the assembly one at a time, so
 * forms and saved settings from different tests are never in use together.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using NAudio.Wave;
using SoundPatternRecognizer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Opens the program's main window on the test's thread and reaches its controls and handlers.
    public sealed class Window : IDisposable
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        public readonly Form1 Form = new Form1();

        public Window()
        {
            Form.Show();
            // DoEvents lets queued window messages run before a test reads the controls.
            Application.DoEvents();
        }

        public T Get<T>(string field)
        {
            // A misspelt name makes GetField return null, so the call throws a
            // NullReferenceException, and a wrong T throws an InvalidCastException.
            return (T)typeof(Form1).GetField(field, Private).GetValue(Form);
        }

        public void Set(string field, object value)
        {
            typeof(Form1).GetField(field, Private).SetValue(Form, value);
        }

        public object Call(string method, params object[] args)
        {
            // The arguments must match the method's parameters in count and type, or Invoke
            // throws.
            return typeof(Form1).GetMethod(method, Private).Invoke(Form, args);
        }

        public void Dispose()
        {
            Form.Dispose();
        }

        // A one-second 16-bit mono file at 44100 Hz, silent but for the given samples.
        public static string MakeWave(params Tuple<int, short>[] samples)
        {
            string path = System.IO.Path.GetTempFileName();
            var data = new short[44100];
            // Item1 is the sample index, so 4410 falls at 0.1 s, and every other sample stays 0.
            foreach (var sample in samples) data[sample.Item1] = sample.Item2;
            using (var writer = new WaveFileWriter(path, new WaveFormat(44100, 16, 1)))
                writer.WriteSamples(data, 0, data.Length);
            return path;
        }
    }
}
