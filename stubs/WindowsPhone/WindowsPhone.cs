// Stand-in for the Windows Phone 7.1 device and runtime (Silverlight for Windows Phone,
// Microsoft.Phone), so that the ZenriTor library builds and runs on .NET here. It holds only the
// members that ZenriTor/src calls: there is no UI thread, no message box and no phone; the
// dispatcher runs each action at once, the message box writes to standard output, the device id
// is derived from this machine's name and the application state lives in memory.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum MessageBoxResult
    {
        None,
        OK
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            Console.WriteLine(messageBoxText);
            return MessageBoxResult.OK;
        }
    }

    public class Dispatcher
    {
        public void BeginInvoke(Action action)
        {
            action();
        }
    }

    public class Deployment
    {
        private static readonly Deployment _current = new Deployment();
        private readonly Dispatcher _dispatcher = new Dispatcher();

        public static Deployment Current
        {
            get { return _current; }
        }

        public Dispatcher Dispatcher
        {
            get { return _dispatcher; }
        }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public abstract class Brush
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }
}

namespace System.Net
{
    public static class HttpUtility
    {
        public static string HtmlDecode(string html)
        {
            return WebUtility.HtmlDecode(html);
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public class PhoneApplicationService
    {
        private static readonly PhoneApplicationService _current = new PhoneApplicationService();
        private readonly IDictionary<string, object> _state = new Dictionary<string, object>();

        public static PhoneApplicationService Current
        {
            get { return _current; }
        }

        public IDictionary<string, object> State
        {
            get { return _state; }
        }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        /// <summary>
        /// "DeviceUniqueId" is a 20-byte id of this machine, the same on every call.
        /// </summary>
        public static object GetValue(string propertyName)
        {
            if (propertyName != "DeviceUniqueId")
                throw new ArgumentOutOfRangeException("propertyName");
            return SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
        }
    }
}
