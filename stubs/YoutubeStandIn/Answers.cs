// Stands in for YouTube's web service, as the YoutubeExplode library uses it; it is not YouTube.
// Each answer is made from catalog.json and the request, in the shape that the library parses.
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Web;

/// <summary>
/// Builds each answer from a catalog read once from catalog.json beside the program, so unlike
/// YouTube every answer is fixed by that file and the request, apart from the random visitor data.
/// Answer picks a builder by path. Ids missing from the catalog give an empty object, an error
/// status, a page without og:url or a 404.
/// </summary>
public record Channel(string Id, string Title);
public record Format(int Itag, string Mime, long Bitrate, long Size, int? Width, int? Height, int? Fps, string Quality);
public record Caption(string Lang, string Name, bool Auto);
public record Video(string Id, string Title, string Channel, string Uploaded, int Seconds, string Description,
    string[] Keywords, long Views, long Likes, Format[] Streams, Caption[] Captions);
public record Playlist(string Id, string Title, string Channel, string Description, string[] Videos);
public record Catalog(Channel[] Channels, Video[] Videos, Playlist[] Playlists);

public static class Answers
{
    /// <summary>
    /// How many playlist videos or search results one answer holds; the library pages through the rest.
    /// </summary>
    const int PageSize = 3;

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
                return Text("text/html", WatchPage(Find(query["v"])));
            case "/youtubei/v1/player":
                return Text("application/json", Json(Player(Find(request.GetProperty("videoId").GetString()))));
            case "/videoplayback":
                return MediaBytes(Find(query["id"]), int.Parse(query["itag"]), query["range"]);
            case "/youtubei/v1/browse":
                return Text("application/json", Json(Browse(Data.Playlists.FirstOrDefault(p => "VL" + p.Id == request.GetProperty("browseId").GetString()))));
            case "/youtubei/v1/next":
                return Text("application/json", Json(Next(request.GetProperty("playlistId").GetString(), request.GetProperty("playlistIndex").GetInt32())));
            case "/youtubei/v1/search":
                return Text("application/json", Json(Search(request.GetProperty("query").GetString(),
                    request.GetProperty("params").GetString(), request.GetProperty("continuation").GetString())));
            case string path when path.StartsWith("/channel/"):
                return Text("text/html", ChannelPage(ChannelOf(path["/channel/".Length..])));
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
    static string WatchPage(Video v)
    {
        if (v == null)
            return "<html><head></head><body><div id=\"player\"></div></body></html>";
        return $"<html><head><meta property=\"og:url\" content=\"https://www.youtube.com/watch?v={v.Id}\">"
            + $"<meta itemprop=\"uploadDate\" content=\"{v.Uploaded}\"></head><body><div id=\"player\"></div>"
            + $"<script>var ytInitialPlayerResponse = {Json(Player(v))};</script>"
            + $"<script>var ytInitialData = {{\"likeButton\":{{\"label\":\"{v.Likes} likes\"}}}};</script></body></html>";
    }

