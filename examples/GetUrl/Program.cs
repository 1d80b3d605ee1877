using zenvavo.Http;

// Loads the URL given on the command line and prints the status code and the length of the text.
var text = TMyHttp.GetUrl(args[0], out var code);
Console.WriteLine($"status {code}, length {text.Length}");
