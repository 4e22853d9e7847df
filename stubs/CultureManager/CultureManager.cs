// Stand-in for CultureManager, the static holder of a WPF localization library that is not
// served. The program sets its string resources' culture itself; this sets the UI culture of
// the calling thread.
using System.Globalization;
using System.Threading;

public static class CultureManager
{
    public static CultureInfo UICulture
    {
        get
        {
            return Thread.CurrentThread.CurrentUICulture;
        }

        set
        {
            Thread.CurrentThread.CurrentUICulture = value;
        }
    }
}
