/*
 * Each test loads the filter through the assembly's registration attribute and passes arguments
 * shaped as the host would: video, output path, then an array of clips. xUnit builds a fresh
 * instance per test, so the clips and environment are never shared between tests.
 */
using System;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SAPStudio.AvsFilterNet;
using Xunit;

public class TimeCodeOutPutTests
{
    readonly ScriptEnvironment env = new ScriptEnvironment();
    /// <summary>
    /// Only a and b feed the output: 100 + 150 = 250 frames. The video's 10 frames count toward
    /// nothing but its rate.
    /// </summary>
    readonly Clip video = Make("video", 10, 30000, 1001), a = Make("a", 100, 24000, 1001), b = Make("b", 150, 30, 1);

    static Clip Make(string name, int frames, int num, int den) =>
        new Clip(name, new VideoInfo { num_frames = frames, fps_numerator = num, fps_denominator = den });

    // Loads the filter through its registration, as the host does on TimeCodeOutPut(video, path, a, b).
    AvisynthFilter Load(string path)
    {
        // AllowMultiple lets several registrations coexist, so the name and the argument string
        // pick one.
        var reg = Assembly.Load("TimeCodeOutPut").GetCustomAttributes<ScriptFunctionAttribute>().Single(r => r.Name == "TimeCodeOutPut" && r.Arguments == "csc+");
        return (AvisynthFilter)Activator.CreateInstance(reg.FilterType, new AVSValue(new AVSValue(video), new AVSValue(path), new AVSValue(new AVSValue(a), new AVSValue(b))), env);
    }

    [Fact]
    public void WritesTimecodeFileAndSumsLengths()
    {
        // German culture writes decimal commas, while the expected text uses dots.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        string path = Path.GetTempFileName(), nl = Environment.NewLine;
        Assert.Equal(250, Load(path).GetVideoInfo().num_frames);
        // 30000/1001 gives the Assume rate. Clip a covers frames 0–99 and b covers 100–249, each
        // with its own rate.
        Assert.Equal("# timecode format v1" + nl + "Assume 29.97002997002997" + nl + "0,99,23.976023976023978" + nl + "100,249,30" + nl, File.ReadAllText(path));
        File.Delete(path);
    }

    [Fact]
    public void ServesEachFrameFromItsClipAndThrowsOutOfRange()
    {
        var filter = Load(Path.GetTempFileName());
        // Frame 100 is the first frame past a's 100, so it maps to b's frame 0.
        foreach (var (n, clip, local) in new[] { (99, "a", 99), (100, "b", 0), (249, "b", 149) })
        {
            var frame = filter.GetFrame(n, env);
            Assert.Equal((clip, local), (frame.Source, frame.Number));
        }
        foreach (int n in new[] { 250, -1 })
        {
            Assert.Equal("TimeCodeOutPut: Error to index Frame n", Assert.Throws<Exception>(() => filter.GetFrame(n, env)).Message);
        }
    }

    [Fact]
    public void DisposeReleasesTheClips()
    {
        Load(Path.GetTempFileName()).Dispose();
        foreach (var clip in new[] { video, a, b })
        {
            Assert.Throws<ObjectDisposedException>(() => clip.GetFrame(0, env));
        }
    }

    [Fact]
    public void UnwritablePathIsReportedToTheHost()
    {
        // The directory doesn't exist. Activator wraps the constructor's error in
        // TargetInvocationException.
        var e = Assert.Throws<TargetInvocationException>(() => Load(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "out.tc")));
        Assert.StartsWith("TimeCodeOutPut: ", e.InnerException.Message);
    }
}