    /// <summary>
    /// An unknown channel's page has no og:url.
    /// </summary>
    static string ChannelPage(Channel c)
    {
        if (c == null)
            return "<html><head></head><body></body></html>";
        return $"<html><head><meta property=\"og:url\" content=\"https://www.youtube.com/channel/{c.Id}\">"
            + $"<meta property=\"og:title\" content=\"{HttpUtility.HtmlAttributeEncode(c.Title)}\">"
            + $"<meta property=\"og:image\" content=\"https://yt3.ggpht.com/{c.Id}=s176\"></head><body></body></html>";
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

    static object Endpoint(string channelId) => new { browseEndpoint = new { browseId = channelId } };

    static object Byline(string channelId) => new { runs = new[] { new { text = ChannelOf(channelId).Title, navigationEndpoint = Endpoint(channelId) } } };

    static object Thumbnails(string videoId) => new { thumbnails = new[] { new { url = $"https://i.ytimg.com/vi/{videoId}/hqdefault.jpg", width = 480, height = 360 } } };

    static object Length(Video v) => new { simpleText = TimeSpan.FromSeconds(v.Seconds).ToString(v.Seconds >= 3600 ? @"h\:mm\:ss" : @"m\:ss") };

    /// <summary>
    /// A playlist's sidebar; an unknown playlist has none.
    /// </summary>
    static object Browse(Playlist p)
    {
        if (p == null)
            return new { };
        var primary = new
        {
            title = new { simpleText = p.Title },
            description = new { simpleText = p.Description },
            stats = new[] { new { runs = new[] { new { text = p.Videos.Length.ToString() }, new { text = " videos" } } } },
            thumbnailRenderer = new { playlistVideoThumbnailRenderer = new { thumbnail = Thumbnails(p.Videos[0]) } },
        };
        var owner = new { title = new { simpleText = ChannelOf(p.Channel).Title }, navigationEndpoint = Endpoint(p.Channel) };
        return new
        {
            sidebar = new
            {
                playlistSidebarRenderer = new
                {
                    items = new object[]
                    {
                        new { playlistSidebarPrimaryInfoRenderer = primary },
                        new { playlistSidebarSecondaryInfoRenderer = new { videoOwner = new { videoOwnerRenderer = owner } } },
                    },
                },
            },
        };
    }

    /// <summary>
    /// The playlist's videos after the position asked for (positions count from 1). "UU" and a
    /// channel id without its leading "UC" is that channel's uploads.
    /// </summary>
    static object Next(string id, int index)
    {
        var p = Data.Playlists.FirstOrDefault(p => p.Id == id) ?? Data.Channels.Where(c => "UU" + c.Id[2..] == id)
            .Select(c => new Playlist(id, "Uploads from " + c.Title, c.Id, "", Data.Videos.Where(v => v.Channel == c.Id).Select(v => v.Id).ToArray()))
            .FirstOrDefault();
        if (p == null)
            return new { };
        var videos = p.Videos.Select(Find).Select((v, i) => new
        {
            playlistPanelVideoRenderer = new
            {
                videoId = v.Id,
                title = new { simpleText = v.Title },
                longBylineText = Byline(v.Channel),
                lengthText = Length(v),
                thumbnail = Thumbnails(v.Id),
                navigationEndpoint = new { watchEndpoint = new { index = i + 1 } },
            },
        });
        var playlist = new
        {
            title = p.Title,
            ownerName = new { simpleText = ChannelOf(p.Channel).Title },
            totalVideosText = new { runs = new[] { new { text = p.Videos.Length.ToString() } } },
            contents = videos.Skip(index).Take(PageSize),
        };
        return new { contents = new { twoColumnWatchNextResults = new { playlist = new { playlist } } } };
    }

    /// <summary>
    /// The videos, playlists and channels whose title or channel title holds every word of the query.
    /// The filter in params is a protobuf whose last byte names the kind: 1 video, 2 channel, 3 playlist.
    /// The continuation token is the position of the next result.
    /// </summary>
    static object Search(string query, string filter, string continuation)
    {
        int kind = filter == null ? 0 : Convert.FromBase64String(Uri.UnescapeDataString(filter))[3];
        var words = query.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Unlike YouTube's ranked search, a result matches only when each query word appears as a
        // plain substring of its lowercased title joined with its channel's title. Results come in
        // catalog order: videos, then playlists, then channels. A channel passes null for its
        // channel, so only its own title is searched.
        bool Matches(string text, string channel) => words.All((text + " " + ChannelOf(channel)?.Title).ToLowerInvariant().Contains);
        var results = new List<object>();
        if (kind is 0 or 1)
            results.AddRange(Data.Videos.Where(v => Matches(v.Title, v.Channel)).Select(v => new
            {
                videoRenderer = new { videoId = v.Id, title = new { simpleText = v.Title }, longBylineText = Byline(v.Channel), lengthText = Length(v), thumbnail = Thumbnails(v.Id) },
            }));
        if (kind is 0 or 3)
            results.AddRange(Data.Playlists.Where(p => Matches(p.Title, p.Channel)).Select(p => new
            {
                lockupViewModel = new
                {
                    contentId = p.Id,
                    metadata = new
                    {
                        lockupMetadataViewModel = new
                        {
                            title = new { content = p.Title },
                            metadataParts = new[] { new { text = new { content = ChannelOf(p.Channel).Title, commandRuns = new[] { new { onTap = new { innertubeCommand = Endpoint(p.Channel) } } } } } },
                        },
                    },
                },
            }));
        if (kind is 0 or 2)
            results.AddRange(Data.Channels.Where(c => Matches(c.Title, null)).Select(c => new { channelRenderer = new { channelId = c.Id, title = new { simpleText = c.Title } } }));
        int from = continuation == null ? 0 : int.Parse(continuation);
        var page = results.Skip(from).Take(PageSize).ToList();
        if (from + PageSize < results.Count)
            page.Add(new { continuationItemRenderer = new { continuationEndpoint = new { continuationCommand = new { token = (from + PageSize).ToString() } } } });
        return new { contents = new { sectionListRenderer = new { contents = page } } };
    }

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
        // Unlike YouTube, which serves the encoded stream, the bytes follow a pattern: byte i is
        // (from + i) * 31 + seed, cut to 8 bits, where seed is the sum of the id's characters plus
        // the itag. For id "ab" and itag 18 the seed is 213, so offsets 0 and 1 give 213 and 244.
        int seed = v.Id.Sum(c => c) + itag;
        var bytes = new byte[Math.Max(0, to - from + 1)];
        for (long i = 0; i < bytes.Length; i++)
            bytes[i] = (byte)((from + i) * 31 + seed);
        return (200, stream.Mime.Split(';')[0], bytes);
    }
}
