// Plays the AviSynth host's part on TimeCodeOutPut(video, "file", clip, ...): args are <file> <video> <clip>..., each clip frames@num/den.
using System;
using System.Linq;
using System.Reflection;
using SAPStudio.AvsFilterNet;

var env = new ScriptEnvironment();
var clips = args.Skip(1).Select((arg, i) =>
{
    var p = arg.Split('@', '/').Select(int.Parse).ToArray();
    return new AVSValue(new Clip(i == 0 ? "video" : "clip" + i, new VideoInfo { num_frames = p[0], fps_numerator = p[1], fps_denominator = p[2] }));
}).ToArray();
var reg = Assembly.Load("TimeCodeOutPut").GetCustomAttribute<ScriptFunctionAttribute>();
using var filter = (AvisynthFilter)Activator.CreateInstance(reg.FilterType, new AVSValue(clips[0], new AVSValue(args[0]), new AVSValue(clips[1..])), env);
Console.WriteLine($"{reg.Name}({reg.Arguments}): {filter.GetVideoInfo().num_frames} frames");
// Like a player seeking: one frame number a line.
for (string line; (line = Console.ReadLine()) != null;)
{
    try
    {
        var frame = filter.GetFrame(int.Parse(line), env);
        Console.WriteLine($"{frame.Source} frame {frame.Number}");
    }
    catch (Exception e) { Console.WriteLine(e.Message); }
}
