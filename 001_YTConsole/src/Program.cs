/*
 * Runs a one-shot command-line tool over YoutubeExplode. Main takes a command word and a target,
 * which is an id, URL or search term, sets flags from extra tokens, and dispatches to one handler.
 * The handlers share static state: ObjectId holds the target, _args the full list, and IsDebug,
 * TraceEnabled and UseProxy come from SetDebugVars, which runs before any handler builds its
 * client. Each handler makes its own client through GetYoutubeClient, queries the library and
 * serializes the result with GetJson. In normal mode that JSON goes to standard output; in debug
 * mode it goes to a fixed file in the working directory and only a pointer line is printed.
 */
using System.Diagnostics;
using System.Text.Json;
using YoutubeExplode;
using YoutubeExplode.Common;
using YoutubeExplode.Search;
using YoutubeExplode.Videos;
using YoutubeExplode.Videos.ClosedCaptions;
using YoutubeExplode.Videos.Streams;
using YTConsole;
using YoutubeExplode.Playlists;

public static class Program
{
    /// <summary>
    /// Whole argument list, kept so the search handlers can read the optional limit in the third
    /// slot; in debug mode it holds the rewritten values.
    /// </summary>
    static string[] _args;

    static string appDate = "24 Feb 2026";

    static string ytVersion = "6.5.7";

    /// <summary>
    /// The second command-line argument, used as a video, playlist or channel id or URL, or as a
    /// search term, depending on the command. Main sets it before any handler runs, and the error
    /// JSON echoes it.
    /// </summary>
    static string ObjectId = "";
    /// <summary>
    /// Set by a 'debug' token; it routes each handler's JSON to a file instead of standard output.
    /// </summary>
    static bool IsDebug = false;

    //if true send traces to TraceTool (for analysis)
    static bool TraceEnabled = false;

    /// <summary>
    /// Set by a 'proxy' token; it makes GetYoutubeClient send requests through a local HTTP proxy.
    /// </summary>
    static bool UseProxy = false;

    public static async Task<int> Main(string[] args)
    {
        Console.Title = "YoutubeExplode Console App";
        _args = args;
        // With fewer than two arguments nothing runs, so even 'help' and 'ver' need a second
        // argument, such as 'ver x'.
        if (args.Length < 2)
        {
            Console.WriteLine("Invalid args");
            return 0;
        }
        // Every argument is scanned, including the command and the target, so a target spelled
        // 'proxy' also turns on the proxy. The scan runs before the debug rewrite below, so the
        // flags stay set even though the rewrite overwrites the slots the tokens sat in.
        SetDebugVars();
        if (IsDebug)
        {
            // Debug mode replaces the first three arguments with a fixed video search. A two-argument
            // line gets a three-slot array first, which _args shares for the limit.
            if (args.Length < 3)
                _args = args = new string[3];
            args[0] = "searchv";
            args[1] = "hugo tutorials";
            args[2] = "45";
        }
        string command = args[0];
        ObjectId = args[1];
        try
        {
            switch (command)
            {
                case "video":
                    {
                        await GetVideoInfo();

                        break;
                    }
                case "streams":
                    {
                        await GetStreamInfo();

                        break;
                    }
                case "video+streams":
                    {
                        await GetVideoAndStreamInfo();

                        break;
                    }
                case "srt":
                    {
                        await GetSrt();
                        break;
                    }
                case "playlist":
                    {
                        await GetPlayListInfo();
                        break;
                    }
                case "channelv":
                    {
                        await GetChannelVideos();
                        break;
                    }
                case "channelpl":
                    {
                        await GetChannelPlaylists();
                        break;
                    }
                case "download":
                    {
                        await DownloadVideo();
                        break;
                    }
                case "search":
                    {
                        await SearchAll();
                        break;
                    }
                case "searchv":
                    {
                        await SearchVideos();
                        break;
                    }
                case "help":
                    {
                        PrintHelp();
                        break;
                    }
                case "ver":
                    {
                        PrintVersion();
                        break;
                    }
                case "version":
                    {
                        PrintVersion();
                        break;
                    }

                // An unknown command prints a plain line, not JSON.
                default:
                    {
                        Console.WriteLine("Invalid command");
                        break;
                    }
            }

        }
        catch (Exception de)
        {
            // Any exception from a handler, such as a bad id or a network failure, becomes a JSON
            // object with Error, Id (the command) and text (the target). Main returns 0 on every
            // path and ignores the code each handler returns.
            Console.WriteLine(GetJson(new { Error = de.Message, Id = command, text = ObjectId }));
        }
        return 0;
    }

