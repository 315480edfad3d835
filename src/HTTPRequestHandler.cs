/// <summary>
/// Receives the finished request, whose ResponseBody or Error holds the outcome.
/// </summary>
public delegate void HTTPRequestHandler(HTTPRequest request);
