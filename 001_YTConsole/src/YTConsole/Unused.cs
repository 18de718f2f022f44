/*
 * Fetches a stream manifest with a new client and prints one line per stream, giving its container
 * name, its audio-only flag and its bitrate in bits per second.
 */
using YoutubeExplode;
using YoutubeExplode.Videos.Streams;
using YoutubeExplode.Common;

namespace YTConsole
{
    class Unused
    {
        async void OutputStreams()
        {


            var youtube = new YoutubeClient();

            string videoUrl = "";
            var streamManifest = await youtube.Videos.Streams.GetManifestAsync(videoUrl);


            foreach (var stream in streamManifest.Streams)
            {
                Console.WriteLine(stream.Container.Name + " " + stream.Container.IsAudioOnly + " " + stream.Bitrate.BitsPerSecond);
            }
        }

        private void DownloadStream()
        {
        }
    }
}