    static void PrintVersion()
    {
        Console.WriteLine("Complied: " + appDate);
        Console.WriteLine("YTExplode version: " + ytVersion);

    }

    /// <summary>
    /// Lists the command names in alphabetical order; 'help' and 'version' are accepted but not
    /// listed.
    /// </summary>
    static void PrintHelp()
    {
        Console.WriteLine("channelpl");
        Console.WriteLine("channelv");
        Console.WriteLine("download");
        Console.WriteLine("playlist");
        Console.WriteLine("search");
        Console.WriteLine("searchv");
        Console.WriteLine("srt");
        Console.WriteLine("streams");
        Console.WriteLine("ver");
        Console.WriteLine("video");
        Console.WriteLine("video+streams");
    }

    /// <summary>
    /// Builds the client each handler uses. Without the proxy flag the library's default client is
    /// returned. With it, traffic goes through a proxy on the local machine, and disposeHandler
    /// lets the HttpClient own and dispose that handler.
    /// </summary>
    static YoutubeClient GetYoutubeClient()
    {
        if (UseProxy == false)
        {
            return new YoutubeClient();
        }
        var proxy = new System.Net.WebProxy
        {
            Address = new Uri("http://127.0.0.1:8888"),
            BypassProxyOnLocal = false,
            UseDefaultCredentials = false,
        };
        return new YoutubeClient(new HttpClient(new HttpClientHandler { Proxy = proxy }, disposeHandler: true));
    }

    /// <summary>
    /// Reads search results page by page and stops once the list reaches the limit. A missing or
    /// unparsable third argument leaves the limit at 0, which means every result the search yields.
    /// For example, a limit of 10 stops after the tenth video, and a negative limit stops after the
    /// first.
    /// </summary>
    static async Task<int> SearchVideos()
    {
        var client = GetYoutubeClient();
        string term = ObjectId;
        int limit = 0;
        if (_args.Length > 2)
            int.TryParse(_args[2], out limit);

        List<VideoSearchResult> videos = new List<VideoSearchResult>();

        await foreach (var res in client.Search.GetVideosAsync(term))
        {
            videos.Add(res);
            if (limit != 0)
                if (videos.Count >= limit)
                    break;
        }

        string outputData = GetJson(new { Videos = videos });
        if (IsDebug)
        {
            Console.WriteLine("Limit: " + limit);
            File.WriteAllText("_output_searchv.json", outputData);
            Console.WriteLine("See _output_searchv.json");
        }
        else
        {
            Console.WriteLine(outputData);
        }
        return 0;
    }

    static async Task<int> SearchAll()
    {
        var client = GetYoutubeClient();
        List<VideoSearchResult> videos = new List<VideoSearchResult>();
        List<PlaylistSearchResult> playlists = new List<PlaylistSearchResult>();
        List<ChannelSearchResult> channels = new List<ChannelSearchResult>();
        string term = ObjectId;
        int limit = 0;
        if (_args.Length > 2)
            int.TryParse(_args[2], out limit);

        // Mixed results are sorted by type into three lists, and results of any other type are
        // dropped.
        await foreach (var res in client.Search.GetResultsAsync(term))
        {
            if (res is VideoSearchResult v)
            {
                videos.Add(v);
            }
            else if (res is PlaylistSearchResult p)
            {
                playlists.Add(p);
            }
            else if (res is ChannelSearchResult c)
            {
                channels.Add(c);
            }

            // Only videos count toward the limit, so every playlist and channel seen before the
            // limit-th video is kept. With a limit of 3 the output holds 3 videos and any number
            // of playlists and channels.
            if (limit != 0)
                if (videos.Count >= limit)
                    break;
        }

        string outputData = GetJson(new { Videos = videos, Playlists = playlists, Channels = channels });
        if (IsDebug)
        {

            File.WriteAllText("_output_search.json", outputData);
            Console.WriteLine("See _output_search.json");
        }
        else
        {
            Console.WriteLine(outputData);

        }
        return 0;
    }

    /// <summary>
    /// Tokens match exactly and are case-sensitive, and the flags are only ever turned on, never
    /// off.
    /// </summary>
    static void SetDebugVars()
    {
        foreach (var it in _args)
        {
            if (it == "debug")
                IsDebug = true;
            if (it == "trace")
                TraceEnabled = true;
            if (it == "proxy")
                UseProxy = true;
        }
    }

