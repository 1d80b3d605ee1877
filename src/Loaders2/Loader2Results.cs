namespace zenvavo.Http.Loaders2;

public class Loader2PageResult
{
    public string? Pagesource { get; set; }

    public int Responsecode { get; set; }

    /// <summary>
    /// The instance that loaded it, to pass to ReportGoodRequest or ReportBadRequest.
    /// </summary>
    public int InstanceIndex { get; set; }
}

public class Loader2FileResult
{
    public string? Filename { get; set; }

    public bool Fileexists { get; set; }

    public int Responsecode { get; set; }

    /// <summary>
    /// The instance that loaded it, to pass to ReportGoodRequest or ReportBadRequest.
    /// </summary>
    public int InstanceIndex { get; set; }
}

public class Loader2RequestParameters
{
    public Loader2RequestParameters(string url)
    {
        Url = url;
    }

    public string Url { get; }
}
