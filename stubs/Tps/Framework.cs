// Stand-in for the teach pendant's application framework (a host program these machines lack):
// error helpers, tracing, activation, assembly loading, reflection messages and resources.
// Written from the library's callers; see README.
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace DRAVEVIO.Robotics
{
    public class GeneralException : Exception
    {
        public GeneralException(string message, int hResult) : base(message)
        {
            HResult = hResult;
        }

        public GeneralException(string message, Exception innerException) : base(message, innerException) { }
    }

    public static class NetTrace
    {
        public static void Write(string text) { Trace.Write(text); }
    }

    public static class ExceptionHelp
    {
        /// <summary>Wraps the error in a GeneralException naming source and method, and throws it.</summary>
        public static void GenerateException(object source, string method, Exception exception, string text = null)
        {
            throw new GeneralException(Describe(source, method, text), exception);
        }

        /// <summary>Throws a GeneralException as it is, and wraps anything else.</summary>
        public static void ReThrowException(object source, string method, Exception exception, string text = null)
        {
            if (exception is GeneralException)
                ExceptionDispatchInfo.Capture(exception).Throw();
            GenerateException(source, method, exception, text);
        }

        public static void HandleException(object source, string method, Exception exception, string text = null)
        {
            NetTrace.Write(Describe(source, method, text) + ": " + exception + "\n");
        }

        public static void TraceHandledSystemExceptions(object source, string method, Exception exception, string text = null)
        {
            HandleException(source, method, exception, text);
        }

        private static string Describe(object source, string method, string text)
        {
            string name = source as string ?? (source == null ? "?" : source.GetType().Name);
            return name + "." + method + (text ?? string.Empty);
        }
    }
}

namespace DRAVEVIO.Robotics.Taf.Base
{
    /// <summary>Called by the host when a view shows again (Activate) or hides (Deactivate).</summary>
    public interface ITacActivation
    {
        void Activate();
        void Deactivate();
    }
}

namespace DRAVEVIO.Robotics.Taf.Reflector
{
    public static class TafAssembly
    {
        /// <summary>Loads an assembly by path, or else by name.</summary>
        public static Assembly Load(string assembly)
        {
            return File.Exists(assembly) ? Assembly.LoadFrom(assembly) : Assembly.Load(assembly);
        }
    }
}

namespace DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime
{
    public class TafReflectionMessage
    {
        public TafReflectionMessage(string receiver, string message, object sender)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }

    public static class TafReflector
    {
        public static event Action<TafReflectionMessage> MessageSent;

        public static void SendTafReflectorMessage(TafReflectionMessage message)
        {
            Action<TafReflectionMessage> handler = MessageSent;
            if (handler != null)
                handler(message);
        }
    }
}

namespace DRAVEVIO.Robotics.Tps.Resources
{
    /// <summary>The pendant's text tables are not here: a text is its key.</summary>
    public class TpsResourceManager
    {
        public string GetString(string key) { return key; }

        public Image GetImage(string name) { return new Bitmap(16, 16); }
    }
}