    static async Task<int> DownloadVideo()
    {
        var youtube = GetYoutubeClient();

        var streamManifest = await youtube.Videos.Streams.GetManifestAsync(ObjectId);

        // Get highest bitrate audio-only stream
        var streamInfo = streamManifest
            .GetAudioOnlyStreams()
            .TryGetWithHighestBitrate();
        // TryGetWithHighestBitrate returns null when the manifest has no audio-only stream. This
        // path writes to standard error and returns 1, a code that Main discards.
        if (streamInfo is null)
        {
            await Console.Error.WriteLineAsync("This video has no muxed streams.");
            return 1;
        }

        // Download the stream to file
        Console.Write($"Downloading stream: {streamInfo.Bitrate.BitsPerSecond} / {streamInfo.Container.Name}... ");
        // The container name doubles as the extension. Id "abc" (or its watch URL) with container
        // "webm" saves "abc.webm" in the working directory.
        var fileExtension = streamInfo.Container.Name;
        var fileName = $"{VideoId.Parse(ObjectId)}.{fileExtension}";
        Console.WriteLine("Filename: " + fileName);
        try
        {
            // The progress writer captures the cursor position when it is built, after the
            // filename line, so each percentage overwrites that one spot. The using block disposes
            // it when DownloadAsync finishes or throws, so its closing line prints in both cases.
            using (var progress = new InlineProgress())
            {
                await youtube.Videos.Streams.DownloadAsync(streamInfo, fileName, progress);
            }
            Console.WriteLine($"Video saved to '{fileName}'");
        }
        catch (Exception de)
        {
            // Download failures are handled here and printed as plain text with the stack trace.
            // They never reach Main's JSON error handler, and the method still returns 0.
            Console.WriteLine(de.Message);
            Console.WriteLine(de.StackTrace);
        }

        return 0;
    }

    static async Task<int> GetVideoAndStreamInfo()
    {
        var youtube = GetYoutubeClient();
        // The stopwatch is restarted for each request, so each trace reports the milliseconds of
        // one call; the traces are sent only when the trace flag is set.
        Stopwatch stopwatch = Stopwatch.StartNew();
        var streamManifest = await youtube.Videos.Streams.GetManifestAsync(ObjectId);
        stopwatch.Stop();
        SendTrace("Get Streams", stopwatch.ElapsedMilliseconds.ToString());
        stopwatch = Stopwatch.StartNew();
        Video v = await youtube.Videos.GetAsync(ObjectId);
        stopwatch.Stop();
        SendTrace("Get Video", stopwatch.ElapsedMilliseconds.ToString());
        // The grouped lists and the full manifest are serialized together, so every stream appears
        // twice in the JSON: once in its group and once in the manifest's own stream list.
        var vs = new { muxed = streamManifest.GetMuxedStreams(), videoonly = streamManifest.GetVideoOnlyStreams(), audioonly = streamManifest.GetAudioOnlyStreams(), StreamManifest = streamManifest };

        string outputData = GetJson(new { Video = v, Streams = vs });
        if (IsDebug)
        {
            File.WriteAllText("_output_video_streams.json", outputData);
            Console.WriteLine("See _output_video_streams.json");
        }
        else
        {
            Console.WriteLine(outputData);
        }

        return 0;
    }

    static async Task<int> GetStreamInfo()
    {
        var youtube = GetYoutubeClient();
        Stopwatch stopwatch = Stopwatch.StartNew();
        var streamManifest = await youtube.Videos.Streams.GetManifestAsync(ObjectId);
        stopwatch.Stop();
        SendTrace("Get Streams", stopwatch.ElapsedMilliseconds.ToString());
        // Uses the same grouping as the combined command, without the video details.
        var vs = new { muxed = streamManifest.GetMuxedStreams(), videoonly = streamManifest.GetVideoOnlyStreams(), audioonly = streamManifest.GetAudioOnlyStreams(), StreamManifest = streamManifest };

        string outputData = GetJson(new { Streams = vs });
        if (IsDebug)
        {
            File.WriteAllText("_output_streams.json", outputData);
            Console.WriteLine("See _output_streams.json");
        }
        else
        {
            Console.WriteLine(outputData);
        }

        return 0;
    }

    static async Task<int> GetVideoInfo()
    {
        var youtube = GetYoutubeClient();
        Stopwatch stopwatch = Stopwatch.StartNew();
        Video v = await youtube.Videos.GetAsync(ObjectId);
        stopwatch.Stop();
        SendTrace("Get Video", stopwatch.ElapsedMilliseconds.ToString());
        string outputData = GetJson(new { Video = v });
        if (IsDebug)
        {
            File.WriteAllText("_output_video.json", outputData);
            // Debug mode also prints the title, as a quick check that the lookup returned a video.
            Console.WriteLine(v.Title);
            Console.WriteLine("See _output_video.json");
        }
        else
        {
            Console.WriteLine(outputData);
        }
        return 0;
    }

