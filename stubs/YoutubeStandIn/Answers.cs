// Stands in for YouTube's web service, as the YoutubeExplode library uses it; it is not YouTube.
// Each answer is made from catalog.json and the request, in the shape that the library parses.
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Web;

namespace YoutubeStandIn
{
    public record Channel(string Id, string Title);
    public record Format(int Itag, string Mime, long Bitrate, long Size, int? Width, int? Height, int? Fps, string Quality);
    public record Caption(string Lang, string Name, bool Auto);
    public record Video(string Id, string Title, string Channel, string Uploaded, int Seconds, string Description,
        string[] Keywords, long Views, long Likes, Format[] Streams, Caption[] Captions);
    public record Catalog(Channel[] Channels, Video[] Videos);

    public static class Answers
    {
        static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web) { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };
        static readonly Catalog Data = JsonSerializer.Deserialize<Catalog>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalog.json")), Options);

        public static (int Status, string Type, byte[] Content) Answer(Uri uri, string body)
        {
            var query = HttpUtility.ParseQueryString(uri.Query);
            var request = body == "" ? default : JsonDocument.Parse(body).RootElement;
            switch (uri.AbsolutePath)
            {
                case "/sw.js_data":
                    // The library reads the visitor data at [0][2][0][0][13].
                    string visitor = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
                    return Text("application/json", ")]}'[[null,null,[[[" + string.Concat(Enumerable.Repeat("null,", 13)) + Json(visitor) + "]]]]]");
                case "/watch":
                    return Text("text/html", WatchPage(query["v"], Find(query["v"])));
                case "/youtubei/v1/player":
                    return Text("application/json", Json(Player(Find(request.GetProperty("videoId").GetString()))));
                case "/videoplayback":
                    return MediaBytes(Find(query["id"]), int.Parse(query["itag"]), query["range"]);
                default:
                    return (404, "text/plain", Array.Empty<byte>());
            }
        }

        static (int, string, byte[]) Text(string type, string text) => (200, type, Encoding.UTF8.GetBytes(text));

        static string Json(object value) => JsonSerializer.Serialize(value, Options);

        static Video Find(string id) => Data.Videos.FirstOrDefault(v => v.Id == id);

        static Channel ChannelOf(string id) => Data.Channels.FirstOrDefault(c => c.Id == id);

        /// <summary>
        /// An unknown video's page has the player but no og:url, which the library reads as unavailable.
        /// </summary>
        static string WatchPage(string id, Video v)
        {
            if (v == null)
                return "<html><head></head><body><div id=\"player\"></div></body></html>";
            return $"<html><head><meta property=\"og:url\" content=\"https://www.youtube.com/watch?v={id}\">"
                + $"<meta itemprop=\"uploadDate\" content=\"{v.Uploaded}\"></head><body><div id=\"player\"></div>"
                + $"<script>var ytInitialPlayerResponse = {Json(Player(v))};</script>"
                + $"<script>var ytInitialData = {{\"likeButton\":{{\"label\":\"{v.Likes} likes\"}}}};</script></body></html>";
        }

        static object Player(Video v)
        {
            if (v == null)
                return new { playabilityStatus = new { status = "ERROR", reason = "This video is unavailable" } };
            return new
            {
                playabilityStatus = new { status = "OK" },
                videoDetails = new
                {
                    videoId = v.Id,
                    title = v.Title,
                    lengthSeconds = v.Seconds.ToString(),
                    keywords = v.Keywords,
                    channelId = v.Channel,
                    shortDescription = v.Description,
                    viewCount = v.Views.ToString(),
                    author = ChannelOf(v.Channel).Title,
                },
                microformat = new { playerMicroformatRenderer = new { uploadDate = v.Uploaded } },
                // Streams whose codecs name both video and audio are muxed ("formats").
                streamingData = new { formats = Formats(v, true), adaptiveFormats = Formats(v, false) },
                captions = new
                {
                    playerCaptionsTracklistRenderer = new
                    {
                        captionTracks = v.Captions.Select(c => new
                        {
                            baseUrl = $"https://www.youtube.com/api/timedtext?v={v.Id}&lang={c.Lang}",
                            name = new { simpleText = c.Name },
                            vssId = (c.Auto ? "a." : ".") + c.Lang,
                            languageCode = c.Lang,
                        }),
                    },
                },
            };
        }

        static IEnumerable<object> Formats(Video v, bool muxed) =>
            v.Streams.Where(s => s.Mime.Contains(", ") == muxed).Select(s => new
            {
                itag = s.Itag,
                url = $"https://www.youtube.com/videoplayback?id={v.Id}&itag={s.Itag}",
                mimeType = s.Mime,
                bitrate = s.Bitrate,
                contentLength = s.Size.ToString(),
                width = s.Width,
                height = s.Height,
                fps = s.Fps,
                qualityLabel = s.Quality,
            });

        /// <summary>
        /// The bytes from..to of a stream (range=from-to), made the same each time from the id and itag.
        /// </summary>
        static (int, string, byte[]) MediaBytes(Video v, int itag, string range)
        {
            var stream = v?.Streams.FirstOrDefault(s => s.Itag == itag);
            if (stream == null)
                return (404, "text/plain", Array.Empty<byte>());
            long from = 0, to = stream.Size - 1;
            if (range != null)
            {
                from = long.Parse(range.Split('-')[0]);
                to = Math.Min(to, long.Parse(range.Split('-')[1]));
            }
            int seed = v.Id.Sum(c => c) + itag;
            var bytes = new byte[Math.Max(0, to - from + 1)];
            for (long i = 0; i < bytes.Length; i++)
                bytes[i] = (byte)((from + i) * 31 + seed);
            return (200, stream.Mime.Split(';')[0], bytes);
        }
    }
}
