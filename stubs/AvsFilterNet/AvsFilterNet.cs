// A stand-in for the AviSynth host's .NET bridge: only what the filter and its host's part call.
using System;

namespace SAPStudio.AvsFilterNet
{
    // Declares a filter to the host: its class, its name in scripts and its argument list.
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class ScriptFunctionAttribute : Attribute
    {
        public readonly Type FilterType;
        public readonly string Name, Arguments;

        public ScriptFunctionAttribute(Type filterType, string name, string arguments) { FilterType = filterType; Name = name; Arguments = arguments; }
    }

    public struct VideoInfo
    {
        public int num_frames, fps_numerator, fps_denominator;
    }

    // No pictures: a frame tells only which clip and which of its frames it is.
    public class VideoFrame
    {
        public string Source;
        public int Number;
    }

    public class ScriptEnvironment
    {
        public void ThrowError(string message) => throw new Exception(message);
    }

    public class Clip : IDisposable
    {
        readonly string name;
        readonly VideoInfo vi;
        bool disposed;

        public Clip(string name, VideoInfo vi) { this.name = name; this.vi = vi; }

        public VideoInfo GetVideoInfo() => vi;

        public VideoFrame GetFrame(int n, ScriptEnvironment env) =>
            disposed ? throw new ObjectDisposedException(name) : new VideoFrame { Source = name, Number = n };

        public void Dispose() => disposed = true;
    }

    public class AVSValue
    {
        readonly object value;

        public AVSValue(string value) => this.value = value;
        public AVSValue(Clip value) => this.value = value;
        public AVSValue(params AVSValue[] value) => this.value = value;

        public AVSValue this[int i] => ((AVSValue[])value)[i];
        public int ArraySize() => ((AVSValue[])value).Length;
        public string AsString() => (string)value;
        public Clip AsClip() => (Clip)value;
    }

    public abstract class AvisynthFilter : IDisposable
    {
        readonly Clip child;
        VideoInfo vi;

        protected AvisynthFilter(AVSValue args, ScriptEnvironment env) => vi = (child = args[0].AsClip()).GetVideoInfo();

        public VideoInfo GetVideoInfo() => vi;
        public void SetVideoInfo(ref VideoInfo vi) => this.vi = vi;
        public abstract VideoFrame GetFrame(int n, ScriptEnvironment env);

        protected virtual void Dispose(bool disposing)
        {
            if (disposing) child.Dispose();
        }

        public void Dispose() => Dispose(true);
    }
}