    static async Task<int> GetChannelPlaylists()
    {
        var youtube = GetYoutubeClient();

        // YoutubeExplode has no call for a channel's playlists, so this searches playlists by the
        // channel's title and keeps those that the channel owns.
        var channel = await youtube.Channels.GetAsync(ObjectId);
        List<PlaylistSearchResult> playlists = new List<PlaylistSearchResult>();
        // The search runs over every page with no limit, so a common channel title can mean many
        // requests.
        await foreach (var res in youtube.Search.GetPlaylistsAsync(channel.Title))
        {
            // Author may be null; the null-conditional then yields null, which never equals the
            // channel id, so that result is dropped.
            if (res.Author?.ChannelId == channel.Id)
                playlists.Add(res);
        }

        string outputData = GetJson(new { Channel = channel, Playlists = playlists });
        if (IsDebug)
        {
            File.WriteAllText("_output_channel_playlists.json", outputData);
            Console.WriteLine("See _output_channel_playlists.json");
        }
        else
        {
            Console.WriteLine(outputData);
        }
        return 0;
    }

    static async Task<int> GetChannelVideos()
    {
        var youtube = GetYoutubeClient();

        // Awaiting the paged uploads sequence, an extension from YoutubeExplode.Common, collects
        // every upload into one list before any output is written.
        var v = await youtube.Channels.GetUploadsAsync(ObjectId);

        string outputData = GetJson(v);
        if (IsDebug)
        {
            File.WriteAllText("_output_channel_videos.json", outputData);
            Console.WriteLine("See _output_channel_videos.json");
        }
        else
        {
            Console.WriteLine(outputData);
        }
        return 0;
    }

    static async Task<int> GetPlayListInfo()
    {
        var youtube = GetYoutubeClient();
        Stopwatch stopwatch = Stopwatch.StartNew();
        Playlist pl = await youtube.Playlists.GetAsync(ObjectId);
        stopwatch.Stop();
        SendTrace("Get playist", stopwatch.ElapsedMilliseconds.ToString());
        stopwatch = Stopwatch.StartNew();
        // The playlist metadata and its videos are two separate timed requests. The video list is
        // collected in full by awaiting the paged sequence.
        var v = await youtube.Playlists.GetVideosAsync(ObjectId);
        stopwatch.Stop();
        SendTrace("Get playist videos", stopwatch.ElapsedMilliseconds.ToString());
        string outputData = GetJson(new { Playlist = pl, Videos = v });
        if (IsDebug)
        {
            File.WriteAllText("_output_playlist.json", outputData);
            Console.WriteLine("See _output_playlist.json");
        }
        else
        {
            Console.WriteLine(outputData);
        }

        return 0;
    }

    
    /// <summary>
    /// Produces indented System.Text.Json output of the object's public properties; the anonymous
    /// wrappers supply the top-level key names.
    /// </summary>
    static string GetJson(object obj)
    {
        var opts = new JsonSerializerOptions { WriteIndented = true };
        return JsonSerializer.Serialize(obj, opts);
    }

    static async Task<int> GetSrt()
    {
        var youtube = GetYoutubeClient();
        Stopwatch stopwatch = Stopwatch.StartNew();
        var ccManifest = await youtube.Videos.ClosedCaptions.GetManifestAsync(ObjectId);
        stopwatch.Stop();
        SendTrace("Get Srt", stopwatch.ElapsedMilliseconds.ToString());
        // Serializes the caption manifest, which is the list of available tracks, not the caption
        // text itself.
        string outputData = GetJson(ccManifest);
        if (IsDebug)
        {
            File.WriteAllText("_output_srt.json", outputData);
            Console.WriteLine("See _output_srt.json");
        }
        else
        {
            Console.WriteLine(outputData);
        }

        return 0;

    }

    /// <summary>
    /// Both overloads do nothing unless the 'trace' token was given; with it, they send to
    /// TraceTool's debug channel.
    /// </summary>
    static void SendTrace(string msg)
    {
        if (TraceEnabled)
        {
            TraceTool.TTrace.Debug.Send(msg);
        }
    }

    static void SendTrace(string msg, string msg2)
    {
        if (TraceEnabled)
        {
            TraceTool.TTrace.Debug.Send(msg, msg2);
        }
    }

}
