/*
 * Stand-in for the pronunciation service that the word-list app asks for audio: it serves GET and
 * HEAD on /v1/Guide/GetPronunciation?lemma=X on 127.0.0.1 from a folder of audio files, each named
 * after its lemma (λόγος.mp3, lemma.lbs.el.λόγος.wav, ...), with an audio content type; any other
 * request gets 404.
 *
 * Usage: PronunciationServer FOLDER [PORT]   (PORT defaults to 5080)
 */
using System;
using System.IO;
using System.Linq;
using System.Net;

var folder = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
var port = args.Length > 1 ? args[1] : "5080";
var contentTypes = new System.Collections.Generic.Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
{
    [".mp3"] = "audio/mpeg", [".wav"] = "audio/wav", [".ogg"] = "audio/ogg", [".m4a"] = "audio/mp4",
};

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"Serving {folder} on http://127.0.0.1:{port}/v1/Guide/GetPronunciation?lemma=");

while (true)
{
    var context = listener.GetContext();
    var request = context.Request;
    var response = context.Response;
    var lemma = request.QueryString["lemma"];
    var file = request.Url.AbsolutePath == "/v1/Guide/GetPronunciation"
        ? Directory.EnumerateFiles(folder).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == lemma && contentTypes.ContainsKey(Path.GetExtension(f)))
        : null;
    Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} -> {(file == null ? 404 : 200)}");
    if (file == null || (request.HttpMethod != "GET" && request.HttpMethod != "HEAD"))
    {
        response.StatusCode = 404;
    }
    else
    {
        var bytes = File.ReadAllBytes(file);
        response.ContentType = contentTypes[Path.GetExtension(file)];
        response.ContentLength64 = bytes.Length;
        if (request.HttpMethod == "GET")
            response.OutputStream.Write(bytes, 0, bytes.Length);
    }
    response.Close();
}
