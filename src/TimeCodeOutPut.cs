/*
 * Joins the clips passed as the third argument end to end into one video, and writes a
 * timecode-format-v1 file that gives each clip's frame range with that clip's own frame rate. The
 * constructor collects the clips and then calls TCFileOutPut, which builds the cumulative frame
 * bounds, sets the total frame count and writes the file. GetFrame then uses those bounds to map
 * each requested frame to one clip and a local frame index.
 */
using System;
using System.IO;
using System.Globalization;
using SAPStudio.AvsFilterNet;

[assembly: ScriptFunction(typeof(SAPStudio.TimeCodeOutPut.TimeCodeOutPut), "TimeCodeOutPut", "csc+")]

namespace SAPStudio.TimeCodeOutPut
{
    public class TimeCodeOutPut : AvisynthFilter
    {
        String tcfilepath;

        Clip[] videos;

        /// <summary>
        /// Exclusive end frame of each clip in the joined sequence, filled by TCFileOutPut; clips
        /// of 100 and 50 frames give {100, 150}.
        /// </summary>
        int[] videosBound;

        public TimeCodeOutPut(AVSValue args, ScriptEnvironment env)
            :base(args, env)/*
              0 video
              1 file path
              2 Clips
             */
        {
            tcfilepath = args[1].AsString();
            videos = new Clip[args[2].ArraySize()];
            videosBound = new int[args[2].ArraySize()];

            for (int i = 0; i < args[2].ArraySize(); i++)
            {
                videos[i] = args[2][i].AsClip();
            }

            // Must run in the constructor so videosBound and the frame count are set before any
            // GetFrame call.
            TCFileOutPut(env);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (Clip video in videos)
                {
                    video.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        public void TCFileOutPut(ScriptEnvironment env)
        {
            VideoInfo vi = this.GetVideoInfo();

            // The Assume default rate comes from the first argument's clip, not from the listed
            // clips.
            string tcInfo = "# timecode format v1" + Environment.NewLine + "Assume " + (vi.fps_numerator * 1.0 / vi.fps_denominator).ToString(CultureInfo.InvariantCulture) + Environment.NewLine;

            int i = 0, startFrame = 0;
            foreach (var video in videos)
            {
                VideoInfo vti = video.GetVideoInfo();
                int numFrame = vti.num_frames;
                double fps = vti.fps_numerator * 1.0 / vti.fps_denominator;

                // Each line covers an inclusive range; the 100- and 50-frame example writes 0,99
                // and then 100,149.
                tcInfo += startFrame + "," + (startFrame + numFrame - 1) + "," + fps.ToString(CultureInfo.InvariantCulture) + Environment.NewLine;

                startFrame += numFrame;

                videosBound[i] = startFrame;

                i++;
            }

            // The output length becomes the sum of all clip lengths, replacing the first
            // argument's frame count.
            vi.num_frames = videosBound[videosBound.Length - 1];
            this.SetVideoInfo(ref vi);

            try
            {
                using FileStream file = new FileStream(tcfilepath, FileMode.Create, FileAccess.Write);            
                StreamWriter writer = new StreamWriter(file);

                writer.Write(tcInfo);
                writer.Close();
            }
            catch (IOException e)
            {
                // Only an IOException is turned into a script error.
                env.ThrowError("TimeCodeOutPut: " + e.Message);
            }
        }

        public override VideoFrame GetFrame(int n, ScriptEnvironment env)
        {
            int clipNum = getClipNumbyN(n);
            int actN = 0;
            
            if (clipNum == -1)
            {
                env.ThrowError("TimeCodeOutPut: Error to index Frame n");
            }
            if (clipNum == 0)
            {
                actN = n;
            }
            else
            {
                // In the example, frame 120 lands in clip 1 and maps to its local frame 120 - 100
                // = 20.
                actN = n - videosBound[clipNum - 1];
            }

            return videos[clipNum].GetFrame(actN, env);
        }

        private int getClipNumbyN(int n)
        {
            if (n < 0)
            {
                return -1;
            }

            // Linear scan where the first bound greater than n picks the clip; an n at or past the
            // last bound returns -1.
            for (int i = 0; i < videosBound.Length; i++)
            {
                if (n < videosBound[i])
                {
                    return i;
                }
            }

            return -1;          
        }
    }
}
