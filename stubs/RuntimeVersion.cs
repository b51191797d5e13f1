// Stand-in for RuntimeVersion of the web server's UWS.Framework library, which no registry serves.
namespace UWS.Framework
{
    public enum RuntimeVersion
    {
        NetFrameWork_V2,
        NetFrameWork_V4,
    }
}
