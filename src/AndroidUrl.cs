
/// <summary>
/// Plain data holder that pairs a command string with a URL string.
/// </summary>
public class AndroidUrl
{
    public string cmd;
    public string url;
}
