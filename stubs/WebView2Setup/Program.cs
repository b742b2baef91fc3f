// Stand-in for Microsoft's WebView2 Evergreen bootstrapper: given /silent /install it records the
// runtime version under the current user, as the real installer does, and exits 0.
using System;
using Microsoft.Win32;

static class Program
{
    static int Main(string[] args)
    {
        if (Array.IndexOf(args, "/install") < 0)
        {
            return 1;
        }
        using (var key = Registry.CurrentUser.CreateSubKey(
            @"Software\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}"))
        {
            key.SetValue("pv", "1.0.0.0");
        }
        return 0;
    }
}
